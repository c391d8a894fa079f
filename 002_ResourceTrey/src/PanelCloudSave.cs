/*
 * Popup that compares the local save with the cloud save and lets the player upload or download.
 * It locks events while open, reads the cloud copy from TotalManager.firebaseJson as JSON, and
 * labels both copies with age, landmark, points and date. Upload subscribes CB_FirebaseSetData to
 * the static FirebaseManager event before sending, and that callback removes the loading overlay
 * and refreshes the server text. isBackKeyLock and PlayManager.isLoading together keep the back
 * key from closing the popup while a confirm popup or a request is open.
 */
using System;
using System.Collections;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PanelCloudSave : MonoBehaviour
{
    public GameObject popupBox;
    public Text textServerData;
    public Text textLocalData;
    private GameObject loading;
    public GameObject prefLoading;
    /// <summary>
    /// True while a confirm or result popup from this panel is open; Update ignores the back key
    /// then.
    /// </summary>
    bool isBackKeyLock;

    void Start() {
        EventManager.instance.LockEvent(true);
        isBackKeyLock = false;
        popupBox.transform.localScale = new Vector3(0, 0, 0);
        iTween.ScaleTo(popupBox, iTween.Hash("scale", new Vector3(1, 1, 1), "time", 0.2f, "easetype", "easeOutBack", "ignoretimescale", true));
        AudioManager.instance.Play("SOUND_EF_POPUP");
        SetDataText();
    }

    void SetDataText() {
        int tAge = (int)TotalManager.instance.userData.curAge;
        int tLand = TotalManager.instance.userData.curLandmark;
        // An age at or past MAX shows as SPACE_AGE with all LEN_LANDMARK landmarks done.
        if (tAge >= (int)Age.TYPE.MAX) {
            tAge = (int)Age.TYPE.SPACE_AGE;
            tLand = Define.LEN_LANDMARK;
        }

        // The local line shows the current time, not a saved time.
        textLocalData.text = TextLocalization.GetLocalText("AGE_" + tAge) + " " + tLand + " / 9" + "\nPoint : " + TotalManager.instance.userData.totalScore + "\nDate : " + DateTime.Now.ToString("MM/dd/yyyy HH:mm");

        // Null or empty cloud JSON shows NO DATA instead of parsing.
        if (TotalManager.instance.firebaseJson == null || TotalManager.instance.firebaseJson.CompareTo(string.Empty) == 0) {
            textServerData.text = "NO DATA";
        }
        else {
            JsonReader mReader = new JsonReader(TotalManager.instance.firebaseJson);
            JsonData mJsonData = JsonMapper.ToObject(mReader);
            tAge = (int)mJsonData["curAge"];
            tLand = (int)mJsonData["curLandmark"];
            if (tAge >= (int)Age.TYPE.MAX) {
                tAge = (int)Age.TYPE.SPACE_AGE;
                tLand = Define.LEN_LANDMARK;
            }
            int tScore = (int)mJsonData["totalScore"];
            // The stored date string is parsed and turned into local time before display.
            DateTime tDate = DateTime.Parse((string)mJsonData["date"]);
            tDate = tDate.ToLocalTime();
            textServerData.text = TextLocalization.GetLocalText("AGE_" + tAge) + " " + tLand + " / 9\nPoint : " + tScore + "\nDate : " + tDate.ToString("MM/dd/yyyy HH:mm");
        }
    }

    public virtual void OnCloseAction() {
        // Restores normal time scale and unlocks the events that Start locked.
        Time.timeScale = 1f;
        Destroy(this.gameObject);
        EventManager.instance.LockEvent(false);
        PlayManager.Instance.isSettingOnPopup = false;
    }

    // The static event outlives this panel, so its handler goes with it.
    void OnDestroy() {
        FirebaseManager.ActionFirebaseSetData -= CB_FirebaseSetData;
    }

    public void OnButtonUpload() {
        isBackKeyLock = true;
        CommonPopup tPopup = PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("WARNING_SAVE_UPLOAD"));
        tPopup.SetAction(
        () => {
            StartCoroutine(ShowLoading());
            var tData = TotalManager.instance.userData.GetCloudSaveData();
            // Removing first keeps one handler however many uploads are asked for.
            FirebaseManager.ActionFirebaseSetData -= CB_FirebaseSetData;
            FirebaseManager.ActionFirebaseSetData += CB_FirebaseSetData;
            FirebaseManager.instance.SetServerData(tData);
        }, () => {
            isBackKeyLock = false;
        });
    }

    public void CB_FirebaseSetData(bool result) {
        // An answer that comes before the loading shows stops it from showing afterwards.
        StopAllCoroutines();
        Destroy(loading);
        loading = null;
        PlayManager.Instance.isLoading = false;
        EFDebug.Log("CB_FirebaseSetData : " + result);
        if (result) {
            EFDebug.Log("CB_FirebaseSetData : UploadCloudSave");
            int tAge = (int)TotalManager.instance.userData.curAge;
            int tLand = TotalManager.instance.userData.curLandmark;
            if (tAge >= (int)Age.TYPE.MAX) {
                tAge = (int)Age.TYPE.SPACE_AGE;
                tLand = Define.LEN_LANDMARK;
            }
            textServerData.text = TextLocalization.GetLocalText("AGE_" + tAge) + " " + tLand + " / 9"
                              + "\nPoint : " + TotalManager.instance.userData.totalScore
                              + "\nDate : " + DateTime.Now.ToString("MM/dd/yyyy HH:mm");
            // The back key stays locked until the result popup closes.
            PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("SUCC_SAVE_UPLOAD")).SetAction(() => {
                isBackKeyLock = false;
            }, false);
            // Stores the sent data as the cloud copy, so a later download or reopening reads what
            // was just uploaded.
            TotalManager.instance.firebaseJson = TotalManager.instance.userData.GetCloudSaveData();
        }
        else {
            PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("FIREBASE_ERROR")).SetAction(() => {
                isBackKeyLock = false;
            }, false);
        }
    }

    private void Update() {
        // The back key does nothing during a request or while one of this panel's popups is open.
        if (PlayManager.Instance.isLoading || isBackKeyLock) {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape)) {
            OnCloseAction();
        }
    }

    IEnumerator ShowLoading() {
        // Waits one frame before showing the overlay, so a quick answer that stops this coroutine
        // leaves no overlay behind.
        yield return null;
        PlayManager.Instance.isLoading = true;
        loading = Instantiate(prefLoading, PlayManager.Instance.popupCanvas.transform);
    }

    public void OnButtonDownload() {
        isBackKeyLock = true;
        if (TotalManager.instance.firebaseJson == null || TotalManager.instance.firebaseJson.CompareTo(string.Empty) == 0) {
            CommonPopup tPopup = PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("NO_SERVER_DATA"));
            tPopup.SetAction(() => {
                isBackKeyLock = false;
            }, false);
        }
        else {
            CommonPopup tPopup = PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("WARNING_SAVE_DOWNLOAD"));
            tPopup.SetAction(() => {
                // Writes the cloud JSON over the local user data before asking for a restart.
                TotalManager.instance.userData.SetCloudSaveData(TotalManager.instance.firebaseJson);
                CommonPopup tPopup1 = PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("SUCC_SAVE_DOWNLOAD") + "\n" + TextLocalization.GetLocalText("RESTART_APP"));
                tPopup1.SetAction(() => {
                    StartCoroutine(ShowLoading());
                    StartCoroutine(ResetGame());
                }, false);
            }, () => {
                isBackKeyLock = false;
            });
        }
    }

    /// <summary>
    /// Reloads the game scene so the downloaded data is used from the start.
    /// </summary>
    IEnumerator ResetGame() {
        ShowLoading();
        yield return new WaitForSeconds(0);
        SceneManager.LoadScene("SceneGame");
    }
}
