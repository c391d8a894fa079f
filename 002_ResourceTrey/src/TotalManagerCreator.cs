using UnityEngine;

public class TotalManagerCreator : MonoBehaviour
{

    // Use this for initialization
    void Awake()
    {
        TotalManager go = GameObject.FindObjectOfType(typeof(TotalManager)) as TotalManager;

        if (go == null)
        {
            gameObject.AddComponent(typeof(TotalManager));
        }
    }
}
