using UnityEngine;

public class AdsManagerCreator : MonoBehaviour
{
    void Awake()
    {
        // Adds AdsManager only when the scene has none yet, so only one comes into being.
        var ts = FindObjectOfType(typeof(AdsManager)) as AdsManager;
        if (ts == null)
        {
            gameObject.AddComponent(typeof(AdsManager));
        }
    }
}
