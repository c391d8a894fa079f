using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The board's rules inside a round started as a player starts it, on boards laid by hand, the round's
/// settings and endings, and the landmark and age upgrade that spends the points.
/// </summary>
public class RulesBoardTests : World
{
    static BoardManager Board => BoardManager.Instance;
    static PlayManager Play => PlayManager.Instance;
    static UserData User => TotalManager.instance.userData;

    // The logo, then the title; the game scene loads on the start button.
    static void OpenGameScene()
    {
        Scenes.Start();
        Commands.Run("wait 5");
    }

    // Start, tutorial closed, and the frames until the dealt board is in play.
    static void StartRound(bool backgroundEffects = true)
    {
        OpenGameScene();
        TotalManager.instance.settingData.isBGFX = backgroundEffects;
        Commands.Run("press TitleSceneManager.OnStartGame");
        Commands.Run("wait 2");
        Commands.Run("press PlayManager.OnGameStart");
        Commands.Run("wait 1");
        Commands.Run("press PanelTutorial.OnButtonClose");
        for (int i = 0; i < 600 && Play.state != PlayManager.STATE.PLAY; i++) Engine.Frame();
        Assert.Equal(PlayManager.STATE.PLAY, Play.state);
    }

    // Lays the dealt tiles out again: '.' empty, '#' a tile nothing pairs with, any other character a face.
    static void Lay(params string[] rows)
    {
        var pool = Board.blocks.Cast<Block>().Where(b => b != null).ToList();
        Array.Clear(Board.blocks, 0, Board.blocks.Length);
        int wall = 1000;
        for (int y = 0; y < rows.Length; y++)
            for (int x = 0; x < rows[y].Length; x++)
            {
                if (rows[y][x] == '.') continue;
                Block b = pool.Count > 0 ? pool[0] : Object.Instantiate(Board.prefBlock);
                pool.Remove(b);
                b.pairKey = rows[y][x] == '#' ? wall++ : rows[y][x];
                b.type = Block.TYPE.NORMAL;
                b.SetPosition(x, y);
            }
        foreach (var b in pool) Object.Destroy(b.gameObject);
        Engine.Frame();
    }

    static Block At(int y, int x) => Board.blocks[y, x];
    static bool Join(int y1, int x1, int y2, int x2) => Board.CanJoin(At(y1, x1), At(y2, x2));
    static void Tap(int y, int x) => Commands.Run("tap " + y + " " + x);
    static void TapPair(int y1, int x1, int y2, int x2) { Tap(y1, x1); Tap(y2, x2); }
    static bool Selected(Block b) => Board.cursorF.activeSelf && b.transform.localScale.x > 0.6f;

    // The score label once its count-up has run; the time left as the bar shows it.
    static int Score() { Commands.Run("wait 0.6"); return int.Parse(new string(Play.lbScore.text.Where(char.IsDigit).ToArray())); }
    static float TimeLeft() => Play.remainTimeBar.fillAmount * Define.MAX_REMAIN_TIME[Board.difficulty];
    // Each tap runs about 0.1 s of clock besides what the pair adds.
    static void AssertTimeAdded(float seconds, float before, int taps) => Assert.InRange(TimeLeft() - before, seconds - taps * 0.1f - 0.1f, seconds - taps * 0.1f + 0.1f);

    [Fact]
    public void JoiningTakesAtMostThreeStraightSegmentsThroughEmptyCells()
    {
        StartRound();

        Lay("######", "#a.#a#", "######", "######", "######");
        Assert.False(Join(1, 1, 1, 4));                 // a tile in the way
        Object.Destroy(At(1, 3).gameObject);
        Board.blocks[1, 3] = null;
        Assert.True(Join(1, 1, 1, 4));                  // straight, once the cell is empty

        Lay("######", "#a..##", "###.##", "###a##", "######");
        Assert.True(Join(1, 1, 3, 3));                  // one turn

        Lay("######", "#a.###", "##.###", "##..a#", "######");
        Assert.True(Join(1, 1, 3, 4));                  // two turns

        Lay("######", "#a.###", "##..##", "###a##", "######");
        Assert.False(Join(1, 1, 3, 3));                 // three turns: four segments

        // Only a path one cell outside the grid joins each pair: above, below, left and right.
        Lay("#p##p#", "r####s", "######", "r####s", "#q##q#");
        Assert.True(Join(0, 1, 0, 4));
        Assert.True(Join(4, 1, 4, 4));
        Assert.True(Join(1, 0, 3, 0));
        Assert.True(Join(1, 5, 3, 5));
    }

