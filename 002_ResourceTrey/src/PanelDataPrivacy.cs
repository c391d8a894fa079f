/*
 * Privacy popup that locks events while open, grows in with a sound, closes on the back key or the
 * close button, and opens external pages from its two buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelDataPrivacy : MonoBehaviour
{
    public GameObject popupBox;

    void Start() {
        EventManager.instance.LockEvent(true);
        popupBox.transform.localScale = new Vector3(0, 0, 0);
        iTween.ScaleTo(popupBox, iTween.Hash("scale", new Vector3(1, 1, 1), "time", 0.2f, "easetype", "easeOutBack", "ignoretimescale", true));
        AudioManager.instance.Play("SOUND_EF_POPUP");
    }

    public virtual void OnCloseAction() {
        // Restores normal time scale and unlocks the events that Start locked.
        Time.timeScale = 1f;
        Destroy(this.gameObject);
        EventManager.instance.LockEvent(false);
        PlayManager.Instance.isSettingOnPopup = false;
    }

    private void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            OnCloseAction();
        }
    }

    public void OnButtonUnity() {
        Application.OpenURL("https://analytics.cloud.unity3d.com/optout?token=YOUR_UNITY_ANALYTICS_TOKEN");
    }
    public void OnButtonPublish() {
        Application.OpenURL("http://caltetec.kr/privacy-policy/");
    }
}
