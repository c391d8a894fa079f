using UnityEngine;

/// <summary>
/// Both lifecycle methods are empty, so adding this component changes nothing.
/// </summary>
public class GradientUtil : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
