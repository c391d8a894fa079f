// Stand-in for Google Play Games (GooglePlayGames, GooglePlayGames.BasicApi), not the real plug-in:
// a sign-in stand-in with no network. Activate makes it Social's active platform; Authenticate signs
// the local player in (on the frame loop). While signed in it records, for tests to read, the
// achievements unlocked (UnlockedAchievements), the scores reported (ReportedScores) and the screens
// shown (ScreensShown: "achievements", "leaderboard"); before sign-in these calls fail, as in the SDK.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        public static readonly List<string> UnlockedAchievements = new List<string>();
        public static readonly List<KeyValuePair<string, long>> ReportedScores = new List<KeyValuePair<string, long>>();
        public static readonly List<string> ScreensShown = new List<string>();

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance { get; private set; }

        readonly PlayGamesLocalUser user = new PlayGamesLocalUser();

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            if (Instance == null) Instance = new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            if (Instance == null) Instance = new PlayGamesPlatform();
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser { get { return user; } }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool ok = user.authenticated;
            if (ok && progress >= 100 && !UnlockedAchievements.Contains(achievementID)) UnlockedAchievements.Add(achievementID);
            Answer(callback, ok);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            bool ok = user.authenticated;
            if (ok) ReportedScores.Add(new KeyValuePair<string, long>(board, score));
            Answer(callback, ok);
        }

        public void ShowAchievementsUI() { Show("achievements"); }

        public void ShowLeaderboardUI() { Show("leaderboard"); }

        void Show(string screen)
        {
            if (user.authenticated) ScreensShown.Add(screen);
            else if (DebugLogEnabled) Debug.Log("GPG stand-in: " + screen + " UI can only be shown after sign-in");
        }

        static void Answer(Action<bool> callback, bool ok)
        {
            if (callback != null) Engine.Post(() => callback(ok));
        }
    }

    class PlayGamesLocalUser : ILocalUser
    {
        public bool authenticated { get; private set; }

        public void Authenticate(Action<bool> callback)
        {
            Engine.Post(() =>
            {
                authenticated = true;
                if (callback != null) callback(true);
            });
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
        }
    }
}
