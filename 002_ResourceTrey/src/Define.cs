/*
 * Holds shared game constants and tunables: file names, array lengths, starting item counts, and
 * combo, score and time settings that other code reads by name.
 */
using UnityEngine;

public static class Define 
{
    // 경험치 정보
    public const string SAVE_FILE = "save.dat";
    /// <summary>
    /// Mission.ES2Load and ES2Save append this as the password parameter of every mission file
    /// path.
    /// </summary>
    public const string ENCRYPT_KEY = "ENCRYPT_KEY_PLACEHOLDER";
    public const string SETTING_FILE = "setting.dat";
    public const string MISSION_FILE = "mission.dat";
    public const int LEN_AGE = 8;
    public const int LEN_LANDMARK = 9;
    public const float AGE_BONUS_TIME = 0f;
    /// <summary>
    /// Sizes Mission's three parallel arrays and bounds every loop over them.
    /// </summary>
    public const int LEN_MISSION = 3;

    // 아이템 보유량
    public const int INIT_SHUFFLE_ITEM = 5;
    public const int INIT_HINT_ITEM = 5;
    public const int INIT_MAGIC_ITEM = 5;

    // 콤보 유효시간
    public const float COMBO_VALID_SEC = 2.0f;
    public const int COMBO_BONUS = 5;

    // 프리포인트 관련 상수
    public const int MIN_FREE_POINT = 30;

    // 이어하기 시간 상수
    public const int CONTINUE_TIME = 30;


    public static float[] MAX_REMAIN_TIME =
    {
        50.0f,
        70.0f,
        90.0f,
        100.0f,
    };
    public static int SCORE_PER_MATCH = 360;

    // ScoreBlock Setting
    public static float TIME_PER_TIMEBLOCK = 3f;
    public static float TIME_PER_BLOCK = 2f;
    public static int SCORE_PER_POINTBLOCK = 360;

    // Ads_Balloon 출력 시간
    public const float AD_BALLOON = 45f;

    // 최초 Ads_Balloon 출력 시간.
    public static float[] FIRST_AD_BALLOON = { 5f, 5f, 10f, 15f, 20f, 25f, 25f };
}