    [Fact]
    public void TapsSelectUnselectReplaceAndJoinOnlyInPlayWithoutPopup()
    {
        StartRound();
        // a: a joinable pair beside b; the c square's pairs need four segments; e keeps a move.
        Lay("ab....", "a...ee", "......", "cd....", "dc....");
        Commands.Run("wait 5");

        Tap(0, 0);
        Assert.True(Selected(At(0, 0)));
        Tap(0, 0);
        Assert.False(Board.cursorF.activeSelf);
        Assert.Equal(0.5f, At(0, 0).transform.localScale.x);

        Tap(0, 0);
        Tap(0, 1);                                      // another face
        Assert.True(Selected(At(0, 1)));
        Assert.Equal(0.5f, At(0, 0).transform.localScale.x);
        Tap(3, 0);
        Tap(4, 1);                                      // the same face out of reach
        Assert.True(Selected(At(4, 1)));
        Assert.Equal(0.5f, At(3, 0).transform.localScale.x);
        Assert.NotNull(At(3, 0));

        Tap(0, 0);
        Commands.Run("press PlayManager.OnPause");
        Tap(1, 0);
        Assert.NotNull(At(1, 0));
        Commands.Run("press PanelPause.OnButtonContinue");
        Assert.Equal(PlayManager.STATE.PLAY, Play.state);
        Commands.Run("press PlayManager.ShowPopup");
        Assert.True(Play.isPopup);
        Tap(1, 0);
        Assert.NotNull(At(1, 0));
        Commands.Run("press CommonPopup.OnCloseAction");

        float before = TimeLeft();
        Tap(1, 0);
        AssertTimeAdded(Define.TIME_PER_BLOCK, before, 1);
        Assert.Null(At(0, 0));
        Assert.Null(At(1, 0));
        Assert.Equal(Define.SCORE_PER_MATCH, Score());
        Assert.False(Board.noMoreMoves.activeSelf);
    }

    [Fact]
    public void QuickPairsRaiseTheComboAndEveryFifthMakesASpecialPair()
    {
        StartRound();
        Lay("aabbcc", "ddeeff", "gghhii", "jj....");
        bool AnySpecial() => Board.blocks.Cast<Block>().Any(b => b != null && b.type != Block.TYPE.NORMAL);

        TapPair(0, 0, 0, 1); TapPair(0, 2, 0, 3); TapPair(0, 4, 0, 5); TapPair(1, 0, 1, 1);
        Commands.Run("wait " + (Define.COMBO_VALID_SEC + 0.5f));
        TapPair(1, 2, 1, 3);                            // out of the window: the combo starts again
        Assert.False(AnySpecial());
        TapPair(1, 4, 1, 5); TapPair(2, 0, 2, 1); TapPair(2, 2, 2, 3);
        Assert.False(AnySpecial());

        // The fifth in a row turns the one normal pair left, both tiles, into a time or a point pair;
        // again on fresh boards until both kinds have shown.
        var seen = new System.Collections.Generic.HashSet<Block.TYPE>();
        for (int round = 0; round < 16 && seen.Count < 2; round++)
        {
            if (round > 0)
            {
                Commands.Run("wait " + (Define.COMBO_VALID_SEC + 0.5f));
                Lay("aabbcc", "dd....", "....ee", "jj....");
                TapPair(0, 0, 0, 1); TapPair(0, 2, 0, 3); TapPair(0, 4, 0, 5); TapPair(1, 0, 1, 1);
                Assert.False(AnySpecial());
            }
            Block j1 = At(3, 0), j2 = At(3, 1);
            TapPair(2, 4, 2, 5);
            Assert.Contains(j1.type, new[] { Block.TYPE.TIME_UP, Block.TYPE.POINT_UP });
            Assert.Equal((j1.type, j1.type == Block.TYPE.TIME_UP ? 100 : 101), (j2.type, j2.pairKey));
            Assert.Equal(j1.pairKey, j2.pairKey);
            seen.Add(j1.type);
        }
        Assert.Equal(2, seen.Count);
    }

