/*
 * Wraps the Facebook SDK for login and profile lookup, and reports each outcome through the static
 * event ActionFacebookLogin. Init starts the SDK. SetInit, or AuthCallBack after LogIn, then
 * either reports false or calls GetProfile, whose Graph request ends in GetProfileName with the
 * final report. Each path that fires the event clears it afterwards, so every subscriber hears one
 * result and must subscribe again before the next attempt. The profile ID found here is copied
 * into TotalManager's settings and read by the Firebase and purchase code as the user key.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;


public class FaceBookManager : MonoBehaviour
{
    /// <summary>
    /// Starts with an empty handler, but the handlers below set it to null after firing. A later +=
    /// on the null event simply starts a new list.
    /// </summary>
    public static event Action<bool> ActionFacebookLogin = (a) => { };

    private static FaceBookManager _instance = null;

    /// <summary>
    /// Creates a host object when none exists. AddComponent runs Awake at once, which sets
    /// _instance, so the getter returns the new component.
    /// </summary>
    public static FaceBookManager instance
    {
        get
        {
            if(_instance == null)
            {
                GameObject go = new GameObject("FacebookManager");
                go.AddComponent<FaceBookManager>();
            }
            return _instance;
        }
    }

    public AccessToken accessToken;

    bool _isLoggedIn;
    public bool IsLoggedIn { get { return _isLoggedIn; } set { _isLoggedIn = value; } }

    string _profileName;
    public string profileName { get { return _profileName;  } set { _profileName = value; } }

    string _profileID;
    public string profileID { get { return _profileID; } set { _profileID = value; } }

    Sprite _profilePic;
    public Sprite profilePic { get { return _profilePic; } set { _profilePic = value; } }

    void Awake()
    {
        DontDestroyOnLoad(this);
        _instance = this;
        
        IsLoggedIn = false;

        profileName = string.Empty;

        // Starts the ID as an empty string instead of null, so callers that build paths or
        // requests from it get an empty key until a profile loads.
        if (profileID == null) profileID = string.Empty;
    }

	public void Start () {
		
	}

    public void Init()
    {
        // The first call goes through FB.Init, whose callback SetInit decides the outcome. When
        // the SDK is already up, the cached login state is reported at once and the profile is not
        // fetched again.
        if (!FB.IsInitialized) 
        {
            FB.Init(SetInit, OnHideUnity);
        }
        else
        {
            FB.ActivateApp();

            IsLoggedIn = FB.IsLoggedIn;

            if(ActionFacebookLogin != null)
            {
                ActionFacebookLogin(IsLoggedIn);
                ActionFacebookLogin = null;
            }
        }
    }

    private void SetInit()
    {
        // A resumed session is not reported here; GetProfileName reports it after the name and ID
        // arrive.
        if(FB.IsLoggedIn)
        {
            FB.ActivateApp();
            EFDebug.Log("SetInit : FB is logged in");

            GetProfile();
        }
        else
        {
            EFDebug.Log("SetInit : FB is not logged in");

            if (ActionFacebookLogin != null)
            {
                ActionFacebookLogin(false);
                ActionFacebookLogin = null;
            }
        }

        IsLoggedIn = FB.IsLoggedIn;
    }

    private void OnHideUnity(bool isGameShown)
    {
        if(!isGameShown)
        {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        }
        else
        {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }

    public void GetProfile()
    {
        accessToken = AccessToken.CurrentAccessToken;

        EFDebug.Log("Facebook accessToken received");

        // Asks the Graph API for the current user's first name; GetProfileName also reads the id
        // field from the same reply.
        FB.API("/me?fields=first_name", HttpMethod.GET, GetProfileName);
    }

    void GetProfileName(IResult result)
    {
        if (result.Error == null)
        {
            profileName = "" + result.ResultDictionary["first_name"];
            profileID = "" + result.ResultDictionary["id"];
            
            // Copies the ID into the settings object in memory only; it reaches storage when
            // SettingData.Save runs.
            TotalManager.instance.settingData.facebookID = profileID;

            if (ActionFacebookLogin != null)
            {
                ActionFacebookLogin(IsLoggedIn);
                ActionFacebookLogin = null;
            }
        }
        else
        {
            // A failed profile lookup counts as a failed login, so the event reports false even
            // after the SDK reported a session.
            IsLoggedIn = false;

            if (ActionFacebookLogin != null)
            {
                ActionFacebookLogin(IsLoggedIn);
                ActionFacebookLogin = null;
            }

            EFDebug.Log(result.Error);
        }
    }

    public void SetFaceBookGameServer(bool isNow=false)
    {
        if (profileID.CompareTo(string.Empty) == 0) return;
    }

    private void GetProfilePic(IGraphResult result)
    {
        if(result.Texture != null)
        {
            _profilePic = Sprite.Create(result.Texture, new Rect(0,0,128,128),new Vector2());
        }
    }

    public void LogIn()
    {
        // Repeat calls while logged in return without touching the SDK and do not fire
        // ActionFacebookLogin.
        if(IsLoggedIn)
        {
            EFDebug.Log("Facebook : Already Login");
            return;
        }
        
        List<string> permissions = new List<string>() { "public_profile", "user_friends" };

        FB.LogInWithReadPermissions(permissions, AuthCallBack);
    }

    public void LogOut()
    {
        if(IsLoggedIn)
        {
            FB.LogOut();
            // Only the flag is cleared; profileName and profileID keep their last values.
            IsLoggedIn = false;
        }
    }

    void AuthCallBack(IResult result)
    {
        EFDebug.Log("AuthCallBack : >>");

        // On an SDK error the flag is left as it was, and that earlier value is reported.
        if (result.Error != null)
        {
            EFDebug.Log(result.Error);

            if (ActionFacebookLogin != null)
            {
                ActionFacebookLogin(IsLoggedIn);
                ActionFacebookLogin = null;
            }
        }
        else
        {
            // A result without an error is not yet a login, so the SDK's own flag decides which
            // branch runs.
            IsLoggedIn = FB.IsLoggedIn;

            if (IsLoggedIn)
            {
                EFDebug.Log("AuthCallBack : FB is logged in");

                GetProfile();
            }
            else
            {
                EFDebug.Log("AuthCallBack : FB is not logged in");

                if (ActionFacebookLogin != null)
                {
                    ActionFacebookLogin(IsLoggedIn);
                    ActionFacebookLogin = null;
                }
            }
        }
    }

    public void InviteFriend()
    {
        var uriMarket = new Uri("market://details?id=com.eldetra.AirPenguin2");

        FB.Mobile.AppInvite(uriMarket, null, InviteFriendsCallback);    
    }

    void InviteFriendsCallback(IAppInviteResult result)
    {
    }

    void OnAppRequestCompleteAction(FB_AppRequestResult result)
    {
        if(result.IsSucceeded)
        {
            EFDebug.Log("App request succeeded");
            EFDebug.Log("ReuqetsId: " + result.ReuqestId);
            foreach(string str in result.Recipients)
            {
                EFDebug.Log(str);
            }
            EFDebug.Log("Original Facebook Responce: "+ result.ToString());
        }
        else
        {
            EFDebug.Log("App request has failed");
        }

        SPFacebook.OnAppRequestCompleteAction -= OnAppRequestCompleteAction;
    }
}
