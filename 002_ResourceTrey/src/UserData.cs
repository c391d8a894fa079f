/*
 * Holds the player's progress, items, scores and attendance state, and moves it between memory, a
 * local save and a JSON cloud copy. Load reads each field under its own tag in the save and calls
 * Init when no save exists. Save writes every field back, always as version 2. GetCloudSaveData
 * and SetCloudSaveData carry the same fields as one JSON object, and SetCloudSaveData ends by
 * calling Save, so a cloud restore also replaces the local save. Version 1 data leaves
 * lastAttendanceTime2, checkAttend and cntDoublePoint at their zero defaults.
 */
using UnityEngine;
using LitJson;
using System;

public class UserData
{
    /// <summary>
    /// MAX is the item count and sizes items, so any new item must go before it.
    /// </summary>
    public enum ITEM { SHUFFLE, HINT, MAGIC, MAX }

    /// <summary>
    /// Version of the data in memory: 1 only as read from a version-1 save or cloud copy, which
    /// lacks the second attendance fields; Init and Save make it 2.
    /// </summary>
    private int saveVer = 1;
	
	public Age.TYPE curAge;
	public Age.TYPE selectedAge;
	public int curLandmark;
	public int curLandmarkPoint;
	public int curStreak;
	public int[] items = new int[ ( int )ITEM.MAX ];
	public int bestScore;
    public int totalScore;
    public bool noAds;
    public DateTime lastAttendanceTime;
    public DateTime lastAttendanceTime2;
    public int checkAttend;
    public bool isTodayShare;
    public int cntDoublePoint;

    /// <summary>
    /// Fresh-game state: starting item counts come from Define constants, and both attendance times
    /// are DateTime's minimum value.
    /// </summary>
    public void Init()
    {
        saveVer = 2;
        curAge = Age.TYPE.STONE_AGE;
        selectedAge = Age.TYPE.STONE_AGE;
        curLandmark = 0;
        curLandmarkPoint = 0;
        curStreak = 0;
        items[ ( int )ITEM.SHUFFLE ] = Define.INIT_SHUFFLE_ITEM;
        items[ ( int )ITEM.HINT ] = Define.INIT_HINT_ITEM;
        items[ ( int )ITEM.MAGIC ] = Define.INIT_MAGIC_ITEM;
        bestScore = 0;
        totalScore = 0;
        noAds = false;
        lastAttendanceTime = new DateTime();
        lastAttendanceTime2 = new DateTime( );
        isTodayShare = false;
        cntDoublePoint = 0;
        checkAttend = 0;
    }

	public void Load( )
	{
		// The file check decides between reading and Init; within a save, each tag read falls back
		// to default(T) when the tag is absent.
		if( ES2.Exists( "save.dat" ) )
		{
            // A save from before the version tag is version 1.
            saveVer = ES2Load<int>("saveVer", 1);

            curAge = ( Age.TYPE )ES2Load<int>("curAge");
			selectedAge = (Age.TYPE)ES2Load<int>("selectedAge");
			curLandmark = ES2Load<int>("curLandmark");
			curLandmarkPoint = ES2Load<int>("curLandmarkPoint");
			curStreak = ES2Load<int>("curStreak");
			items[ ( int )ITEM.SHUFFLE ] = ES2Load<int>("ITEM.SHUFFLE");
			items[ ( int )ITEM.HINT ] = ES2Load<int>("ITEM.HINT");
			items[ ( int )ITEM.MAGIC ] = ES2Load<int>("ITEM.MAGIC");
			bestScore = ES2Load<int>("bestScore");
			totalScore = ES2Load<int>("totalScore");
			noAds = ES2Load<bool>("noAds");
            isTodayShare = ES2Load<bool>("isTodayShare");

            string lastTime = ES2Load<string>("lastAttendanceTime");
            lastAttendanceTime = DateTime.Parse( lastTime );

            // Version 1 saves lack these three fields, so they start at zero instead of being
            // read.
            if ( saveVer == 1 )
            {
                lastAttendanceTime2 = new DateTime( );
                checkAttend = 0;
                cntDoublePoint = 0;
            }
            else
            {
                lastTime = ES2Load<string>("lastAttendanceTime2", string.Empty);
                lastAttendanceTime2 = DateTime.Parse(lastTime);

                checkAttend = ES2Load<int>( "checkAttend", 0 );
                cntDoublePoint = ES2Load<int>( "cntDoublePoint", 0 );
            }
        }
		else
		{
            Init();
		}
	}

