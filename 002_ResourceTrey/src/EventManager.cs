/*
 * Persistent singleton holding a flag that makes Update skip Escape key handling; popups such as
 * PopupReward set the flag through LockEvent while they are open.
 */
using UnityEngine;

public class EventManager : MonoBehaviour
{
    #region [ Static Area ]
    private static EventManager _instance = null;
    #endregion

    #region [ Field Area ]
    public bool isLockBackKey = false;
    #endregion

    #region [ Create Instance ]
    /// <summary>
    /// Created on first access; AddComponent runs Awake, which sets _instance before it is
    /// returned.
    /// </summary>
    public static EventManager instance {
        get {
            if (_instance == null)
            {
                GameObject go = new GameObject("EventManager");
                go.AddComponent<EventManager>();
            }

            return _instance;
        }
    }

    void Awake()
    {
        DontDestroyOnLoad(this);
        _instance = this;
    }
    #endregion

    #region Logic Area

    private void Update()
    {
        if (isLockBackKey)
            return;

        if (Input.GetKeyDown(KeyCode.Escape))
        {
        }
    }
    #endregion

    #region [ Field Area ]
    public void LockEvent(bool isLock)
    {
        this.isLockBackKey = isLock;
    }

    #endregion

}
