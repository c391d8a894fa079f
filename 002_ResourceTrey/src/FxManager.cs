/*
 * Holds effect prefabs assigned in the Inspector and exposes the latest woken instance through a
 * static property. Unlike the other managers it creates nothing; it only logs an error when no
 * instance exists yet.
 */
using UnityEngine;

public class FxManager : MonoBehaviour {
    public GameObject FxTrample;
    public GameObject FxSunShine;
    public GameObject FxHit;
    public GameObject FxHitCombo;
    public GameObject FxComboNumber;
    public GameObject FxTime;
    public GameObject FxPoint;
    public GameObject FxReverse;
    public GameObject FxPointUp;

    private static FxManager instance;
    public static FxManager Instance
    {
        get
        {
            if (instance == null)
            {
                Debug.LogError("DEV === FxManager is null!");
            }
            return instance;
        }
    }

// Use this for initialization
void Awake()
    {
        instance = this;
    }
}