	public void Save( )
	{
        // Setting saveVer here too means a later GetCloudSaveData reports version 2 for the data
        // just written.
        saveVer = 2;
        ES2Save<int> ( "saveVer", 2 );
        ES2Save<int>( "curAge", (int)curAge );
        ES2Save<int>( "selectedAge", ( int )selectedAge );
        ES2Save<int>( "curLandmark", curLandmark );
		ES2Save<int>( "curLandmarkPoint", curLandmarkPoint );
		ES2Save<int>( "curStreak", curStreak );
		ES2Save<int>( "ITEM.SHUFFLE", items[ ( int )ITEM.SHUFFLE ] );
		ES2Save<int>( "ITEM.HINT", items[ ( int )ITEM.HINT ] );
		ES2Save<int>( "ITEM.MAGIC", items[ ( int )ITEM.MAGIC ] );
		ES2Save<int>( "bestScore", bestScore );
		ES2Save<int>( "totalScore", totalScore );
		ES2Save<bool>( "noAds", noAds );
        ES2Save<bool>( "isTodayShare", isTodayShare );

        // Sortable ("s") times read back in any culture.
        ES2Save<string>( "lastAttendanceTime", lastAttendanceTime.ToString("s") );
        ES2Save<string>( "lastAttendanceTime2", lastAttendanceTime2.ToString("s") );

        ES2Save<int> ( "checkAttend", checkAttend );
        ES2Save<int>( "cntDoublePoint", cntDoublePoint );
    }

    /// <summary>
    /// Item keys differ from the local tags (ITEM_SHUFFLE instead of ITEM.SHUFFLE). "date" records
    /// the UTC export time, which SetCloudSaveData does not read back.
    /// </summary>
    public string GetCloudSaveData()
    {
        JsonWriter writer = new JsonWriter();
        writer.PrettyPrint = true;
        writer.WriteObjectStart();

        writer.WritePropertyName("saveVer");
        writer.Write(saveVer);

        writer.WritePropertyName("curAge");
        writer.Write( ( int )curAge );

        writer.WritePropertyName("selectedAge");
        writer.Write((int)selectedAge);

        writer.WritePropertyName("curLandmark");
        writer.Write( curLandmark );

        writer.WritePropertyName("curLandmarkPoint");
        writer.Write( curLandmarkPoint );

        writer.WritePropertyName("curStreak");
        writer.Write( curStreak );

        writer.WritePropertyName("ITEM_SHUFFLE");
        writer.Write( items[ ( int )ITEM.SHUFFLE ] );

        writer.WritePropertyName("ITEM_HINT");
        writer.Write( items[ ( int )ITEM.HINT ] );
        
        writer.WritePropertyName("ITEM_MAGIC");
        writer.Write( items[ ( int )ITEM.MAGIC ] );

        writer.WritePropertyName("bestScore");
        writer.Write( bestScore );

        writer.WritePropertyName("totalScore");
        writer.Write( totalScore );

        writer.WritePropertyName("noAds");
        writer.Write( noAds );

        writer.WritePropertyName("isTodayShare");
        writer.Write( isTodayShare );

        writer.WritePropertyName("lastAttendanceTime");
        writer.Write(lastAttendanceTime.ToString("s"));

        writer.WritePropertyName("lastAttendanceTime2");
        writer.Write( lastAttendanceTime2.ToString("s") );

		writer.WritePropertyName("date");
		writer.Write( System.DateTime.UtcNow.ToString("s") );

        writer.WritePropertyName("checkAttend");
        writer.Write( checkAttend );

        writer.WritePropertyName("cntDoublePoint");
        writer.Write( cntDoublePoint );

        writer.WriteObjectEnd();

        return writer.ToString();
    }

