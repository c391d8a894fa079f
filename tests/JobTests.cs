/*
 * Plays the game end to end through scene loads, button presses, keys and swipes, then checks the
 * saved player, the settings, the ad and store counters and the text on screen. Each test first
 * reaches a known starting point with Launch, ToMenu or Scenes.Start. It then alternates Run
 * commands with Wait or WaitFor, so that animations and timers finish before the next assertion.
 * Tests that restart call Engine.Reset, on the same data path to check what persists or on a
 * sub-folder to model a fresh install. Ad, store and platform counters are read before and after
 * an action, so each check is a difference rather than an absolute count.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using GooglePlayGames;
using com.adjust.sdk;
using STATE = PlayManager.STATE;

/// <summary>
/// One test for each job in shared/JOBS.md, played through the start example's scenes and commands.
/// </summary>
public class JobTests : GameWorld
{
    /// <summary>
    /// Runs body with the current culture swapped for the named one and restores the previous
    /// culture in finally, even when an assertion inside body throws, so culture-dependent
    /// formatting cannot leak into later tests.
    /// </summary>
    static void InCountry(string culture, Action body)
    {
        var before = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo(culture);
        // Clearing cached culture data on both the switch and the restore keeps formatting from
        // using values cached under the other culture.
        CultureInfo.CurrentCulture.ClearCachedData();
        try { body(); }
        finally { CultureInfo.CurrentCulture = before; before.ClearCachedData(); }
    }

    /// <summary>
    /// Covers first launch: the logo shows fully opaque at one second and has faded by two and a
    /// half seconds. The title appears about five seconds in. Platform sign-in, Facebook init and
    /// the banner are up by then, and the consent popup blocks until accepted.
    /// </summary>
    [Fact]
    public void J01_StartLogoTitleConsentMenu() => InCountry("de-DE", () =>
    {
        // Stays null unless the login event fires, so the later Assert.False passes only when the
        // event reported false, not when it never fired.
        bool? facebookLogin = null;
        FaceBookManager.ActionFacebookLogin += isLogin => facebookLogin = isLogin;
        Scenes.Start();
        var logo = Find<LogoSceneManager>().imgLogo;
        Wait(1);
        Assert.True(logo.color.a > 0.99f);
        Assert.NotNull(AudioManager.instance.GetAudioSourceBG());
        Wait(1.5f);
        Assert.True(logo.color.a < 0.1f);
        Assert.Equal("SceneLogo", SceneManager.GetActiveScene().name);
        Wait(2.5f);
        Assert.Equal("SceneTitle", SceneManager.GetActiveScene().name);
        Assert.EndsWith("Ver 1.0.0", Find<TitleSceneManager>().textCopyright.text);
        Assert.True(Social.localUser.authenticated);
        Assert.True(Facebook.Unity.FB.IsInitialized);
        Assert.False(facebookLogin); // told: not logged in
        Assert.True(IronSource.BannerVisible);
        var policy = Find<Policy>();
        // Confirm stays disabled until the accept button is pressed, so the press order below
        // matters.
        Assert.False(policy.btnConfirm.interactable);
        Run("press Policy.OnButtonIAccept");
        Assert.True(policy.btnConfirm.interactable);
        Run("press Policy.OnButtonConfirm");
        Assert.Null(Find<Policy>());
        Assert.True(TotalManager.instance.settingData.isPolicy);
        // A second start on the same data must skip the consent popup, which shows that isPolicy
        // was saved rather than only held in memory.
        Engine.Reset(dataPath); // the app restarts on the same data: the consent is kept
        Scenes.Start();
        Wait(5);
        Assert.Equal("SceneTitle", SceneManager.GetActiveScene().name);
        Assert.Null(Find<Policy>());
        Run("press TitleSceneManager.OnStartGame");
        Wait(2);
        Assert.Equal(STATE.NO_PLAY, Play.state);
        // Slot 1 starts at five items; J05 and J16 build on this starting count.
        Assert.Equal("5", Play.textItemNum[1].text);
        Assert.StartsWith(Local("AGE_0") + "  0 /", Play.ageManager.ageTopic.text);
    });

    /// <summary>
    /// One round with a saved streak of 4 and two double-point charges. On the clear panel,
    /// textScore[0] is the match score, [1] the time bonus, [3] the streak bonus and [4] the sum.
    /// </summary>
    [Fact]
    public void J02_RoundScoresCombosAndClearPanelCountsBonuses()
    {
        ToMenu(2);
        User.curStreak = 4; // the saved player: four wins in a row and two double-point charges
        User.cntDoublePoint = 2;
        StartRound();
        // Five quick matches must trigger the combo effect and leave at least one special block on
        // the board.
        for (int i = 0; i < 5; i++) Assert.True(MatchPair());
        Assert.NotNull(Find<ComboEffect>());
        Assert.Contains(BoardManager.Instance.blocks.Cast<Block>(), b => b != null && b.type != Block.TYPE.NORMAL);
        ClearBoard();
        var clear = Cleared();
        // Parses every score line on the clear panel; index 2 takes no part in the checks below.
        int[] s = clear.textScore.Select(Num).ToArray();
        Assert.Equal(0, s[0] % Define.SCORE_PER_MATCH);
        // A whole board scores 12 to 15 matches' worth, always a multiple of SCORE_PER_MATCH.
        Assert.InRange(s[0], 12 * Define.SCORE_PER_MATCH, 15 * Define.SCORE_PER_MATCH);
        Assert.Equal(5, User.curStreak);
        Assert.Contains("ACHIEVEMENT_ID_STREAK_5", PlayGamesPlatform.UnlockedAchievements);
        // The time bonus must equal twice some row of timeTable, whichever row the clear time fell
        // into.
        Assert.Contains(TotalManager.instance.timeTable, t => t.score * 2 == s[1]);
        // The streak bonus is 15 percent of the match score, truncated: a match score of 1300
        // would give (int)195.0 = 195, and 1310 would give 196.
        Assert.Equal((int)(0.15f * s[0]), s[3]);
        Assert.Equal(s[0] + s[1] + s[3], s[4]);
        // One double-point charge is spent on this clear, so the stored total is twice the panel
        // total and the charge count drops from 2 to 1.
        Assert.Equal(2 * s[4], User.totalScore);
        Assert.Equal(1, User.cntDoublePoint);
    }

    /// <summary>
    /// Jumps to the last landmark of the first age with a 5000-point cheat and checks that banking
    /// points finishes it and unlocks MIDDLE_AGE. Four SkipAge cheats then reach SPACE_AGE, whose
    /// completion moves curAge to MAX and shows the content-end text instead of a next-age button.
    /// </summary>
    [Fact]
    public void J03_PointsBuildLandmarksNextAgeAndContentEnd()
    {
        ToMenu(3);
        Cheat(Enumerable.Repeat("SkipLandMark", 8).Append("CheatScore 5000").ToArray());
        StartRound();
        ClearBoard();
        var clear = Cleared();
        Run("press PanelClear.OnGainPoint");
        Wait(3);
        // After eight skips the banked points must equal exactly the cost of landmark [0, 8], the
        // landmark being built.
        Assert.Equal(TotalManager.instance.landMarks[0, 8].needExp, User.curLandmarkPoint);
        Run("press ExpBalloon.OnButtonClick");
        // The next-age button appears only after the upgrade animation, so the test polls for up
        // to 15 seconds.
        WaitFor(() => clear.btnOpenNextAge.activeSelf, 15);
        Assert.Equal(Age.TYPE.MIDDLE_AGE, User.curAge);
        Assert.Contains("ACHIEVEMENT_ID_MIDDLE_AGE", PlayGamesPlatform.UnlockedAchievements);
        Run("press PanelClear.OnOpenNextAge");
        Wait(3);
        Assert.NotNull(Find<ClearRibbon>());
        Assert.Equal(Age.TYPE.MIDDLE_AGE, User.selectedAge);
        Run("press PanelClear.OnGoGame");
        Wait(2);
        Assert.Null(Find<PanelClear>());

        // Four SkipAge cheats from MIDDLE_AGE reach SPACE_AGE, and eight landmark skips leave only
        // its last landmark to build.
        Cheat(Enumerable.Repeat("SkipAge", 4).Concat(Enumerable.Repeat("SkipLandMark", 8)).Append("CheatScore 15000").ToArray());
        Assert.Equal(Age.TYPE.SPACE_AGE, User.curAge);
        StartRound();
        ClearBoard();
        clear = Cleared();
        Run("press PanelClear.OnGainPoint");
        Wait(3);
        Run("press ExpBalloon.OnButtonClick");
        WaitFor(() => clear.textContent.gameObject.activeSelf, 15);
        Assert.Equal(Age.TYPE.MAX, User.curAge);
        Assert.Equal(Local("CONTENT_END"), clear.textContent.text);
        Run("press PanelClear.OnGoGame");
        Wait(2);
        Assert.Equal(STATE.NO_PLAY, Play.state);
        Assert.Null(Find<PanelClear>());
    }

    /// <summary>
    /// Lets the round timer run out after one match. The alarm animation must start while the game
    /// is still in PLAY. The game-over panel then offers two ad continues of about 30 seconds each,
    /// and no third.
    /// </summary>
    [Fact]
    public void J04_TimeOutContinuesTwiceByAdThenGivesUp()
    {
        ToMenu(4);
        User.curStreak = 3; // a streak that giving up resets
        StartRound();
        Assert.True(MatchPair());
        // Rewarded-video count before the continues, so the check after the loop is a difference.
        int ads = IronSource.RewardedVideosShown;
        WaitFor(() => Play.alarm.GetComponent<Animator>().GetBool("alarm"), 60);
        Assert.Equal(STATE.PLAY, Play.state);
        WaitFor(() => Find<PanelGameover>() != null, 10);
        // The short waits let the panel finish opening before its buttons are read or pressed.
        Wait(0.1f);
        for (int i = 0; i < 2; i++)
        {
            Assert.True(Find<PanelGameover>().btnContinueWithAds.activeSelf);
            Run("press PanelGameover.OnContinue", "press CommonPopup.OnButtonOK");
            float resumed = Time.time;
            WaitFor(() => Find<PanelGameover>() != null, 40);
            // Each continue must restore 30 to 33 seconds of play before time runs out again; the
            // upper bound allows for frame timing.
            Assert.InRange(Time.time - resumed, 30, 33);
            Wait(0.1f);
        }
        Assert.Equal(ads + 2, IronSource.RewardedVideosShown);
        // After two continues the ad button is hidden, which leaves only giving up.
        Assert.False(Find<PanelGameover>().btnContinueWithAds.activeSelf);
        Run("press PanelGameover.Giveup");
        Assert.Equal(0, User.curStreak);
        Cleared();
        Run("press PanelClear.OnGainPoint");
        Wait(4);
        // Giving up still banks the one match made before the timeout: one SCORE_PER_MATCH of
        // landmark points.
        Assert.Equal(Define.SCORE_PER_MATCH, User.curLandmarkPoint);
    }

    /// <summary>
    /// Uses the seed for board 14, which both hint and magic chain can act on and which runs out of
    /// moves twice. Each item press costs one from its slot, starting from five. Slot 0 is shuffle,
    /// slot 1 hint and slot 2 magic chain.
    /// </summary>
    [Fact]
    public void J05_ItemsHintMagicShuffleShopAndNoMoreMoves()
    {
        ToMenu(14);
        User.curStreak = 2; // a streak that leaving the game resets
        StartRound();
        Run("press PlayManager.OnHint");
        Wait(0.3f);
        Assert.Equal(4, User.items[1]);
        // Hinted blocks are the ones whose x scale has shrunk below 0.49; exactly two must match,
        // and they must form a joinable pair.
        var hinted = BoardManager.Instance.blocks.Cast<Block>().Where(b => b != null && b.transform.localScale.x < 0.49f).ToArray();
        Assert.Equal(2, hinted.Length);
        Assert.True(BoardManager.Instance.CanJoin(hinted[0], hinted[1]));
        Wait(1);
        int left = Left;
        Run("press PlayManager.OnMagicChain");
        // Left is the count of blocks on the board, so one magic chain removes exactly one pair.
        Assert.Equal(left - 2, Left);
        Assert.Equal(4, User.items[2]);
        // Five shuffles use up slot 0 from 5 to 0; each must change the pair layout, compared by
        // pairKey cell by cell, null for empty cells.
        for (int i = 5; i > 0; i--)
        {
            // Each one-second wait lets the previous shuffle's animation end before the layout is
            // captured.
            Wait(1);
            var cells = BoardManager.Instance.blocks.Cast<Block>().Select(b => b?.pairKey).ToArray();
            Run("press PlayManager.OnShuffleBlocks");
            Assert.Equal(i - 1, User.items[0]);
            Assert.NotEqual(cells, BoardManager.Instance.blocks.Cast<Block>().Select(b => b?.pairKey).ToArray());
        }
        Wait(1);
        // A sixth shuffle with no items left opens the shop and pauses the game; closing the shop
        // resumes it.
        Run("press PlayManager.OnShuffleBlocks");
        Assert.NotNull(Find<PanelShop>());
        Assert.Equal(STATE.PAUSE, Play.state);
        Run("press PanelShop.OnCloseAction");
        Assert.Equal(STATE.PLAY, Play.state);
        while (MatchPair()) { } // this seed's board runs out of moves, twice
        var none = Find<NoMoreMoves>();
        Assert.NotNull(none);
        // The item shuffle button is hidden because slot 0 is empty, so the only way on is the ad
        // shuffle.
        Assert.False(none.btnShuffleWithItem.activeSelf);
        int ads = IronSource.RewardedVideosShown;
        Run("press NoMoreMoves.OnShuffleWithAds");
        Assert.Equal(ads + 1, IronSource.RewardedVideosShown);
        Assert.Null(Find<NoMoreMoves>());
        // The second dead end is left through exit plus confirmation, which ends the round, resets
        // the streak and opens the clear panel.
        while (MatchPair()) { }
        Run("press NoMoreMoves.OnExit", "press CommonPopup.OnButtonOK");
        Assert.Equal(0, User.curStreak);
        Assert.NotNull(Cleared());
    }

    /// <summary>
    /// The escape key toggles pause both ways. Sound toggles in the pause panel reach both the
    /// saved settings and AudioManager. Retry keeps the streak, a new game resets it, and exit
    /// returns to the menu.
    /// </summary>
    [Fact]
    public void J06_PauseContinueRetryNewGameExitAndSound()
    {
        ToMenu(6);
        User.curStreak = 2; // a streak that a retry keeps and a new game resets
        StartRound();
        Run("key escape");
        Assert.Equal(STATE.PAUSE, Play.state);
        Assert.True(Play.PanelPauseUI.activeSelf);
        Run("key escape");
        Assert.Equal(STATE.PLAY, Play.state);
        Run("press PlayManager.OnPause", "press PanelPause.OnButtonBGM", "press PanelPause.OnButtonSoundFX", "press PanelPause.OnButtonContinue");
        Assert.False(TotalManager.instance.settingData.isBGM || TotalManager.instance.settingData.isSoundFX);
        Assert.False(AudioManager.instance.enableBG || AudioManager.instance.enableFX);
        Assert.Equal(STATE.PLAY, Play.state);
        var game = Play;
        Run("press PlayManager.OnPause", "press PanelPause.OnButtonRetry");
        // Retry replaces the PlayManager, so the wait is for a different instance that has reached
        // PLAY.
        WaitFor(() => Find<PlayManager>() != game && Find<PlayManager>().state == STATE.PLAY, 5);
        Assert.False(Play.PanelMenuUI.activeSelf);
        Assert.Equal(2, User.curStreak);
        game = Play;
        Run("press PlayManager.OnPause", "press PanelPause.OnButtonNewGame", "press CommonPopup.OnButtonOK");
        WaitFor(() => Find<PlayManager>() != game && Find<PlayManager>().state == STATE.PLAY, 5);
        Assert.Equal(0, User.curStreak);
        game = Play;
        Run("press PlayManager.OnPause", "press PanelPause.OnButtonExit", "press CommonPopup.OnButtonOK");
        Wait(2);
        // Exiting reloads the scene: a new PlayManager in NO_PLAY with the menu panel showing.
        Assert.NotSame(game, Play);
        Assert.Equal(STATE.NO_PLAY, Play.state);
        Assert.True(Play.PanelMenuUI.activeSelf);
    }

    /// <summary>
    /// After one SkipAge, a right swipe goes back to the finished STONE_AGE and a left swipe
    /// returns to MIDDLE_AGE. The background sprite and music follow the selection. A round played
    /// in a past age earns no landmark points.
    /// </summary>
    [Fact]
    public void J07_SwipeSelectsAgeAndPastAgeEarnsNoPoints()
    {
        ToMenu(7);
        Cheat("SkipAge");
        Run("swipe right");
        Wait(1);
        var ages = Play.ageManager;
        var music = AudioManager.instance.GetAudioSourceBG();
        Assert.Equal(Age.TYPE.STONE_AGE, User.selectedAge);
        // A finished age shows its landmark count as 9 of 9, with the total in grey.
        Assert.Equal(Local("AGE_0") + "  9 / <color=grey>9</color>", ages.ageTopic.text);
        Assert.Equal("0_bg", ages.ageBG.sprite.name);
        Assert.True(music.isPlaying);
        Assert.StartsWith("bg_0_", music.clip.name);
        Run("swipe left");
        Wait(1);
        Assert.Equal(Age.TYPE.MIDDLE_AGE, User.selectedAge);
        Assert.StartsWith(Local("AGE_1") + "  0 /", ages.ageTopic.text);
        Assert.StartsWith("bg_1_", music.clip.name);
        Run("swipe right");
        Wait(1);
        StartRound();
        // A round in a past age is flagged before it starts, so the clear panel hides the upgrade
        // button and banks zero points.
        Assert.False(Play.isValidPointGame);
        ClearBoard();
        var clear = Cleared();
        Assert.False(clear.btnUpgrade.activeSelf);
        Assert.True(clear.btnGoGame.activeSelf);
        Run("press PanelClear.OnGainPoint");
        Wait(2);
        Assert.Equal(0, User.curLandmarkPoint);
        Assert.Null(Find<PanelClear>());
    }

    /// <summary>
    /// A returning player whose attendance and reward cards are already done for today, so the game
    /// opens on the daily mission panel. Each mission is set one short of its target, and a single
    /// win completes all three. The reward adds 3, 3 and 1 items, and closing it shows one
    /// interstitial.
    /// </summary>
    [Fact]
    public void J08_DailyMissionsProgressAndReward()
    {
        Launch(8);
        // A returning player who has had today's reward cards and attendance.
        TotalManager.instance.settingData.isTuto = true;
        // Both attendance stamps set to now keep the reward-card and attendance panels from
        // opening ahead of the mission panel.
        User.lastAttendanceTime = User.lastAttendanceTime2 = DateTime.UtcNow;
        Run("press TitleSceneManager.OnStartGame");
        Wait(2);
        var m = TotalManager.instance.mission;
        Assert.NotNull(Find<PanelMission>());
        Assert.Equal("0 / 3", Play.lbMissionBtn.text);
        // Mission order is not fixed, so types are sorted; targets are zipped to their types
        // before sorting, giving 50000 points, 5 wins and a streak of 3.
        Assert.Equal(new[] { Mission.TYPE.TOTAL_POINTS, Mission.TYPE.WINS_COUNT, Mission.TYPE.STREAK }, m.mission.OrderBy(t => t));
        Assert.Equal(new[] { 50000, 5, 3 }, m.mission.Zip(m.maxCount).OrderBy(p => p.First).Select(p => p.Second));
        Run("press PanelMission.OnCloseAction");
        Wait(1);
        // One below each target means the next won round must push all three to exactly their
        // targets.
        for (int i = 0; i < 3; i++) m.curCount[i] = m.maxCount[i] - 1; // earlier games today
        StartRound();
        ClearBoard();
        Cleared();
        Assert.Equal(m.maxCount, m.curCount);
        Run("press PanelClear.OnGainPoint");
        Wait(4);
        Run("press PanelClear.OnGoGame");
        Wait(2);
        var panel = Find<PanelMission>();
        // A finished mission set hides the close button, so the reward has to be taken.
        Assert.False(panel.btnClose.activeSelf);
        Assert.True(panel.btnReward.interactable);
        var items = User.items.ToArray();
        int ads = IronSource.InterstitialsShown;
        Run("press PanelMission.OnGetReward");
        Wait(1);
        Assert.True(EventManager.instance.isLockBackKey); // the reward panel keeps events locked
        Assert.Equal(new[] { items[0] + 3, items[1] + 3, items[2] + 1 }, User.items);
        Assert.True(m.alreadyGet);
        Run("press PanelMissionReward.OnCloseAction");
        Wait(1);
        Assert.Equal(ads + 1, IronSource.InterstitialsShown);
        Assert.Null(Find<PanelMissionReward>());
    }

    /// <summary>
    /// Day seven of attendance: one reward card is picked, one more is paid for by a rewarded
    /// video, and the attendance reward then raises double-point charges to 10.
    /// </summary>
    [Fact]
    public void J09_DailyCardsOneMoreByAdAndSeventhDayDoublePoints()
    {
        Launch(9);
        // A returning player on the seventh day of attendance.
        TotalManager.instance.settingData.isTuto = true;
        User.checkAttend = 6;
        Run("press TitleSceneManager.OnStartGame");
        Wait(4);
        var cards = Find<PanelDailyReward>().rewardCards.Select(c => c.GetComponent<RewardCard>()).ToArray();
        var items = User.items.ToArray();
        int ads = IronSource.RewardedVideosShown;
        Run("press PanelDailyReward.OnButtonSelectCard 1");
        Wait(3);
        Run("press PanelDailyReward.OnButtonGetOneMore");
        Wait(3);
        Assert.Equal(ads + 1, IronSource.RewardedVideosShown);
        Run("press PanelDailyReward.OnButtonSelectCard 2");
        Wait(3);
        var picked = new[] { cards[1].rewardInfo, cards[2].rewardInfo };
        // Point rewards would skip User.items, so the expected counts below hold only while both
        // cards are item rewards.
        Assert.DoesNotContain(picked, r => r.type == RewardCard.Reward.POINT); // this seed deals items
        // Builds the expected items: a card adds to the slot equal to its type number, and a
        // SPECIAL card adds its value to all three slots. For example, a type-0 card worth 2 plus
        // a SPECIAL card worth 1 gives +3, +1, +1.
        for (int slot = 0; slot < 3; slot++)
            items[slot] += picked.Where(r => (int)r.type == slot || r.type == RewardCard.Reward.SPECIAL).Sum(r => r.value);
        Run("press PanelDailyReward.OnButtonGetReward");
        Wait(2);
        Assert.Equal(items, User.items);
        Assert.Null(Find<PanelDailyReward>());
        Assert.NotNull(Find<PanelAttendance>());
        Run("press PanelAttendance.OnButtonGetReward");
        Wait(1);
        // The checks fix ten charges after the seventh-day reward and advance checkAttend from 6
        // to 7, after which the mission panel opens.
        Assert.Equal(10, User.cntDoublePoint);
        Assert.Equal(7, User.checkAttend);
        Assert.NotNull(Find<PanelMission>());
    }

    /// <summary>
    /// Shop prices come from the store, restore with no purchase reports none, and paying for
    /// product 7 turns off ads. That hides the banner and the no-ads button and marks the shop
    /// entry sold out.
    /// </summary>
    [Fact]
    public void J10_ShopPricesNoAdsAndRestore()
    {
        ToMenu(10);
        Run("press PlayManager.OnButtonShop");
        Wait(1);
        var shop = Find<PanelShop>();
        Assert.Equal("$0.99", shop.textPrice[0].text);
        Assert.Equal("$2.99", shop.textPrice[7].text);
        Assert.True(shop.btnNoAds.activeSelf);
        Run("press PanelShop.Restore");
        Assert.Equal(Local("RESTORE_NONE"), PopupText);
        Run("press CommonPopup.OnButtonOK", "press PanelShop.OnCloseAction");
        Wait(1);
        // Marks product 7 as paid so that the purchase flow completes instead of being cancelled.
        UM_InAppPurchaseManager.SetPaidForTest(PanelShop.productID[7]); // the player pays in the store
        Run("press PlayManager.BuyNoAds", "press CommonPopup.OnButtonOK");
        WaitFor(() => PopupText == Local("BUY_SUCC"), 10);
        Assert.True(User.noAds);
        Run("press CommonPopup.OnButtonOK");
        Wait(2);
        Assert.False(IronSource.BannerVisible);
        Assert.False(Play.btnNoAds.gameObject.activeSelf);
        Run("press PlayManager.OnButtonShop");
        Wait(1);
        Assert.True(Find<PanelShop>().btnSoldOut.activeSelf);

        // The same store account on a new install: no-ads comes back when the game scene starts.
        Engine.Reset(Path.Combine(dataPath, "reinstall"));
        ToMenu(10);
        Assert.True(User.noAds);
        Assert.Equal(Local("RESTORE_SUCC"), PopupText);
    }

    /// <summary>
    /// Exercises each ad placement in turn: an interstitial on return to focus, a rewarded video
    /// for free points with a 30-minute cooldown, the time-bonus mode, the ad balloon, the doubled
    /// clear score, and the interstitial after the third game.
    /// </summary>
    [Fact]
    public void J11_RewardedAdsInterstitialsAndBanner()
    {
        ToMenu(11);
        Assert.True(IronSource.BannerVisible);
        int inter = IronSource.InterstitialsShown, ads = IronSource.RewardedVideosShown;
        Run("focus off", "focus on");
        Assert.Equal(inter + 1, IronSource.InterstitialsShown);

        Run("press PlayManager.OnButtonGetPoint 4000");
        Cleared();
        Assert.Equal(ads + 1, IronSource.RewardedVideosShown);
        // The free-point cooldown ends 29 to 30 minutes from now, and the protector over the
        // button stays on until then.
        Assert.InRange(TotalManager.instance.settingData.timeAdsOpen - DateTime.UtcNow, TimeSpan.FromMinutes(29), TimeSpan.FromMinutes(30));
        Run("press PanelClear.OnGainPoint");
        Wait(4);
        Assert.Equal(4000, User.curLandmarkPoint);
        Run("press PanelClear.OnGoGame");
        Wait(2);
        Assert.True(Find<FreePointButton>().protector.activeSelf);

        Run("press PlayManager.OnButtonTimeBonusMode", "press CommonPopup.OnButtonOK");
        Wait(2);
        if (Find<PanelTutorial>() != null) Run("press PanelTutorial.OnButtonClose");
        WaitFor(() => Play.state == STATE.PLAY, 5);
        Assert.True(Play.is2XMode);
        Assert.Equal(ads + 2, IronSource.RewardedVideosShown);

        // The ad balloon and the 2x score each count one rewarded video: ads+2 after time-bonus
        // mode becomes ads+4 after the score bonus.
        WaitFor(() => Play.curAdBalloon != null, 10);
        int owned = User.items.Sum();
        Run("press AdBalloon.OnClick", "press CommonPopup.OnButtonOK");
        Assert.NotNull(Find<PopupReward>());
        // A reward popup with cnt 2 must have added 4 items in total; any other reward adds 1.
        Assert.Equal(owned + (Find<PopupReward>().cnt == 2 ? 4 : 1), User.items.Sum());
        Run("press PopupReward.OnCloseAction");
        Assert.Equal(STATE.PLAY, Play.state);

        ClearBoard();
        var clear = Cleared();
        Run("press PanelClear.OnGainPoint");
        WaitFor(() => clear.btnScore2X.activeSelf, 6);
        int bonus = Num(clear.text2XScore), total = User.totalScore;
        Run("press PanelClear.OnButtonBonusScore", "press CommonPopup.OnButtonOK");
        Wait(2);
        Assert.Equal(ads + 4, IronSource.RewardedVideosShown);
        // Taking the 2x bonus replaces the match score line with the bonus amount and adds it on
        // top of the total already saved.
        Assert.Equal(bonus, Num(clear.textScore[0]));
        Assert.Equal(total + bonus, User.totalScore);

        Run("press PanelClear.OnGoGame");
        Wait(2);
        inter = IronSource.InterstitialsShown;
        StartRound();
        // Two retries start games two and three; only after the second does the interstitial count
        // rise by one.
        for (int game = 2; game <= 3; game++)
        {
            Assert.Equal(inter, IronSource.InterstitialsShown);
            var pm = Play;
            Run("press PlayManager.OnPause", "press PanelPause.OnButtonRetry");
            WaitFor(() => Find<PlayManager>() != pm && Find<PlayManager>().state == STATE.PLAY, 5);
        }
        Assert.Equal(inter + 1, IronSource.InterstitialsShown);
    }

    /// <summary>
    /// Runs under de-DE. Turning off all three sound and effect switches must reach AudioManager.
    /// The privacy link opens one URL and escape closes only the privacy panel. Facebook login
    /// opens cloud save, and switching to language 1 (KR) relabels the panel and reloads the game
    /// scene on close.
    /// </summary>
    [Fact]
    public void J12_SettingsSoundEffectsPrivacyFacebookLanguage() => InCountry("de-DE", () =>
    {
        ToMenu(12);
        Run("press PlayManager.OnButtonSetting");
        Wait(1);
        var setting = Find<PanelSetting>();
        var s = TotalManager.instance.settingData;
        Run("press PanelSetting.OnButtonBGM", "press PanelSetting.OnButtonSoundFX", "press PanelSetting.OnButtonBGFX");
        Assert.False(s.isBGM || s.isSoundFX || s.isBGFX);
        Assert.False(AudioManager.instance.enableBG || AudioManager.instance.enableFX);
        Assert.Equal(Local("FX_OFF"), setting.tlFx.GetComponent<Text>().text);
        Assert.True(setting.btnPrivacy.activeSelf);
        int links = Application.OpenedUrls.Count;
        Run("press PanelSetting.OnButtonPolicy", "press PanelDataPrivacy.OnButtonPublish", "key escape");
        Assert.Equal(links + 1, Application.OpenedUrls.Count);
        Assert.Null(Find<PanelDataPrivacy>());
        Assert.NotNull(Find<PanelSetting>());
        Run("press PanelSetting.OnButtonFaceBook");
        WaitFor(() => Find<PanelCloudSave>() != null, 5);
        Assert.False(setting.btnFacebook.activeSelf);
        // After login the Facebook button hides and the label shows the player id from the
        // Facebook SDK.
        Assert.Equal("ID : " + Facebook.Unity.FB.PlayerId, setting.textFacebookID.text);
        Run("press PanelCloudSave.OnCloseAction");
        string english = setting.tlSetting.GetComponent<Text>().text;
        Run("press PanelSetting.OnChangeLanguage 1");
        Assert.Equal(TextLocalization.LANGUAGE_CODE.KR, TextLocalization.GetCurLanguage());
        Assert.Equal(Local("SETTING"), setting.tlSetting.GetComponent<Text>().text);
        Assert.NotEqual(english, Local("SETTING"));
        var game = Play;
        Run("press PanelSetting.OnCloseAction");
        Wait(2);
        Assert.NotSame(game, Play);
        // The reloaded menu shows locked-age names in the new language.
        Assert.Equal(Local("AGE_1"), Play.ageManager.ages[1].txetNameLocked.text);
    });

    /// <summary>
    /// Uploads the save to cloud storage, advances one landmark locally, then downloads. The
    /// download must bring curLandmark back to the uploaded 0 and close the panel.
    /// </summary>
    [Fact]
    public void J13_CloudSaveUploadAndDownload()
    {
        ToMenu(13);
        Run("press PlayManager.OnButtonSetting");
        Wait(1);
        Run("press PanelSetting.OnButtonFaceBook");
        WaitFor(() => Find<PanelCloudSave>() != null, 5);
        Assert.Equal("NO DATA", Find<PanelCloudSave>().textServerData.text);
        Run("press PanelCloudSave.OnButtonUpload", "press CommonPopup.OnButtonOK");
        WaitFor(() => PopupText == Local("SUCC_SAVE_UPLOAD"), 5);
        // The upload is keyed by the Facebook player id, which must appear in the database file
        // written under dataPath.
        Assert.Contains(Facebook.Unity.FB.PlayerId, File.ReadAllText(Path.Combine(dataPath, "firebase-database.json")));
        Run("press CommonPopup.OnButtonOK", "key escape");
        Assert.Null(Find<PanelCloudSave>());
        Run("press PanelSetting.OnCloseAction");
        Wait(1);
        Cheat("SkipLandMark");
        Assert.Equal(1, User.curLandmark);
        Run("press PlayManager.OnButtonSetting");
        Wait(1);
        Run("press PanelSetting.OnButtonCloudSave");
        WaitFor(() => Find<PanelCloudSave>() != null, 5);
        // The server copy still shows landmark 0 of 9 while the local game is on landmark 1.
        Assert.StartsWith(Local("AGE_0") + " 0 / 9", Find<PanelCloudSave>().textServerData.text);
        // Download asks for two confirmations before replacing local data.
        Run("press PanelCloudSave.OnButtonDownload", "press CommonPopup.OnButtonOK", "press CommonPopup.OnButtonOK");
        Wait(3);
        Assert.Equal(0, User.curLandmark);
        Assert.Null(Find<PanelCloudSave>());
    }

    [Fact]
    public void J14_AchievementsLeaderboardLinksAndShare()
    {
        ToMenu(14);
        Run("press PlayManager.ShowAchievement", "press PlayManager.ShowLeaderBoard");
        Assert.Equal(new[] { "achievements", "leaderboard" }, PlayGamesPlatform.ScreensShown.TakeLast(2));
        Run("press PlayManager.OnButtonReview", "press PlayManager.OnButtonLike");
        Assert.True(TotalManager.instance.settingData.isReview);
        Assert.Contains(Application.OpenedUrls, u => u.StartsWith("https://play.google.com/"));
        Assert.Contains(Application.OpenedUrls, u => u.StartsWith("https://www.facebook.com/"));
        Run("press PlayManager.OnButtonGetPoint 4000");
        var clear = Cleared();
        Run("press PanelClear.OnGainPoint");
        WaitFor(() => clear.btnShare.activeSelf, 6);
        // Clearing with a score reports the new total score to the leaderboard.
        Assert.Equal(User.totalScore, PlayGamesPlatform.ReportedScores.Last().Value);
        int shared = UM_ShareUtility.Shared.Count;
        Run("press PanelClear.OnButtonShare");
        Wait(5);
        Assert.Equal(shared + 1, UM_ShareUtility.Shared.Count);
        Assert.True(User.isTodayShare);
        // After sharing, the first score line must read 500.
        Assert.Equal(500, Num(clear.textScore[0]));
    }

    /// <summary>
    /// The info button opens the tutorial and stops time with timeScale 0; escape closes it and
    /// restores 1. The next escape asks to quit: cancel keeps the app running and OK calls
    /// Application.Quit. Starting a game then shows the tutorial again.
    /// </summary>
    [Fact]
    public void J15_TutorialAndQuitPopupOnEscape()
    {
        ToMenu(15);
        Run("press PlayManager.OnButtonInfo");
        Assert.NotNull(Find<PanelTutorial>());
        Assert.Equal(0, Time.timeScale);
        Run("key escape");
        Assert.Null(Find<PanelTutorial>());
        Assert.Equal(1, Time.timeScale);
        Run("key escape");
        Assert.Equal(Local("ASK_QUIT"), PopupText);
        Run("press CommonPopup.OnButtonCancel");
        Assert.Null(Find<CommonPopup>());
        Assert.False(Application.QuitCalled);
        Run("key escape", "press CommonPopup.OnButtonOK");
        Assert.True(Application.QuitCalled);
        Run("press PlayManager.OnGameStart");
        Assert.NotNull(Find<PanelTutorial>());
        Assert.True(TotalManager.instance.settingData.isTuto);
    }

    /// <summary>
    /// Cheat menu presses: each AddItem adds 100 to its slot, giving 105 from the starting 5.
    /// DoubleScore sets 10 charges, SkipLandMark moves to landmark 1, and SkipAge moves to
    /// MIDDLE_AGE and resets the landmark to 0.
    /// </summary>
    [Fact]
    public void J16_CheatMenu()
    {
        ToMenu(16);
        Run("press PlayManager.ShowCheat", "press Cheat.AddItem 0", "press Cheat.AddItem 1", "press Cheat.AddItem 2",
            "press Cheat.DoubleScore", "press Cheat.CheatScore 1000", "press Cheat.SkipLandMark");
        Wait(1);
        Assert.Equal(new[] { 105, 105, 105 }, User.items);
        Assert.Equal("105", Play.textItemNum[2].text);
        Assert.Equal(10, User.cntDoublePoint);
        Assert.Equal(1, User.curLandmark);
        Cheat("SkipAge");
        Assert.Equal(Age.TYPE.MIDDLE_AGE, User.curAge);
        Assert.Equal(0, User.curLandmark);
        StartRound();
        Assert.True(MatchPair());
        Wait(1);
        // CheatScore 1000 makes one match worth 1000, shown with a group separator under the
        // culture this test runs in.
        Assert.Equal("1,000", Play.lbScore.text);
    }

    /// <summary>
    /// Progress, settings, missions and language are changed, then the app restarts on the same
    /// data, and each must reload as saved.
    /// </summary>
    [Fact]
    public void J17_ProgressSettingsMissionsLanguageSurviveRestart()
    {
        ToMenu(17);
        Run("press PlayManager.OnButtonMission");
        Wait(1);
        Run("press PanelMission.OnCloseAction");
        var missions = TotalManager.instance.mission.mission.ToArray();
        var targets = TotalManager.instance.mission.maxCount.ToArray();
        Run("press PlayManager.OnButtonGetPoint 4000");
        Cleared();
        Run("press PanelClear.OnGainPoint");
        Wait(4);
        Run("press PanelClear.OnGoGame");
        Wait(2);
        Run("press PlayManager.OnButtonSetting");
        Wait(1);
        Run("press PanelSetting.OnButtonBGM", "press PanelSetting.OnChangeLanguage 1", "press PanelSetting.OnCloseAction");
        Wait(2);

        // The app restarts on the same data: a new process's language is the default until loaded.
        TextLocalization.curLanguage = TextLocalization.LANGUAGE_CODE.EN;
        Engine.Reset(dataPath);
        ToMenu(17);
        Assert.Equal(4000, User.curLandmarkPoint);
        Assert.False(TotalManager.instance.settingData.isBGM);
        Assert.False(AudioManager.instance.enableBG);
        // The free-point cooldown set by the 4000-point claim must still lie in the future after
        // the restart.
        Assert.True(TotalManager.instance.settingData.timeAdsOpen > DateTime.UtcNow);
        Assert.Equal(missions, TotalManager.instance.mission.mission);
        Assert.Equal(targets, TotalManager.instance.mission.maxCount);
        Assert.Equal(TextLocalization.LANGUAGE_CODE.KR, TextLocalization.GetCurLanguage());
        Assert.Equal(Local("AGE_1"), Play.ageManager.ages[1].txetNameLocked.text);
    }

    /// <summary>
    /// Calls file helpers through Run, which returns the command's printed output; a result line
    /// starts with "= ". The "." folder argument means dataPath itself, and paths are checked under
    /// dataPath.
    /// </summary>
    [Fact]
    public void J18_FileHelpersAsTheExampleCallsThem()
    {
        Scenes.Start();
        Wait(1);
        Assert.Contains("{\"STREAK\":20,\"PERCENT\":50}", Run("press JsonIO.getFileToJsonData Data/streak_bonus"));
        Assert.Contains("TextAsset time_bonus", Run("press ResourceTrey.ResourceTrey.Load Data/time_bonus"));
        Assert.Equal("= True\n", Run("press FileIO.SaveTextFile . notes hello .txt"));
        Assert.True(File.Exists(Path.Combine(dataPath, "notes.txt")));
        Assert.StartsWith("= hello", Run("press FileIO.LoadTextFile . notes .txt"));
        // The test creates the saves folder itself before the helper writes into it.
        Directory.CreateDirectory(Path.Combine(dataPath, "saves"));
        Run("press FileIO.SaveTextFile saves notes bye .txt");
        Assert.StartsWith("= bye", Run("press FileIO.LoadTextFile saves notes .txt"));
        Run("press XMLIO.saveXML hello System.String notes.xml");
        Assert.Contains("<string>hello</string>", File.ReadAllText(Path.Combine(dataPath, "notes.xml")));
        Assert.Equal("= hello\n", Run("press XMLIO.loadXML notes.xml System.String"));
        Assert.Equal("= [1, 2, 3]\n", Run("press JsonIO.MakeJsonToIntArray {\"lv\":[1,2,3]} lv"));
    }

    /// <summary>
    /// Shop purchase of product 2: unpaid, the client sends PayOrder then PayCancel and items stay
    /// the same. Once paid, it sends PayOrder then PayComplete, slot 1 gains 5, and a revenue event
    /// with the product id is recorded.
    /// </summary>
    [Fact]
    public void J19_PaymentProtocolThroughTheShop()
    {
        ToMenu(19);
        Run("press PlayManager.OnButtonShop");
        Wait(1);
        var items = User.items.ToArray();
        var log = new StringWriter();
        var stderr = Console.Error;
        // The client writes its payment messages to standard error, so it is redirected into log
        // and restored in finally even if an assertion fails.
        Console.SetError(log);
        try
        {
            Run("press PanelShop.PurchaseItem 2");
            Assert.NotNull(Find<PanelLoading>());
            WaitFor(() => PopupText == Local("BUY_CANCEL"), 10);
            Assert.Equal(items, User.items);
            Assert.Equal(new[] { "PayOrder", "PayCancel" }, PayCommands(log));
            Run("press CommonPopup.OnButtonOK");

            UM_InAppPurchaseManager.SetPaidForTest(PanelShop.productID[2]); // the player pays in the store
            Run("press PanelShop.PurchaseItem 2");
            WaitFor(() => PopupText == Local("BUY_SUCC"), 10);
            // The log is never cleared, so the second check lists all four commands in order.
            Assert.Equal(new[] { "PayOrder", "PayCancel", "PayOrder", "PayComplete" }, PayCommands(log));
            Assert.Equal(items[1] + 5, User.items[1]);
            Assert.Equal((items[1] + 5).ToString(), Play.textItemNum[1].text);
            Assert.Contains(Adjust.TrackedEvents, e => e.eventToken == PanelShop.productID[2] && e.revenue > 0);
            Assert.Null(Find<PanelLoading>());
        }
        finally { Console.SetError(stderr); }
    }

    // The payment commands the client sent, from its debug log ("[ApiMessage] PayOrder : {...}").
    static string[] PayCommands(StringWriter log) => log.ToString().Split('\n')
        .Where(l => l.StartsWith("[ApiMessage] Pay")).Select(l => l.Split(' ')[1]).ToArray();

    /// <summary>
    /// Runs on a notched-phone model and checks the moving title cloud, camera zoom, the 40-unit
    /// lift of the menu and in-game button bars, the streak banner, the loading animation, and that
    /// both chain effects clean themselves up. The run must end with no engine errors.
    /// </summary>
    [Fact]
    public void J20_EffectsRunOnANotchedPhone()
    {
        // The device model must be set before Launch, since isIPhoneX is read from it when the
        // game starts.
        SystemInfo.deviceModel = "iPhone10,3";
        Launch(20);
        var cloud = Find<Cloud>().cloud.transform;
        var at = cloud.position;
        Wait(1);
        Assert.NotEqual(at, cloud.position);
        Run("press CameraResolution.Zoom 7");
        // Zoom 7 on this screen shape gives an orthographic size of 6.78, compared to two decimal
        // places.
        Assert.Equal(6.78f, Find<CameraResolution>().GetComponent<Camera>().orthographicSize, 2);
        User.curStreak = 2; // the streak banner shows from two wins
        Run("press TitleSceneManager.OnStartGame");
        Wait(2);
        Assert.True(Play.isIPhoneX);
        Assert.Equal(40f, Find<IPhoneXMenuUI>().bottonGrid.transform.localPosition.y);
        Assert.Equal("2 " + Local("STREAK"), Find<StreakBanner>().numStreak.text);
        Run("press PlayManager.OnButtonShop", "press PanelShop.PurchaseItem 1");
        var block = Find<PanelLoading>().blocks[0].transform;
        at = block.localPosition;
        Wait(0.3f);
        Assert.NotEqual(at, block.localPosition);
        WaitFor(() => Find<CommonPopup>() != null, 10);
        Run("press CommonPopup.OnButtonOK", "press PanelShop.OnCloseAction");
        Wait(1);
        StartRound();
        Assert.Equal(40f, Find<IPhoneXInGameUI>().bottonGrid.transform.localPosition.y);
        Run("press PlayManager.OnMagicChain");
        // The second magic chain comes 1.1 seconds after the first, which must produce a combo
        // effect and the shuriken effect.
        Wait(1.1f);
        Run("press PlayManager.OnMagicChain");
        Assert.NotNull(Find<ComboEffect>());
        Assert.NotNull(Find<CFX_AutoDestructShuriken>());
        // Six seconds is long enough for both effects to destroy themselves.
        Wait(6);
        Assert.Null(Find<ComboEffect>());
        Assert.Null(Find<CFX_AutoDestructShuriken>());
        Assert.Equal(0, Engine.ErrorCount);
    }
}
