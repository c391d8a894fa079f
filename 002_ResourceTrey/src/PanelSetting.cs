/*
 * Runs the settings popup: music, sound and background-effect toggles, a language cycle, a privacy
 * button for listed country codes, and Facebook sign-in leading to cloud save. Sign-in is a chain
 * of callbacks: Facebook login, then Firebase login with the Facebook token, then a server-data
 * fetch that opens the cloud-save panel, with one loading overlay shown throughout. The
 * PlayManager flags isPopup, isSettingPopup, isLoading and isSettingOnPopup are shared with other
 * panels. A language change reaches the whole scene by reloading it after the close animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PanelSetting : MonoBehaviour
{
    public GameObject popupBox;

    public Button btnBGM;
    public Button btnSoundFX;
    public Button btnBGFX;
    public GameObject btnCloud;
    public GameObject btnFacebook;
    public GameObject btnPrivacy;

    public Text verGame;
    public Text textFacebookID;
    public TextLocalization tlSetting;
    public TextLocalization tlLanguage;
    public TextLocalization tlFx;
    public TextLocalization tlCloudSave;

    public Color enableColor;
    public Color disableColor;

    /// <summary>
    /// Loading overlay shared by the sign-in chain; null when none is shown.
    /// </summary>
    GameObject loading;
    public GameObject prefLoading;
    public GameObject prefPanelCloudSave;
    public GameObject prefPanelPrivacy;

    /// <summary>
    /// Set by a language change; _LazyClose reloads the scene when it is true.
    /// </summary>
    public bool isRestart;

    /// <summary>
    /// Stored so the same delegate instance can later be removed from the static event.
    /// </summary>
    System.Action<bool> facebookLoginHandler;

    void Start()
    {
        PlayManager.Instance.isSettingPopup = true;
        isRestart = false;
        
        // Clearing isLoading here means a stale value can't block Escape in Update.
        loading = null;
        PlayManager.Instance.isLoading = false;
        PlayManager.Instance.isPopup = true;

        UpdateButtons();
        EventManager.instance.LockEvent(true);
        popupBox.transform.localScale = new Vector3(0f, 0f, 0f);
        iTween.ScaleTo(popupBox, iTween.Hash("scale", new Vector3(1f, 1f, 1f), "time", 0.2f, "easetype", iTween.EaseType.easeOutBack, "ignoretimescale", true));

        // The cloud button is reachable only when logged in, which OnButtonCloudSave relies on for
        // the access token.
        if(FaceBookManager.instance.IsLoggedIn)
        {
            btnCloud.SetActive(true);
            btnFacebook.SetActive(false);
            textFacebookID.text = "ID : " + FaceBookManager.instance.profileID;
        }
        else
        {
            btnCloud.SetActive(false);
            btnFacebook.SetActive(true);
            textFacebookID.gameObject.SetActive(false);
        }

        verGame.text = "VER " + Application.version;
        btnPrivacy.SetActive(isEU());
    }

    private bool isEU()
    {
        // Returns true only for the listed codes; any other value, null included, returns false
        // and hides the privacy button.
        switch (TotalManager.instance.country)
        {
            case "GR":
            case "NL":
            case "DK":
            case "DE":
            case "LV":
            case "RO":
            case "LU":
            case "LT":
            case "MT":
            case "BE":
            case "BG":
            case "SE":
            case "ES":
            case "SK":
            case "SI":
            case "IE":
            case "EE":
            case "GB":
            case "AT":
            case "IT":
            case "CZ":
            case "HR":
            case "CY":
            case "PT":
            case "PL":
            case "FR":
            case "FI":
            case "HU":
                return true;
        }
        return false;
    }

    public void UpdateButtons()
    {
        if (!TotalManager.instance.settingData.isBGM)
        {
            ColorBlock colors = btnBGM.colors;
            colors.normalColor = disableColor;
            btnBGM.colors = colors;
        }
        else
        {
            ColorBlock colors = btnBGM.colors;
            colors.normalColor = enableColor;
            btnBGM.colors = colors;
        }

        if (!TotalManager.instance.settingData.isSoundFX)
        {
            ColorBlock colors = btnSoundFX.colors;
            colors.normalColor = disableColor;
            btnSoundFX.colors = colors;
        }
        else
        {
            ColorBlock colors = btnSoundFX.colors;
            colors.normalColor = enableColor;
            btnSoundFX.colors = colors;
        }

        if (!TotalManager.instance.settingData.isBGFX)
        {
            ColorBlock colors = btnBGFX.colors;
            colors.normalColor = disableColor;
            btnBGFX.colors = colors;
            // Besides the color, the FX label switches between the FX_OFF and FX_ON keys and is
            // redrawn.
            tlFx.strKey = "FX_OFF";
            tlFx.SetLocalizationText();
        }
        else
        {
            ColorBlock colors = btnBGFX.colors;
            colors.normalColor = enableColor;
            btnBGFX.colors = colors;
            tlFx.strKey = "FX_ON";
            tlFx.SetLocalizationText();
        }
    }

    public void OnCloseAction()
    {
        PlayManager.Instance.isLoading = false;
        PlayManager.Instance.isPopup = false;
        PlayManager.Instance.isSettingPopup = false;
        // This panel never changes Time.timeScale, so this tween and the wait in _LazyClose run on
        // scaled time.
        iTween.ScaleTo(popupBox, iTween.Hash("scale", new Vector3(0f, 0f, 0f), "time", 0.2f));
        StartCoroutine(_LazyClose());
    }

    IEnumerator _LazyClose()
    {
        yield return new WaitForSeconds(0.2f);
        EventManager.instance.LockEvent(false);
        // Destroy takes effect at the end of the frame, so the scene load below still runs.
        Destroy(gameObject);

        if (isRestart)
        {
            SceneManager.LoadScene("SceneGame");
        }
    }

    // The static events outlive this panel, so its handlers go with it.
    void OnDestroy()
    {
        FaceBookManager.ActionFacebookLogin -= facebookLoginHandler;
        FirebaseManager.ActionFirebaseLogin -= CB_FirebaseLogin;
        FirebaseManager.ActionFirebaseGetData -= CB_FirebaseGetData;
    }

    void Update()
    {
        // Escape is ignored during loading, and while a privacy or cloud-save panel is open over
        // this one.
        if(PlayManager.Instance.isLoading || PlayManager.Instance.isSettingOnPopup)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnCloseAction();
        }
    }

    public void OnChangeLanguage(int arrow)
    {
        TextLocalization.LANGUAGE_CODE code = TextLocalization.GetCurLanguage();

        // The language cycles with wrap-around: forward from the last code before MAX returns to
        // EN, and backward from EN goes to JP. An arrow of 0 or less counts as backward.
        if (arrow > 0)
        {
            code += 1;
            if (code >= TextLocalization.LANGUAGE_CODE.MAX)
            {
                code = TextLocalization.LANGUAGE_CODE.EN;
            }
        }
        else
        {
            if (code == TextLocalization.LANGUAGE_CODE.EN)
            {
                code = TextLocalization.LANGUAGE_CODE.JP;
            }
            else
            {
                code -= 1;
            }
        }

        TextLocalization.SetCurLanguage(code);

        // Only these four labels refresh now; the rest of the scene gets the new language through
        // the reload on close.
        tlSetting.SetLocalizationText();
        tlLanguage.SetLocalizationText();
        tlFx.SetLocalizationText();
        tlCloudSave.SetLocalizationText();

        isRestart = true;
    }

    public void OnButtonBGM()
    {
        if (TotalManager.instance.settingData.isBGM)
        {
            TotalManager.instance.settingData.isBGM = false;
        }
        else
        {
            TotalManager.instance.settingData.isBGM = true;
        }

        AudioManager.instance.SetEnableBG(TotalManager.instance.settingData.isBGM);
        UpdateButtons();
        TotalManager.instance.settingData.Save();
    }

    public void OnButtonSoundFX()
    {
        if (TotalManager.instance.settingData.isSoundFX)
        {
            TotalManager.instance.settingData.isSoundFX = false;
        }
        else
        {
            TotalManager.instance.settingData.isSoundFX = true;
        }

        AudioManager.instance.SetEnableFX(TotalManager.instance.settingData.isSoundFX);
        UpdateButtons();
        TotalManager.instance.settingData.Save();
    }

    public void OnButtonBGFX()
    {
        if (TotalManager.instance.settingData.isBGFX)
        {
            TotalManager.instance.settingData.isBGFX = false;
        }
        else
        {
            TotalManager.instance.settingData.isBGFX = true;
        }
        // Unlike the sound toggles, no audio call is made; only the setting and the button change.
        UpdateButtons();
        TotalManager.instance.settingData.Save();
    }

    public void OnButtonFaceBook()
    {
        // The flag is set before the network check, so it stays set even when login stops there.
        PlayManager.protectADThisTurn = true;
        if (!TotalManager.instance.isNetwork())
        {
            PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("CHECK_NETWORK"));
            return;
        }
        StartCoroutine(ShowLoading());

        // The handler of an earlier press is removed first, so one answer runs the callback once;
        // OnDestroy removes it when the panel closes before the answer.
        FaceBookManager.ActionFacebookLogin -= facebookLoginHandler;
        FaceBookManager.ActionFacebookLogin += facebookLoginHandler = (isLogin) =>
        {
            // On success the chain goes on to OnButtonCloudSave with the overlay still up; on
            // failure the overlay and isLoading are cleared.
            if (isLogin)
            {
                btnCloud.SetActive(true);
                btnFacebook.SetActive(false);
                textFacebookID.gameObject.SetActive(true);
                textFacebookID.text = "ID : " + FaceBookManager.instance.profileID;

                OnButtonCloudSave();
            }
            else
            {
                Destroy(loading);
                loading = null;
                PlayManager.Instance.isLoading = false;
                PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("FACEBOOK_LOGIN_FAIL"));
            }
        };
        FaceBookManager.instance.LogIn();
    }

    public void OnButtonCloudSave()
    {
        StartCoroutine(ShowLoading());
        // Removing before adding keeps a single subscription when this runs more than once.
        FirebaseManager.ActionFirebaseLogin -= CB_FirebaseLogin;
        FirebaseManager.ActionFirebaseLogin += CB_FirebaseLogin;
        // Needs the Facebook access token, so this works only after a Facebook login.
        FirebaseManager.instance.Login(FaceBookManager.instance.accessToken.TokenString);
    }

    public void OnButtonPolicy()
    {
        // This flag blocks Escape in Update while the privacy panel is open; this panel never
        // clears it.
        PlayManager.Instance.isSettingOnPopup = true;
        Instantiate(prefPanelPrivacy, PlayManager.Instance.popupCanvas.transform);
    }

    public void CB_FirebaseLogin(bool result)
    {
        // The callback unsubscribes itself first, so a later login event can't restart the chain.
        FirebaseManager.ActionFirebaseLogin -= CB_FirebaseLogin;
        EFDebug.Log("CB_FirebaseLogin : " + result);
        if (result)
        {
            // The overlay stays up through the data fetch; only a login failure removes it here.
            FirebaseManager.ActionFirebaseGetData -= CB_FirebaseGetData;
            FirebaseManager.ActionFirebaseGetData += CB_FirebaseGetData;
            FirebaseManager.instance.GetServerData();
        }
        else
        {
            Destroy(loading);
            loading = null;
            PlayManager.Instance.isLoading = false;
            PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("FIREBASE_ERROR"));
        }
    }

    public void CB_FirebaseGetData(bool result)
    {
        // The overlay and isLoading are cleared whatever the result.
        Destroy(loading);
        loading = null;
        PlayManager.Instance.isLoading = false;
        EFDebug.Log("CB_FirebaseGetData : " + result);
        if (result)
        {
            // isSettingOnPopup keeps Escape from closing this panel while the cloud-save panel is
            // over it.
            PlayManager.Instance.isSettingOnPopup = true;
            EFDebug.Log("CB_FirebaseGetData : OpenCloudSave");
            Instantiate(prefPanelCloudSave, PlayManager.Instance.popupCanvas.transform);
        }
        else
        {
            PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("FIREBASE_ERROR"));
        }
    }

    IEnumerator ShowLoading()
    {
        // The overlay appears one frame after the call. A second call while one exists reuses it,
        // so Facebook login and cloud save share one overlay.
        yield return null;
        PlayManager.Instance.isLoading = true;
        if (loading == null)
        {
            loading = Instantiate(prefLoading, PlayManager.Instance.popupCanvas.transform);
        }
    }
}
