/*
 * Adds a TotalManager to this object only when the scene has none yet, so the persistent manager
 * is not duplicated.
 */
using UnityEngine;

public class TotalManagerCreator : MonoBehaviour
{

    // Use this for initialization
    void Awake()
    {
        TotalManager existing = GameObject.FindObjectOfType(typeof(TotalManager)) as TotalManager;

        if (existing == null)
        {
            gameObject.AddComponent(typeof(TotalManager));
        }
    }
}
