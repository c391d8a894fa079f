/*
 * Adds an AdsManager to this object on Awake, unless an active one already exists.
 */
using UnityEngine;

public class AdsManagerCreator : MonoBehaviour
{
    void Awake()
    {
        var existing = FindObjectOfType(typeof(AdsManager)) as AdsManager;
        if (existing == null)
        {
            gameObject.AddComponent(typeof(AdsManager));
        }
    }
}
