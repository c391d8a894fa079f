/*
 * Lazy singleton kept across scenes. The getter adds it to a new object, and Awake, which runs
 * during AddComponent, sets _instance before the getter returns it.
 */
using UnityEngine;

public class TrackingManager : MonoBehaviour
{
    private static TrackingManager _instance = null;
    public static TrackingManager instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject obj = new GameObject( "TrackingManager" );
                obj.AddComponent<TrackingManager>( );
            }

            return _instance;
        }
    }

    void Awake( )
    {
        DontDestroyOnLoad( this );
        _instance = this;
    }

    public void init()
    {

    }
}
