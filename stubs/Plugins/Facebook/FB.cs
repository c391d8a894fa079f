// Stand-in for the Facebook SDK for Unity (Facebook.Unity), not the real SDK: a sign-in stand-in with
// no network. The local player is FB.PlayerId / FB.PlayerName (settable, for tests and the example).
// Init calls back initialised and not logged in; LogInWithReadPermissions logs that player in with a
// fresh AccessToken; API("/me?fields=...") answers the player's id and first_name. Callbacks come on
// the frame loop (Engine.Post).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public static class FB
    {
        /// <summary>The local player who logs in (stand-in only).</summary>
        public static string PlayerId = "100000000000001";
        public static string PlayerName = "Player";

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        /// <summary>
        /// Unlike the Facebook SDK, which calls onHideUnity when its dialogs cover the game, this
        /// stub ignores onHideUnity and always reports initialisation as done.
        /// </summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            Engine.Post(() =>
            {
                IsInitialized = true;
                if (onInitComplete != null) onInitComplete();
            });
        }

        public static void ActivateApp() { }

        /// <summary>
        /// No login dialog is shown and the permissions are ignored: the login always succeeds with
        /// a new token, whereas the SDK lets the player cancel or decline.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Engine.Post(() =>
            {
                AccessToken.CurrentAccessToken = new AccessToken(Guid.NewGuid().ToString("N"), PlayerId);
                Dictionary<string, object> answer = new Dictionary<string, object>
                {
                    { "access_token", AccessToken.CurrentAccessToken.TokenString },
                    { "user_id", PlayerId },
                };
                if (callback != null) callback(new Result(null, answer));
            });
        }

        public static void LogOut() { AccessToken.CurrentAccessToken = null; }

        /// <summary>Answers "/me" (id, and first_name when asked for) for the logged-in player.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            // Answered locally and the method is ignored; the SDK sends the query to the Graph
            // API.
            Engine.Post(() =>
            {
                Result result;
                int q = query.IndexOf('?');
                string node = (q < 0 ? query : query.Substring(0, q)).Trim('/');
                if (node != "me") result = new Result("Unsupported query: " + query, null);
                else if (!IsLoggedIn) result = new Result("An active access token must be used to query information about the current user.", null);
                else
                {
                    Dictionary<string, object> answer = new Dictionary<string, object> { { "id", AccessToken.CurrentAccessToken.UserId } };
                    if (q >= 0 && query.Substring(q).Contains("first_name")) answer["first_name"] = PlayerName;
                    result = new Result(null, answer);
                }
                if (callback != null) callback(result);
            });
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback)
            {
                Engine.Post(() =>
                {
                    if (callback != null) callback(new Result(null, new Dictionary<string, object> { { "didComplete", true } }));
                });
            }
        }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }

        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }
    }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IAppInviteResult : IResult { }

    class Result : IGraphResult, ILoginResult, IAppInviteResult
    {
        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public Texture2D Texture { get { return null; } }

        public Result(string error, IDictionary<string, object> answer)
        {
            Error = error;
            ResultDictionary = answer;
        }
    }
}
