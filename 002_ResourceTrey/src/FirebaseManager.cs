/*
 * Signs into Firebase with a Facebook access token, then reads or writes the player's JSON record
 * under users/<Facebook profile ID>. Each operation reports through its own static Action<bool>
 * event, fired from the task continuation and then cleared, so listeners subscribe again for each
 * call. The record key comes from FaceBookManager.profileID, so reads and writes need a loaded
 * profile first. Reads leave their JSON in TotalManager.firebaseJson for other code to parse.
 */
using System;
using UnityEngine;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Unity.Editor;

public class FirebaseManager : MonoBehaviour
{
    public static event Action<bool> ActionFirebaseLogin = (a) => { };
    public static event Action<bool> ActionFirebaseGetData = (a) => { };
    public static event Action<bool> ActionFirebaseSetData = (a) => { };

    private static FirebaseManager _instance = null; 

    public static FirebaseManager instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("FirebaseManager");
                go.AddComponent<FirebaseManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Taken in the field initializer, so it is fetched when the component is constructed, before
    /// Awake.
    /// </summary>
    private Firebase.Auth.FirebaseAuth auth = FirebaseAuth.DefaultInstance;

    private string firebaseID;

    void Awake()
    {
        DontDestroyOnLoad(this);
        _instance = this;
    }

    /// <summary>
    /// Expects a Facebook access token string and exchanges it for a Firebase credential.
    /// </summary>
    public void Login(string tokenString)
    {
        Firebase.Auth.Credential credential =
            Firebase.Auth.FacebookAuthProvider.GetCredential(tokenString);

        auth.SignInWithCredentialAsync(credential).ContinueWith(task =>
        {
            // A cancelled sign-in reports false but, unlike the fault and success paths, leaves
            // ActionFirebaseLogin subscribed.
            if (task.IsCanceled)
            {
                if (ActionFirebaseLogin != null)
                {
                    ActionFirebaseLogin(false);
                }

                EFDebug.Log("SignInWithCredentialAsync was canceled.");
                return;
            }
            if (task.IsFaulted)
            {
                if (ActionFirebaseLogin != null)
                {
                    ActionFirebaseLogin(false);
                    ActionFirebaseLogin = null;
                }

                EFDebug.Log("SignInWithCredentialAsync encountered an error: " + task.Exception);
                return;
            }
            Firebase.Auth.FirebaseUser newUser = task.Result;
            Debug.LogFormat("User signed in successfully: {0} ({1})",
                newUser.DisplayName, newUser.UserId);
            firebaseID = newUser.UserId;

            if (ActionFirebaseLogin != null)
            {
                ActionFirebaseLogin(true);
                ActionFirebaseLogin = null;
            }
        });
    }

    public void GetServerData()
    {
        EFDebug.Log("FireBase GetServerData() >>");

        // Set before every access so the database address is known when running in the editor.
        FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, "https://your-firebase-project.example/");

        // An empty profileID would point this at the whole users node rather than at one player.
        DatabaseReference reference = FirebaseDatabase.DefaultInstance.GetReference("users/" + FaceBookManager.instance.profileID);

        EFDebug.Log("FireBase GetServerData() PATH: " + reference.ToString());

        reference.GetValueAsync().ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
                if(ActionFirebaseGetData != null)
                {
                    ActionFirebaseGetData(false);
                    ActionFirebaseGetData = null;
                }
            }
            else if (task.IsCompleted && !task.IsCanceled)
            {
                DataSnapshot snapshot = task.Result;

                // The raw JSON text is stored before the event fires, so listeners read the new
                // value.
                TotalManager.instance.firebaseJson = snapshot.GetRawJsonValue();

                EFDebug.Log("FireBase GetServerData() : " + TotalManager.instance.firebaseJson);
                
                if (ActionFirebaseGetData != null)
                {
                    ActionFirebaseGetData(true);
                    ActionFirebaseGetData = null;
                }
            }
            else
            {
                // Reached for a cancelled read, which reports false like a fault.
                EFDebug.Log("FireBase GetServerData() : " + task.IsCanceled);

                if (ActionFirebaseGetData != null)
                {
                    ActionFirebaseGetData(false);
                    ActionFirebaseGetData = null;
                }
            }
        });
    }

    public void SetServerData(string strJson)
    {
        FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, "https://your-firebase-project.example/");

        DatabaseReference reference = FirebaseDatabase.DefaultInstance.RootReference;

        // Replaces the whole users/<profileID> record with the given JSON instead of merging
        // fields.
        reference.Child("users").Child(FaceBookManager.instance.profileID).SetRawJsonValueAsync(strJson).ContinueWith(task =>
        {
            if(task.IsFaulted || task.IsCanceled)
            {
                if (ActionFirebaseSetData != null)
                {
                    ActionFirebaseSetData(false);
                    ActionFirebaseSetData = null;
                }
            }
            else
            {
                if (ActionFirebaseSetData != null)
                {
                    ActionFirebaseSetData(true);
                    ActionFirebaseSetData = null;
                }
            }
        });
    }
}
