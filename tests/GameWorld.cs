using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Base of the job tests: the start example's scenes driven by its own commands (Commands.Run), as a
/// player runs the game.
/// </summary>
public abstract class GameWorld : World
{
    static PaymentServer paymentServer;

    protected GameWorld()
    {
        // Every run of the game points at the payment server stand-in, never at the host the code names.
        PaymentServerUp();
    }

    protected static string Run(params string[] lines) => string.Concat(lines.Select(Commands.Run));

    /// <summary>The newest active component of the type (the top-most popup).</summary>
    protected static T Find<T>() where T : Component => (T)Commands.Newest(typeof(T));

    protected static UserData User => TotalManager.instance.userData;
    protected static PlayManager Play => PlayManager.Instance;
    protected static string Local(string tag) => TextLocalization.GetLocalText(tag);
    protected static string PopupText => Find<CommonPopup>()?.content.text;
    protected static int Left => BoardManager.Instance.blocks.Cast<Block>().Count(b => b != null);
    protected static int Num(Text t) => int.Parse(t.text.Replace(",", ""));

    /// <summary>
    /// Runs frames until done; gives up when both that much game time and that much real time (for
    /// answers over the network, which then get a millisecond a frame) have passed.
    /// </summary>
    protected static void WaitFor(Func<bool> done, float seconds = 20)
    {
        var real = System.Diagnostics.Stopwatch.StartNew();
        for (double t = 0; !done(); t += Time.unscaledDeltaTime)
        {
            Assert.True(t < seconds || real.Elapsed.TotalSeconds < seconds, "waited " + seconds + " s in vain");
            Engine.Frame();
            if (t >= seconds) Thread.Sleep(1);
        }
    }

    /// <summary>The logo, then the title scene.</summary>
    protected static void Launch(int seed = 1)
    {
        UnityEngine.Random.InitState(seed);
        Scenes.Start();
        Wait(5);
    }

    /// <summary>The start button: the game scene's menu.</summary>
    protected static void ToMenu(int seed = 1)
    {
        Launch(seed);
        Run("press TitleSceneManager.OnStartGame");
        Wait(2);
    }

    protected static void Cheat(params string[] methods)
    {
        foreach (var m in methods)
        {
            Run("press PlayManager.ShowCheat", "press Cheat." + m);
            Wait(1);
        }
        if (Find<Cheat>() != null) Run("press Cheat.Close");
    }

    /// <summary>The start button of the menu; the first game's tutorial and the streak notice are closed.</summary>
    protected static void StartRound()
    {
        Run("press PlayManager.OnGameStart");
        Wait(1);
        if (Find<PanelTutorial>() != null) Run("press PanelTutorial.OnButtonClose");
        if (Find<CommonPopup>() != null) Run("press CommonPopup.OnButtonOK");
        WaitFor(() => Play.state == PlayManager.STATE.PLAY, 5);
        Wait(0.1f);
    }

    /// <summary>Taps the first joinable pair found row by row; false when the board has none.</summary>
    protected static bool MatchPair()
    {
        var board = BoardManager.Instance;
        var left = board.blocks.Cast<Block>().Where(b => b != null).ToList();
        foreach (var a in left)
            foreach (var b in left)
                if (a != b && a.pairKey == b.pairKey && board.CanJoin(a, b))
                {
                    Run("tap " + a.y + " " + a.x, "tap " + b.y + " " + b.x);
                    return true;
                }
        return false;
    }

    /// <summary>Plays to the last pair; with no move left, shuffles by item on the no-more-moves panel.</summary>
    protected static void ClearBoard()
    {
        for (int i = 0; i < 100 && Left > 0; i++)
            if (!MatchPair())
            {
                Wait(1);
                Run("press NoMoreMoves.OnShuffleWithItem");
            }
        Assert.Equal(0, Left);
    }

    /// <summary>The clear panel once its score has been counted.</summary>
    protected static PanelClear Cleared()
    {
        WaitFor(() => Find<PanelClear>() != null, 30);
        Wait(0.1f);
        var clear = Find<PanelClear>();
        WaitFor(() => clear.panelButtons.activeSelf, 10);
        return clear;
    }

    /// <summary>The payment server stand-in, started once as the example's Program starts it.</summary>
    static void PaymentServerUp()
    {
        if (paymentServer == null)
            paymentServer = Program.StartPaymentServer();
    }
}
