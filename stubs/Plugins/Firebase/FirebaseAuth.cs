// Stand-in for Firebase Authentication (Firebase.Auth), not the real SDK: a sign-in stand-in with no
// network. SignInWithCredentialAsync with the current Facebook stand-in token signs that Facebook player
// in (UserId "facebook:<id>", DisplayName the player's name); any other token fails. The task completes
// on the frame loop (Engine.Post), so the game's ContinueWith runs there.
using System;
using System.Threading.Tasks;
using Facebook.Unity;
using UnityEngine;

namespace Firebase.Auth
{
    public class FirebaseAuth
    {
        public static FirebaseAuth DefaultInstance { get; } = new FirebaseAuth();

        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            TaskCompletionSource<FirebaseUser> done = new TaskCompletionSource<FirebaseUser>();
            Engine.Post(() =>
            {
                AccessToken token = AccessToken.CurrentAccessToken;
                if (token == null || token.TokenString != credential.Token)
                    done.SetException(new InvalidOperationException("The supplied auth credential is malformed or has expired."));
                else
                    done.SetResult(new FirebaseUser("facebook:" + token.UserId, FB.PlayerName));
            });
            return done.Task;
        }
    }

    public class FirebaseUser
    {
        public string UserId { get; private set; }
        public string DisplayName { get; private set; }

        internal FirebaseUser(string userId, string displayName)
        {
            UserId = userId;
            DisplayName = displayName;
        }
    }

    public class Credential
    {
        internal readonly string Token;

        internal Credential(string token) { Token = token; }
    }

    public static class FacebookAuthProvider
    {
        public static Credential GetCredential(string accessToken) { return new Credential(accessToken); }
    }
}
