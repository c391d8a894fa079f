/*
 * Checks the game's data rules against the World fixture: bonus lookups against the shipped JSON
 * tables, how missions are set up and how they count progress, daily reward cards paying into the
 * landmark, and saving and reloading Mission and UserData. It also covers the cloud copy string
 * and localized text lookup. The version tests write ES2 tags by hand under the Save prefix to
 * build older saves. The version-1 case depends on tags left behind by the current-version save
 * made earlier in the same test. The cloud test saves twice so that the reload shows which data
 * was kept.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>Bonus tables, missions, UserData saves and the cloud copy, and TextLocalization's fallbacks.</summary>
public class RulesDataTests : World
{
    /// <summary>
    /// Prefix for ES2 keys: the file name and its options, with a tag name appended to address one
    /// value, as the version tests do to build older saves by hand.
    /// </summary>
    const string Save = "save.dat?encrypt=true&password=YOUR_SAVE_PASSWORD&tag=";
    /// <summary>
    /// Two fixed timestamps with different fields, so a round trip that drops or swaps either one
    /// shows up.
    /// </summary>
    static readonly DateTime Day1 = new DateTime(2024, 3, 5, 10, 20, 30), Day2 = new DateTime(2024, 4, 6, 7, 8, 9);

    [Fact]
    public void BonusLookupsTakeTheHighestRowReached()
    {
        // Data/time_bonus.json: 1 s -> 50 ... 5 -> 100, 60 -> 1800, 80 -> 2400 (top).
        TotalManager tm = TotalManager.instance;
        // Below the first row there is no bonus.
        Assert.Equal(0, tm.GetTimeBonus(0));
        Assert.Equal(50, tm.GetTimeBonus(1));
        // Between rows the lookup takes the row at or below the value, so 4 s still pays the 1 s
        // row's 50 and 79 s pays the 60 s row's 1800.
        Assert.Equal(50, tm.GetTimeBonus(4));
        Assert.Equal(100, tm.GetTimeBonus(5));
        Assert.Equal(1800, tm.GetTimeBonus(79));
        Assert.Equal(2400, tm.GetTimeBonus(80));
        // Past the top row the top bonus holds.
        Assert.Equal(2400, tm.GetTimeBonus(999));

        // Data/streak_bonus.json: 2 -> 5 %, 3 -> 10 %, 15 -> 40 %, 20 -> 50 % (top).
        foreach (var (streak, percent) in new[] { (1, 0f), (2, 0.05f), (4, 0.10f), (19, 0.40f), (20, 0.50f), (60, 0.50f) })
        {
            // GetStreakBonus takes no argument and reads the streak from userData, so it is set
            // before each call; 4 falls on the 3 row (10 %) and 19 on the 15 row (40 %).
            tm.userData.curStreak = streak;
            // Compared to four decimal places because the percentages are floats.
            Assert.Equal(percent, tm.GetStreakBonus(), 4);
        }
    }

    [Fact]
    public void NewMissionsHoldEachTypeOnceWithTargetsByAge()
    {
        // Expected TOTAL_POINTS, WINS_COUNT and STREAK targets for three of the ages.
        var expected = new[]
        {
            (Age.TYPE.STONE_AGE, 50000, 5, 3), (Age.TYPE.INDUSTRIAL_AGE, 80000, 10, 5), (Age.TYPE.SPACE_AGE, 100000, 15, 6),
        };
        foreach (var (age, points, wins, streak) in expected)
        {
            TotalManager.instance.userData.curAge = age;
            // Starts from a used mission with a time-attack length and a count, to show that
            // SetNewMission resets all of them.
            var m = new Mission { alreadyGet = true, minTimeAttack = 40 };
            m.curCount[0] = 9;
            // The targets depend on the curAge set just above.
            m.SetNewMission();

            int Max(Mission.TYPE t) => m.maxCount[Array.IndexOf(m.mission, t)];
            // The slot order is not fixed, so the types are sorted first; each of the three
            // appears once and TIME_ATTACK does not appear.
            Assert.Equal(new[] { Mission.TYPE.TOTAL_POINTS, Mission.TYPE.WINS_COUNT, Mission.TYPE.STREAK }, m.mission.OrderBy(t => t));
            Assert.Equal((points, wins, streak), (Max(Mission.TYPE.TOTAL_POINTS), Max(Mission.TYPE.WINS_COUNT), Max(Mission.TYPE.STREAK)));
            Assert.All(m.curCount, c => Assert.Equal(0, c));
            Assert.False(m.alreadyGet);
            Assert.Equal(0, m.minTimeAttack);
        }
    }

    [Fact]
    public void MissionProgressAddsCapsAndBreaksStreaks()
    {
        // STONE_AGE gives targets of 50000 points, 5 wins and 3 streak, which the caps below
        // reach.
        TotalManager.instance.userData.curAge = Age.TYPE.STONE_AGE;
        var m = new Mission();
        m.SetNewMission();
        int Cur(Mission.TYPE t) => m.curCount[Array.IndexOf(m.mission, t)];

        m.MissionPoint(20000);
        m.MissionPoint(20000);
        Assert.Equal(40000, Cur(Mission.TYPE.TOTAL_POINTS));
        m.MissionPoint(20000);
        // A third 20000 would make 60000, but the count stops at the 50000 target.
        Assert.Equal(50000, Cur(Mission.TYPE.TOTAL_POINTS));

        m.MissionWins();
        Assert.Equal(1, Cur(Mission.TYPE.WINS_COUNT));
        for (int i = 0; i < 9; i++) m.MissionWins();
        // Ten wins in all would reach 10, but the count caps at the target of 5.
        Assert.Equal(5, Cur(Mission.TYPE.WINS_COUNT));

        m.MissionStreak(true);
        m.MissionStreak(true);
        Assert.Equal(2, Cur(Mission.TYPE.STREAK));
        m.MissionStreak(false);
        // A loss sets the streak back to zero, not down by one.
        Assert.Equal(0, Cur(Mission.TYPE.STREAK));
        for (int i = 0; i < 5; i++) m.MissionStreak(true);
        // Five wins after the reset stop at the target of 3.
        Assert.Equal(3, Cur(Mission.TYPE.STREAK));

        // No time attack slot: nothing happens.
        m.MissionTimeAttack();
        Assert.Equal(default, m.timeAttackEnd);
    }

    [Fact]
    public void PointCardsPickedWithOneMorePayTheirSumOnce()
    {
        // Fixes Unity's random seed so the panel's setup repeats; the cards' rewards are
        // overwritten below anyway.
        UnityEngine.Random.InitState(1);
        Scenes.Start();
        Commands.Run("wait 5");
        TotalManager.instance.settingData.isTuto = true;    // a returning player: the day's cards come first
        Commands.Run("press TitleSceneManager.OnStartGame");
        Commands.Run("wait 4");
        var panel = (PanelDailyReward)Commands.Newest(typeof(PanelDailyReward));
        // Card i is set to 100 + 50 i points, so card 0 pays 100 and card 1 pays 150.
        for (int i = 0; i < panel.rewardCards.Length; i++)
            panel.rewardCards[i].GetComponent<RewardCard>().SetReward(new RewardTable(RewardCard.Reward.POINT, 100 + 50 * i));
        Commands.Run("press PanelDailyReward.OnButtonSelectCard 0");
        // After one pick the one-more button offers a second card; after the second pick it is
        // hidden.
        Assert.True(panel.btnRewardOneMore.activeSelf);
        Commands.Run("press PanelDailyReward.OnButtonGetOneMore");
        Commands.Run("wait 3");
        Commands.Run("press PanelDailyReward.OnButtonSelectCard 1");
        Assert.False(panel.btnRewardOneMore.activeSelf);
        Commands.Run("press PanelDailyReward.OnButtonGetReward");
        Commands.Run("wait 5");
        Commands.Run("press PanelClear.OnGainPoint");
        Commands.Run("wait 4");
        // The two picked cards, 100 + 150, reach the landmark points as one payment of 250.
        Assert.Equal(250, TotalManager.instance.userData.curLandmarkPoint);
    }

    [Fact]
    public void TimeAttackCountsOnlyInsideItsWindow()
    {
        // Only slot 1 is TIME_ATTACK, with a target of 3 and a 40-minute window.
        var m = new Mission { minTimeAttack = 40 };
        m.mission[1] = Mission.TYPE.TIME_ATTACK;
        m.maxCount[1] = 3;

        DateTime before = DateTime.UtcNow;
        // The first count opens the window: timeAttackEnd becomes now plus minTimeAttack minutes,
        // checked against clock readings taken before and after the call.
        m.MissionTimeAttack();
        Assert.Equal(1, m.curCount[1]);
        Assert.InRange(m.timeAttackEnd, before.AddMinutes(40), DateTime.UtcNow.AddMinutes(40));

        // Four more calls inside the window would reach 5, but the count stops at 3.
        for (int i = 0; i < 4; i++) m.MissionTimeAttack();
        Assert.Equal(3, m.curCount[1]);

        m.curCount[1] = 2;
        // An end time one second in the past makes the next call count nothing.
        m.timeAttackEnd = DateTime.UtcNow.AddSeconds(-1);
        m.MissionTimeAttack();
        Assert.Equal(2, m.curCount[1]);
    }

    [Fact]
    public void MissionSaveLoadRoundTrips()
    {
        // Every field is set away from its default, so the fresh Mission below can match only by
        // loading.
        var m = new Mission { alreadyGet = true, minTimeAttack = 90, lastAttendanceTime = Day1, timeAttackEnd = Day2 };
        m.mission = new[] { Mission.TYPE.STREAK, Mission.TYPE.TIME_ATTACK, Mission.TYPE.WINS_COUNT };
        m.curCount = new[] { 1, 2, 3 };
        m.maxCount = new[] { 4, 3, 7 };
        m.Save();

        // A new Mission already holds what Save wrote, without any explicit Load call.
        var back = new Mission();
        Assert.True(back.alreadyGet);
        Assert.Equal(m.mission, back.mission);
        Assert.Equal(m.curCount, back.curCount);
        Assert.Equal(m.maxCount, back.maxCount);
        Assert.Equal((90, Day1, Day2), (back.minTimeAttack, back.lastAttendanceTime, back.timeAttackEnd));
    }

    /// <summary>
    /// Fills every field that AssertSame compares with distinct values.
    /// </summary>
    static UserData Filled()
    {
        var u = new UserData
        {
            curAge = Age.TYPE.GLOBAL_AGE, selectedAge = Age.TYPE.MIDDLE_AGE, curLandmark = 4, curLandmarkPoint = 321,
            curStreak = 6, items = new[] { 1, 2, 3 }, bestScore = 9000, totalScore = 123456, noAds = true,
            lastAttendanceTime = Day1, lastAttendanceTime2 = Day2, checkAttend = 5, isTodayShare = true, cntDoublePoint = 2,
        };
        return u;
    }

    /// <summary>
    /// Compares the fields Filled sets, with items compared as a sequence.
    /// </summary>
    static void AssertSame(UserData a, UserData b)
    {
        Assert.Equal((a.curAge, a.selectedAge, a.curLandmark, a.curLandmarkPoint, a.curStreak, a.bestScore, a.totalScore),
            (b.curAge, b.selectedAge, b.curLandmark, b.curLandmarkPoint, b.curStreak, b.bestScore, b.totalScore));
        Assert.Equal(a.items, b.items);
        Assert.Equal((a.noAds, a.isTodayShare, a.lastAttendanceTime, a.lastAttendanceTime2, a.checkAttend, a.cntDoublePoint),
            (b.noAds, b.isTodayShare, b.lastAttendanceTime, b.lastAttendanceTime2, b.checkAttend, b.cntDoublePoint));
    }

    [Fact]
    public void UserDataVersion2RoundTripsAndVersion1ResetsSecondAttendance()
    {
        UserData saved = Filled();
        // Round trip at the current save version.
        saved.Save();
        var back = new UserData();
        back.Load();
        AssertSame(saved, back);

        // A version-1 save: no second attendance tags.
        ES2.Save(1, Save + "saveVer");
        // curAge is stored as a number; 2 reads back as INDUSTRIAL_AGE.
        ES2.Save(2, Save + "curAge");
        ES2.Save(8, Save + "ITEM.MAGIC");
        // Dates are stored as their ToString text.
        ES2.Save(Day2.ToString(), Save + "lastAttendanceTime");
        foreach (var tag in new[] { "lastAttendanceTime2", "checkAttend", "cntDoublePoint" })
            Assert.True(ES2.Exists(Save + tag)); // left over from the version-2 save above, to be ignored
        // Loading into a filled object shows that the version-1 path resets the three newer fields
        // to defaults instead of keeping them.
        var old = Filled();
        old.Load();
        Assert.Equal((Age.TYPE.INDUSTRIAL_AGE, 8, Day2), (old.curAge, old.items[(int)UserData.ITEM.MAGIC], old.lastAttendanceTime));
        Assert.Equal((new DateTime(), 0, 0), (old.lastAttendanceTime2, old.checkAttend, old.cntDoublePoint));

        // A save from before the version tag: read as version 1.
        File.Delete(Path.Combine(dataPath, "save.dat"));
        ES2.Save(Day2.ToString(), Save + "lastAttendanceTime");
        var older = Filled();
        older.Load();
        // Without saveVer, Load takes the version-1 path and the newer fields come back as
        // defaults.
        Assert.Equal((Day2, new DateTime(), 0, 0), (older.lastAttendanceTime, older.lastAttendanceTime2, older.checkAttend, older.cntDoublePoint));
    }

    [Fact]
    public void CloudCopyRoundTripsAndIsSaved()
    {
        // The copy made in the same session as the first save, before any restart.
        var source = Filled();
        source.Save();

        // The copy is one string carrying every field that AssertSame compares.
        string copy = source.GetCloudSaveData();
        var target = new UserData();
        target.Init();
        target.Save(); // the local save now differs from the copy
        // SetCloudSaveData overwrites the fields and, as the reload below shows, also writes them
        // over target's local save.
        target.SetCloudSaveData(copy);
        AssertSame(source, target);

        var reloaded = new UserData();
        reloaded.Load();
        AssertSame(source, reloaded);
    }

    [Fact]
    public void LocalTextFallsBackToEmpty()
    {
        // Set to English so the expected text does not depend on the machine's culture.
        TextLocalization.SetCurLanguage(TextLocalization.LANGUAGE_CODE.EN);
        Assert.Equal("Settings", TextLocalization.GetLocalText("SETTING"));
        // Null, empty and unknown keys all give an empty string, never the key or null.
        Assert.Equal("", TextLocalization.GetLocalText(null));
        Assert.Equal("", TextLocalization.GetLocalText(""));
        Assert.Equal("", TextLocalization.GetLocalText("NO_SUCH_KEY"));
    }

    [Theory]
    [InlineData("ko-KR", TextLocalization.LANGUAGE_CODE.KR, "설정")]
    [InlineData("ja-JP", TextLocalization.LANGUAGE_CODE.JP, "設定")]
    [InlineData("fr-FR", TextLocalization.LANGUAGE_CODE.EN, "Settings")]
    public void FirstRunFollowsTheDeviceThenTheStoredChoice(string culture, TextLocalization.LANGUAGE_CODE code, string setting)
    {
        // CurrentUICulture is global, so it is restored however the asserts end.
        CultureInfo was = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo(culture);
            // On a first run LoadLanguage picks the language from CurrentUICulture, and a culture
            // without its own table falls back to EN.
            TextLocalization.LoadLanguage();
            Assert.Equal(code, TextLocalization.GetCurLanguage());
            Assert.Equal(setting, TextLocalization.GetLocalText("SETTING"));

            // The device switches to another supported language, yet the first choice stays, so
            // LoadLanguage must have stored it.
            CultureInfo.CurrentUICulture = new CultureInfo(culture == "ko-KR" ? "ja-JP" : "ko-KR");
            TextLocalization.LoadLanguage();
            Assert.Equal(code, TextLocalization.GetCurLanguage());
        }
        finally { CultureInfo.CurrentUICulture = was; }
    }
}
