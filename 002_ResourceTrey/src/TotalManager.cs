/*
 * Persistent game-wide hub. On first wake it loads settings, user data and missions, then builds
 * the landmark, time-bonus, streak-bonus and daily-reward tables from JSON under Data/. The
 * lookups rely on the order the loaders give: time and streak tables are reversed so a scan from
 * index 0 meets the highest threshold first. The reward table holds running weight totals for a
 * weighted draw. It also records the device's country code once the locale arrives.
 */
using System;
using UnityEngine;
using LitJson;


public class TotalManager : MonoBehaviour
{
    private static TotalManager _instance = null;

    public static TotalManager instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("TotalManager");
                go.AddComponent<TotalManager>();
            }
            return _instance;
        }
    }

    [HideInInspector]
    public string country = string.Empty;


    public UserData userData;
    public SettingData settingData;
    public Mission mission;

    public LandMark[,] landMarks;
    public TimeTable[] timeTable;
    public StreakTable[] streakTable;
    public RewardTable[] todayRewardTable;

    [HideInInspector]
    public int diceMaxRewardTable;

    [HideInInspector]
    public bool reserve2XMode;
    [HideInInspector]
    public bool reserveRetry;
    [HideInInspector]
    public bool reserveInterstitial;

    [HideInInspector]
    public string firebaseJson;

    [HideInInspector]
    public bool reserveReview;

    void Awake()
    {
        DontDestroyOnLoad(this);
        _instance = this;

        TextLocalization.LoadLanguage();

        settingData = new SettingData();
        settingData.Load();

        userData = new UserData();
        userData.Load();

        mission = new Mission();
        mission.Load();

        LoadJsonData_LandMark();

        LoadJsonData_TimeTable();

        LoadJsonData_StreakTable();

        LoadJsonData_TodayRewardTable();

        Application.targetFrameRate = 50;

        // Subscribes before requesting the locale so the reply is caught; the handler unsubscribes
        // after the first one.
        UM_Location.OnLocaleLoaded += HandleLocaleInfoLoaded;

        // load current locale
        UM_Location.Instance.GetLocale();


        reserveReview = false;
    }

    void HandleLocaleInfoLoaded(UM_LocaleInfo locale)
    {
        UM_Location.OnLocaleLoaded -= HandleLocaleInfoLoaded;

        EFDebug.Log("Locale Info Country:" + locale.CountryCode + "/" + locale.DisplayCountry + "  :   Language:" + locale.LanguageCode + "/" + locale.DisplayLanguage);

        country = locale.CountryCode;
    }

    private void LoadJsonData_LandMark()
    {
        JsonData json = JsonIO.getFileToJsonData("Data/landmark");

        int count = json["LANDMARK"].Count;
        JsonData data = json["LANDMARK"];

        // The entry count must be a multiple of Define.LEN_LANDMARK. Entry i goes to row i / LEN
        // and column i % LEN, so with a length of 5, entry 7 lands at [1, 2].
        landMarks = new LandMark[count / Define.LEN_LANDMARK, Define.LEN_LANDMARK];

        for (int i = 0; i < count; i++)
        {
            JsonData item = data[i];

            // AGE_ID counts from 1 in the data and the enum from 0.
            var age = (Age.TYPE)((int)item["AGE_ID"] - 1);
            var lv = (int)item["LV"];
            var exp = (int)item["EXP"];
            string key = (string)item["NAME_KEY"];

            landMarks[i / Define.LEN_LANDMARK, i % Define.LEN_LANDMARK] = new LandMark(age, lv, exp, key);
        }

        json.Clear();
    }

    private void LoadJsonData_TimeTable()
    {
        JsonData json = JsonIO.getFileToJsonData("Data/time_bonus");

        int count = json["TIME_BONUS"].Count;
        JsonData data = json["TIME_BONUS"];

        timeTable = new TimeTable[count];

        for (int i = 0; i < count; i++)
        {
            JsonData item = data[i];

            float second = (int)item["REMAIN_TIME"];
            int point = (int)item["SCORE"];

            // Filled back to front, so the file's last entry sits at index 0.
            timeTable[count - 1 - i] = new TimeTable(second, point);
        }

        json.Clear();
    }

    private void LoadJsonData_StreakTable()
    {
        JsonData json = JsonIO.getFileToJsonData("Data/streak_bonus");

        int count = json["STREAK_BONUS"].Count;
        JsonData data = json["STREAK_BONUS"];

        streakTable = new StreakTable[count];

        for (int i = 0; i < count; i++)
        {
            JsonData item = data[i];

            int streak = (int)item["STREAK"];

            float percent = 0;

            // PERCENT may be written as a whole or a decimal number, and LitJson needs the
            // matching cast, so the type is checked first.
            if(item["PERCENT"].IsDouble)
            {
                percent = (float)((double)item["PERCENT"]);
            }
            else
            {
                percent = (int)item["PERCENT"];
            }

            // Stored as a fraction: 15 in the file becomes 0.15.
            percent /= 100f;

            streakTable[count - 1 - i] = new StreakTable(streak, percent);
        }

        json.Clear();
    }



    /// <summary>
    /// Returns the fraction of the first entry whose streak the current streak reaches. With file
    /// streaks 3, 5, 10 reversed to 10, 5, 3, a streak of 7 returns the entry for 5; below every
    /// threshold it returns 0.
    /// </summary>
    public float GetStreakBonus()
    {
        int streak = userData.curStreak;

        for (int i = 0; i < streakTable.Length; i++)
        {
            if (streak >= streakTable[i].streak)
            {
                return streakTable[i].percent;
            }
        }

        return 0;
    }

    /// <summary>
    /// Same scan over the time table: with file times 10, 20, 30, sec 25 returns the score for 20,
    /// and sec 5 returns 0.
    /// </summary>
    public int GetTimeBonus(int sec)
    {
        for (int i = 0; i < timeTable.Length; i++)
        {
            if (sec >= timeTable[i].second)
            {
                return timeTable[i].score;
            }
        }

        return 0;
    }

    private void LoadJsonData_TodayRewardTable()
    {
        JsonData json = JsonIO.getFileToJsonData("Data/daily_bonus");

        int count = json["DAILY_BONUS"].Count;
        JsonData data = json["DAILY_BONUS"];

        todayRewardTable = new RewardTable[count];

        int percentCount = 0;

        for (int i = 0; i < count; i++)
        {
            JsonData item = data[i];

            var type = (RewardCard.Reward)((int)item["REWARD_TYPE"]);
            var value = (int)item["VALUE"];
            // Each entry stores the running total of weights, so weights 50, 30, 20 give
            // thresholds 50, 80 and 100.
            percentCount += (int)item["PERCENT"];

            todayRewardTable[i] = new RewardTable(type, value, percentCount);
        }

        diceMaxRewardTable = percentCount;

        json.Clear();
    }

    public RewardTable GetRandomTodayReward()
    {
        // Integer Random.Range excludes the maximum, so with a total of 100 the dice is 0 to 99; a
        // roll of 65 picks the second entry (threshold 80).
        int dice  = UnityEngine.Random.Range(0, diceMaxRewardTable);

        for (int i = 0; i < todayRewardTable.Length; i++)
        {
            if(dice < todayRewardTable[i].percent)
            {
                return todayRewardTable[i];
            }
        }

        // Reached only when no threshold exceeds the dice, such as when every weight is zero.
        return todayRewardTable[0];
    }

	public bool isNetwork()
	{
		// Checks only whether the device reports a network route, not whether any server answers.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Debug.Log("Error. Check internet connection!");

			return false;
        }

		return true;
    }
}
