/*
 * Shows a tutorial popup that, while open, marks a popup as active, freezes game time and locks
 * events. The close button or Escape undoes all three and destroys the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelTutorial : MonoBehaviour {

    // Use this for initialization
    void Start ()
    {
        PlayManager.Instance.isPopup = true;
        // Update still runs at timeScale 0, so Escape can still close the panel.
        Time.timeScale = 0f;

        EventManager.instance.LockEvent(true);
    }

    public void OnButtonClose()
    {
        PlayManager.Instance.isPopup = false;
        Time.timeScale = 1f;

        EventManager.instance.LockEvent(false);
        Destroy(gameObject);
    }
    
    // Update is called once per frame
    void Update () {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnButtonClose();
        }
    }
}