    [Fact]
    public void TimePairsAddTimeAndPointPairsAddPointsAndA2XGameDoublesPairTime()
    {
        StartRound();
        Lay("tt....", "......", "pp....", "......", "nnmm..");
        At(0, 0).ChangeTimeBlock(); At(0, 1).ChangeTimeBlock();
        At(2, 0).ChangePointBlock(); At(2, 1).ChangePointBlock();
        Commands.Run("wait 10");

        float before = TimeLeft();
        TapPair(0, 0, 0, 1);
        AssertTimeAdded(Define.TIME_PER_TIMEBLOCK, before, 2);
        Assert.Equal(0, Score());

        before = TimeLeft();
        TapPair(2, 0, 2, 1);
        AssertTimeAdded(0, before, 2);
        Assert.Equal(Define.SCORE_PER_POINTBLOCK, Score());

        Play.is2XMode = true;                           // as a 2X game's start sets it
        before = TimeLeft();
        TapPair(4, 0, 4, 1);
        AssertTimeAdded(2 * Define.TIME_PER_BLOCK, before, 2);
    }

    [Fact]
    public void TwoXButtonWithoutAVideoLeavesTheMenuAsItWas()
    {
        OpenGameScene();
        Commands.Run("press TitleSceneManager.OnStartGame");
        Commands.Run("wait 2");
        IronSource.AdsAvailable = false;
        Commands.Run("press PlayManager.OnButtonTimeBonusMode");
        Commands.Run("press CommonPopup.OnButtonOK");
        Assert.Equal(TextLocalization.GetLocalText("NO_ADS"), ((CommonPopup)Commands.Newest(typeof(CommonPopup))).content.text);
        Commands.Run("press CommonPopup.OnButtonOK");
        Commands.Run("wait 2");
        Assert.Equal(PlayManager.STATE.NO_PLAY, Play.state);
        Assert.Null(Commands.Newest(typeof(PanelGameover)));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheSeasonsEffectShowsOnlyWithBackgroundEffectsOn(bool on)
    {
        StartRound(on);
        Assert.Equal(on, Engine.Roots.Any(o => o.name == "SeasonFX" + (int)Play.season + "(Clone)"));
    }

    [Fact]
    public void LeavingARoundBreaksTheStreakAndItsMission()
    {
        StartRound();
        var m = TotalManager.instance.mission;
        (m.mission[0], m.curCount[0], m.maxCount[0]) = (Mission.TYPE.STREAK, 2, 3);
        User.curStreak = 2;
        Commands.Run("press PlayManager.OnPause");
        Commands.Run("press PanelPause.OnButtonExit");
        Commands.Run("press CommonPopup.OnButtonOK");
        Assert.Equal(0, User.curStreak);
        Assert.Equal(0, m.curCount[0]);
        Assert.Equal(0, new Mission().curCount[0]);     // saved
    }

    // Every tile in the cell it names and drawn there, the same faces as before, and a pair that joins.
    static void AssertDealtAgain(int[] faces)
    {
        var tiles = Board.blocks.Cast<Block>().Where(b => b != null).ToList();
        Assert.Equal(faces, tiles.Select(b => b.pairKey).OrderBy(k => k));
        foreach (var b in tiles)
        {
            Assert.Same(b, At(b.y, b.x));
            Assert.Equal(Board.blocksPosition[b.y, b.x], b.positionOri);
        }
        Assert.Contains(tiles, a => tiles.Any(b => b != a && b.pairKey == a.pairKey && Board.CanJoin(a, b)));
    }

    static int[] Faces() => Board.blocks.Cast<Block>().Where(b => b != null).Select(b => b.pairKey).OrderBy(k => k).ToArray();

    [Fact]
    public void NoMovesShowsThePanelInPlayAndShuffleDealsAMove()
    {
        StartRound();
        // Once c goes, a and b sit crosswise: each pair needs four segments.
        Lay("abcc..", "ba....");
        TapPair(0, 2, 0, 3);
        Assert.True(Board.noMoreMoves.activeSelf);
        Assert.Equal(PlayManager.STATE.PLAY, Play.state);

        int[] faces = Faces();
        Commands.Run("press PlayManager.OnShuffleBlocks");
        Assert.False(Board.noMoreMoves.activeSelf);
        Assert.Equal(Define.INIT_SHUFFLE_ITEM - 1, User.items[0]);
        AssertDealtAgain(faces);

        // A full board with one pair: most scatterings leave it unjoinable, so the shuffle must deal again.
        for (int i = 0; i < 5; i++)
        {
            Lay("######", "#a####", "######", "####a#", "######");
            faces = Faces();
            Board.ShuffleBlocks();
            AssertDealtAgain(faces);
        }
    }

    [Fact]
    public void HintMarksAJoinablePairUntilOneOfItGoes()
    {
        StartRound();
        // The crosswise a and b come first but cannot join; the first joinable pair is c at (3,2) and (3,3).
        Lay("ab....", "ba....", "......", "..cc..", "..cc..");
        Commands.Run("press PlayManager.OnHint");
        Commands.Run("wait 0.25");
        Assert.True(Play.nowHint);
        var hinted = Board.blocks.Cast<Block>().Where(b => b != null && b.transform.localScale.x < 0.49f).ToList();
        Assert.Equal(new[] { At(3, 2), At(3, 3) }, hinted);

        TapPair(3, 3, 4, 3);                            // (3,3) goes with the other c
        Assert.False(Play.nowHint);
        Commands.Run("wait 0.25");
        Assert.Equal(0.5f, At(3, 2).transform.localScale.x);
    }

    [Fact]
    public void MagicTakesABlockedPairAndTheLastPairWinsTheSeason()
    {
        StartRound();
        Lay("ab....", "ba....");
        Commands.Run("press PlayManager.OnMagicChain");
        var left = Board.blocks.Cast<Block>().Where(b => b != null).ToList();
        Assert.Equal(2, left.Count);
        Assert.Equal(left[0].pairKey, left[1].pairKey);
        Assert.Equal(Define.SCORE_PER_MATCH, Score());

        TapPair(left[0].y, left[0].x, left[1].y, left[1].x);
        Assert.True(Board.isLastBlock);
        Commands.Run("press PlayManager.OnHint");       // the items refuse once the last pair has gone
        Assert.Equal(Define.INIT_HINT_ITEM, User.items[1]);
        Commands.Run("wait 0.5");
        Assert.Equal(PlayManager.STATE.CLEAR, Play.state);
        Commands.Run("wait 1.5");
        Assert.Equal(1, User.curStreak);
    }

    [Theory]
    [InlineData(Age.TYPE.STONE_AGE, 0, 15000, 1000, Age.UPGRADE.NORMAL, Age.TYPE.STONE_AGE, 0, 1000)]
    [InlineData(Age.TYPE.MIDDLE_AGE, 2, 1000, 5000, Age.UPGRADE.LANDMARK_UP, Age.TYPE.MIDDLE_AGE, 3, 0)]
    public void PointsFillTheLandmarkUpToItsNeedAndReportTheUpgrade(Age.TYPE age, int landmark, int missing, int points,
        Age.UPGRADE expected, Age.TYPE ageAfter, int landmarkAfter, int pointsAfter)
    {
        OpenGameScene();
        int need = TotalManager.instance.landMarks[(int)age, landmark].needExp;
        User.curAge = User.selectedAge = age;
        User.curLandmark = landmark;
        User.curLandmarkPoint = need - missing;
        Commands.Run("press TitleSceneManager.OnStartGame");
        Commands.Run("wait 2");

        var results = new System.Collections.Generic.List<Age.UPGRADE>();
        Action<Age.UPGRADE> record = results.Add;
        Age.ActionUpgrade += record;
        try
        {
            Commands.Run("press PlayManager.NoGameBonus " + points);
            Commands.Run("wait 1.2");
            Commands.Run("press PanelClear.OnGainPoint");
            Commands.Run("wait 3.5");
            Assert.Equal(need - missing + Math.Min(points, missing), User.curLandmarkPoint);
            Assert.Equal(points - Math.Min(points, missing), Score());   // only what the landmark used is spent
            if (expected != Age.UPGRADE.NORMAL)
            {
                Assert.Empty(results);                 // a full landmark waits for its balloon
                Commands.Run("press ExpBalloon.OnButtonClick");
                Commands.Run("wait 3");
            }
            Assert.Equal(new[] { expected }, results);
        }
        finally { Age.ActionUpgrade -= record; }
        Assert.Equal((ageAfter, landmarkAfter, pointsAfter), (User.curAge, User.curLandmark, User.curLandmarkPoint));
        if (expected == Age.UPGRADE.LANDMARK_UP)
            Assert.Equal(PlayManager.STATE.READY_UPGRADE, Play.state);
    }
}