    /// <summary>
    /// Every key GetCloudSaveData writes must be present with its JSON type, because the indexer
    /// and the explicit JsonData casts throw otherwise.
    /// </summary>
    public void SetCloudSaveData(string strJson)
    {
        JsonReader jsonReader = new JsonReader(strJson);

        JsonData jsonData = JsonMapper.ToObject(jsonReader);

        // saveVer is read first because it decides below whether the version-2 fields are read.
        saveVer = (int)jsonData["saveVer"];
        curAge = (Age.TYPE)(int)jsonData["curAge"];
        selectedAge = (Age.TYPE)(int)jsonData["selectedAge"];
        curLandmark = (int)jsonData["curLandmark"];
        curLandmarkPoint = (int)jsonData["curLandmarkPoint"];
        curStreak = (int)jsonData["curStreak"];
        items[(int)ITEM.SHUFFLE] = (int)jsonData["ITEM_SHUFFLE"];
        items[(int)ITEM.HINT] = (int)jsonData["ITEM_HINT"];
        items[(int)ITEM.MAGIC] = (int)jsonData["ITEM_MAGIC"];
        bestScore = (int)jsonData["bestScore"];
        totalScore = (int)jsonData["totalScore"];
        noAds = (bool)jsonData["noAds"];
        isTodayShare = (bool)jsonData["isTodayShare"];
        lastAttendanceTime = DateTime.Parse((string)jsonData["lastAttendanceTime"]);
        if (saveVer == 1)
        {
            lastAttendanceTime2 = new DateTime();
            checkAttend = 0;
            cntDoublePoint = 0;
        }
        else
        {
            lastAttendanceTime2 = DateTime.Parse((string)jsonData["lastAttendanceTime2"]);

            checkAttend = (int)jsonData["checkAttend"];
            cntDoublePoint = (int)jsonData["cntDoublePoint"];
        }
        

        // Persists the restored state at once, which also raises saveVer to 2.
        Save();
    }

    /// <summary>
    /// Every field lives under its own tag in the same encrypted save file. The tag is appended to
    /// the shared base string, and an absent tag returns defaultValue.
    /// </summary>
    private static T ES2Load<T>(string tag, T defaultValue)
	{
		string fullTag = "save.dat?encrypt=true&password=YOUR_SAVE_PASSWORD";
		if (tag != null)
		{
			fullTag += "&tag=" + tag;
		}

		if (ES2.Exists(fullTag))
		{
			return ES2.Load<T>(fullTag);
		}
		return defaultValue;
	}

	/// <summary>
	/// The same lookup with default(T) as the fallback: 0, false or null.
	/// </summary>
	private static T ES2Load<T>(string tag)
	{
		string fullTag = "save.dat?encrypt=true&password=YOUR_SAVE_PASSWORD";
		if (tag != null)
		{
			fullTag += "&tag=" + tag;
		}
		if (ES2.Exists(fullTag))
		{
			return ES2.Load<T>(fullTag);
		}
		return default(T);
	}

	/// <summary>
	/// Uses the same base string as the loaders, so a value saved under a tag is found by ES2Load
	/// with that tag.
	/// </summary>
	private static void ES2Save<T>(string tag, T value)
	{
		string fullTag = "save.dat?encrypt=true&password=YOUR_SAVE_PASSWORD";
		if (tag != null)
		{
			fullTag += "&tag=" + tag;
		}
		ES2.Save<T>(value, fullTag);
	}
}
