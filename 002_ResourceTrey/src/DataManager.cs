using UnityEngine;

/// <summary>
/// Has no behaviour; attaching it does nothing.
/// </summary>
public class DataManager : MonoBehaviour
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
