using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: the engine is one world, so each test starts from an empty one with its own
/// persistentDataPath and the shared state of the plug-ins and the game cleared, as a new app process has it.
/// </summary>
public abstract class World : IDisposable
{
    static readonly int scorePerMatch = Define.SCORE_PER_MATCH;
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "resourcetrey-tests", Guid.NewGuid().ToString("N"));

    protected World()
    {
        Directory.CreateDirectory(dataPath);
        Engine.Reset(dataPath);
        UM_InAppPurchaseManager.ResetForTest();
        IronSource.AdsAvailable = true;
        Facebook.Unity.FB.LogOut();
        com.adjust.sdk.Adjust.TrackedEvents.Clear();
        GooglePlayGames.PlayGamesPlatform.UnlockedAchievements.Clear();
        UM_ShareUtility.Shared.Clear();
        // The game's statics as loaded; the cheat and the ad counter change them.
        Define.SCORE_PER_MATCH = scorePerMatch;
        PlayManager.curCountAd = 0;
        AdsManager.onRewardAds = IAPManager.OnPurchaseResult = IAPManager.OnRestoreResult = null;
        // Handlers of earlier tests' (destroyed) objects are left on static events: the ad plug-in's
        // and the game's own.
        foreach (var f in typeof(IronSourceEvents).GetFields()) Empty(f);
        foreach (var (type, name) in new[] { (typeof(FaceBookManager), "ActionFacebookLogin"), (typeof(FirebaseManager), "ActionFirebaseLogin"),
            (typeof(FirebaseManager), "ActionFirebaseGetData"), (typeof(FirebaseManager), "ActionFirebaseSetData"), (typeof(Age), "ActionUpgrade") })
            Empty(type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic));
    }

    static void Empty(FieldInfo f)
    {
        var args = f.FieldType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
        f.SetValue(null, Expression.Lambda(f.FieldType, Expression.Empty(), args).Compile());
    }

    /// <summary>Runs the frames of that much game time.</summary>
    protected static void Wait(float seconds) => Engine.Advance(seconds);

    public void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(dataPath, true); } catch (IOException) { }
    }
}
