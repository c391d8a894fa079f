using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: the engine is one world, so each test starts from an empty one with its own
/// persistentDataPath and the plug-ins' shared state cleared.
/// </summary>
public abstract class World : IDisposable
{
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
    }

    /// <summary>Runs the frames of that much game time.</summary>
    protected static void Wait(float seconds) => Engine.Advance(seconds);

    public void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(dataPath, true); } catch (IOException) { }
    }
}
