/*
 * Sets up the title screen. Awake detects iPhone X models from the device model string. Start
 * shows the policy panel when consent is still needed, keeps the screen awake, and initializes the
 * game, purchase, Facebook and ad services. It also shrinks the title art on iPhone X and animates
 * the title in. The Facebook button's visibility follows the login callback, which is unsubscribed
 * before leaving for the game scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

using System.Globalization;
using System.Collections.Generic;

using UnityEngine.UI;

public class TitleSceneManager : MonoBehaviour
{
    public Transform startTitlePos;

    public GameObject title;
    public GameObject house;

    private GameObject loading;
    public GameObject prefLoading;

    public GameObject btnFacebook;

    public GameObject canvas;

    public Text textCopyright;

    public GameObject prefPopupSmall;

    private bool isIPhoneX;

    public GameObject panelPolicy;

    public void Awake()
    {
        string deviceModel = SystemInfo.deviceModel;

        deviceModel = deviceModel.Trim();


        if (deviceModel.Contains("iPhone10"))
        {

            // Examples: "iPhone10,3" and "iPhone10,6" set the flag, while "iPhone10,1" does not.
            if (deviceModel.Substring(deviceModel.Length - 1, 1).Equals("3") ||
                deviceModel.Substring(deviceModel.Length - 1, 1).Equals("6"))
            {
                isIPhoneX = true;
            }

        }
    }
    public void Start()
    {
        // The panel is shown when CheckPolicy returns false, meaning consent is still missing in a
        // listed region.
        panelPolicy.SetActive(!CheckPolicy());

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        GameService.instance.Connect();

        IAPManager.instance.Init();
        

        FaceBookManager.ActionFacebookLogin += CB_FaceBookLogin;
        FaceBookManager.instance.Init();

        if (this.isIPhoneX)
        {
            this.title.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
            this.house.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
            this.textCopyright.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
        }

        AdsManager.instance.Init();

        textCopyright.text = "ⓒ 2018 CalteTec Inc. All rights reserved.  Ver " + Application.version;

        // MoveFrom jumps the title to startTitlePos and springs it back to its placed position
        // over 2 seconds, after a 0.5 second delay.
        iTween.MoveFrom(title, iTween.Hash("position", startTitlePos.position, "time", 2f, "easetype", "easeOutElastic", "delay", 0.5f));
    }

    public bool CheckPolicy()
    {
        if (TotalManager.instance.settingData.isPolicy)
        {
            return true;
        }

        // RegionInfo.CurrentRegion.Name is the two-letter region code, for example "DE". The
        // listed European codes return false so consent is asked; any other region returns true.
        string countryCode = RegionInfo.CurrentRegion.Name;
        EFDebug.Log("CheckPolicy() : " + countryCode);

        switch(countryCode)
        {
            case "GR":  case "NL":  case "DK":  case "DE": case "LV":
            case "RO":  case "LU":  case "LT":  case "MT": case "BE":
            case "BG":  case "SE":  case "ES":  case "SK": case "SI":
            case "IE":  case "EE":  case "GB":  case "AT": case "IT":
            case "CZ":  case "HR":  case "CY":  case "PT": case "PL":
            case "FR":  case "FI":  case "HU":
            return false;
        }
        return true;
    }

    public void OnStartGame()
    {
        // The event is static, so the handler is removed before the scene load destroys this
        // object.
        FaceBookManager.ActionFacebookLogin -= CB_FaceBookLogin;

        SceneManager.LoadScene( "SceneGame" );
    }

    IEnumerator ShowLoading()
    {
        yield return null;
        this.loading =  GameObject.Instantiate( prefLoading, canvas.transform );
        
        
    }

    public void CB_FaceBookLogin( bool isLogin )
    {
        if( isLogin )
        {
            btnFacebook.SetActive( false );
        }
        else
        {
            btnFacebook.SetActive( true );
        }
    }

    public void OnButtonFaceBook()
    {
        // Removing before adding keeps the handler subscribed only once after repeated taps. When
        // offline, a popup asks the user to check the network instead.
        FaceBookManager.ActionFacebookLogin -= CB_FaceBookLogin;
        
        if(TotalManager.instance.isNetwork())
        {
            FaceBookManager.ActionFacebookLogin += CB_FaceBookLogin;
            FaceBookManager.instance.LogIn();
        }
        else
        {
            GameObject popupObj = GameObject.Instantiate(prefPopupSmall, canvas.transform);
            CommonPopup popCommonPopup = popupObj.GetComponent<CommonPopup>();
            popCommonPopup.SetContent( TextLocalization.GetLocalText( "CHECK_NETWORK" ) );
        }
        
    }
}
