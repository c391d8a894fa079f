/*
 * Connects to Google Play Games and opens the achievements or leaderboard screens; scores and
 * achievement unlocks go through Unity's Social API. A screen requested before sign-in is parked
 * in pendingScreen while Connect runs. OnGPGSConnected then opens that screen once authentication
 * succeeds.
 */
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class GameService : MonoBehaviour
{
    private static GameService _instance = null;

    public static GameService instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("GameService");
                go.AddComponent<GameService>();
            }

            return _instance;
        }
    }

    // Use this for initialization
    void Awake()
    {
        DontDestroyOnLoad(this);
        _instance = this;
    }

    bool isLogin = false;

    public void Connect()
    {
        // Each call builds a default configuration and activates the Play Games platform again
        // before asking the local user to authenticate.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .Build();
        PlayGamesPlatform.InitializeInstance(config);

        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();
        Social.localUser.Authenticate((bool success) =>
        {
            OnGPGSConnected(success);
        });
    }

    void OnGPGSConnected(bool isSucc)
    {
        if (isSucc)
        {
            EFDebug.Log("GPGS : Authenticated");

            isLogin = true;

            // 1 opens achievements and 2 the leaderboard. The value is then reset, so a later
            // plain sign-in opens nothing.
            switch(pendingScreen)
            {
                case 1:
                    Social.ShowAchievementsUI();
                    break;

                case 2:
                    Social.ShowLeaderboardUI();
                    break;
            }

            pendingScreen = 0;
        }
        else
        {
            EFDebug.Log("GPGS : Failed to authenticate");

            isLogin = false;

            // The failure popup appears only when a screen was requested, so a connect with
            // nothing pending fails silently.
            if(pendingScreen != 0)
            {
                PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("CONNECT_FAIL"));
            }
        }
    }

    public bool isConnect()
    {
        return isLogin;
    }

    private int pendingScreen = 0;

    public void ShowAchievement()
    {
        if (Social.localUser.authenticated == true)
        {
            EFDebug.Log("Player is logged in");
        }
        else
        {
            EFDebug.Log("Player is not logged in");

            pendingScreen = 1;

            Connect();
            // The connect callback shows it once signed in.
            return;
        }
        
        Social.ShowAchievementsUI();
    }

    public void UnlockAchievement(string tag)
    {
        // Progress 100 marks the achievement fully unlocked; no completion callback is passed.
        Social.ReportProgress(tag, 100, null);
    }

    public void ShowLeaderBoard()
    {
        if (Social.localUser.authenticated == true)
        {
            EFDebug.Log("Player is logged in");
        }
        else
        {
            pendingScreen = 2;

            EFDebug.Log("Player is not logged in");

            Connect();
            return;
        }

        Social.ShowLeaderboardUI();
    }

    public void SubmitScore(string tag, int score)
    {
        // The tag is the leaderboard ID; no result callback is passed.
        Social.ReportScore(score, tag, null);
    }
}
