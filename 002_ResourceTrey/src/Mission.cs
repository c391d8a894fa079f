/*
 * Tracks three daily missions stored in an encrypted ES2 file. The constructor loads saved state
 * or resets it, CheckNewMission rolls a fresh set on each new UTC date and writes progress onto
 * the mission button, and the Mission* hooks raise per-slot counts capped at each target. Count
 * changes stay in memory until Save is called.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class Mission {

    public enum TYPE
    {
        TOTAL_POINTS,
        WINS_COUNT,
        TIME_ATTACK,
        STREAK,
        MAX
    }


    // 현재 미션
    public Mission.TYPE[] mission = new Mission.TYPE[Define.LEN_MISSION];
    public int[] curCount = new int[Define.LEN_MISSION];
    public int[] maxCount = new int[Define.LEN_MISSION];

    /// <summary>
    /// Indexed by (int)TYPE, so its order must match the enum's first four members.
    /// </summary>
    private string[] nameTag = new string[]
    {
        "MISSION_POINTS",
        "MISSION_WINS_COUNT",
        "MISSION_TIME_ATTACK",
        "MISSION_STREAK"
    };

    // 출석 보상 관련
    public DateTime lastAttendanceTime;
    public DateTime timeAttackEnd;
    /// <summary>
    /// Window length in minutes for TIME_ATTACK; Load and init overwrite this initial 60.
    /// </summary>
    public int minTimeAttack = 60;

    // curCount == maxCount 처리시 참
    public bool alreadyGet = false;

    public Mission()
    {
        Load();
    }

    public string GetName(int index) 
    {
        // The localized text is a format template that takes one argument for the count types and
        // two for TIME_ATTACK: the minutes, then the target.
        string ret = TextLocalization.GetLocalText(nameTag[(int)mission[index]]);
        switch (mission[index])
        {
            case TYPE.TOTAL_POINTS:
            case TYPE.WINS_COUNT:
            case TYPE.STREAK:
                ret = string.Format(ret, maxCount[index]);
                break;
            case TYPE.TIME_ATTACK:
                ret = string.Format(ret, minTimeAttack, maxCount[index]);
                break;
        }

        return ret;
    }

    public bool CheckNewMission()
    {
        // 마지막 출석과 다르다면 갱신 후 true 를 반환
        // 마지막 출석과 같다면 미션 확인하여 3개 다 성공했다면 true, 아니면 false 반환

        DateTime now = DateTime.UtcNow;

        // Compares UTC dates as strings, so the first call on each new UTC date rolls new
        // missions; after init the default date never matches today.
        if(lastAttendanceTime.ToShortDateString() != now.ToShortDateString())
        {
            lastAttendanceTime = now;

            // 버튼 에니메이션 출력
            PlayManager.Instance.lbMissionBtn.text = "0 / 3";
            // 새로운 미션 생성
            SetNewMission();

            // Saves the new set at once, so a restart on the same date keeps it.
            Save();
            return true;
        }
        else if(alreadyGet)
        {
            // 이미 보상 완료 ㅎㅎ
            PlayManager.Instance.lbMissionBtn.text = "3 / 3";
            return false;
        }
        else
        {
            bool succ = true;
            int cntForBtnText = 0;
            for(int i=0; i<Define.LEN_MISSION; i++)
            {
                // Counts every completed mission, in any order.
                if(curCount[i] < maxCount[i])
                {
                    succ = false;
                    continue;
                }

                // 성공한 미션의 수
                cntForBtnText++;
            }
            // Example: targets met in slots 0 and 2 only give "2 / 3" and return false.
            PlayManager.Instance.lbMissionBtn.text = cntForBtnText + " / 3";

            return succ;
        }
    }

    public void init()
    {
        for (int i = 0; i <Define.LEN_MISSION; i++)
        {
            mission[i] = TYPE.TOTAL_POINTS;
            curCount[i] = 0;
            maxCount[i] = 0;
        }

        alreadyGet = false;
        minTimeAttack = 0;
        // DateTime.MinValue, which makes the next CheckNewMission treat the day as new.
        lastAttendanceTime = new DateTime();
    }
    public void Save()
    {
        // Each value is stored under its own tag in the same file; Load must read back the same
        // tag names.
        ES2Save<bool>("alreadyGet", alreadyGet);
        for (int i = 0; i <Define.LEN_MISSION; i++)
        {
            ES2Save<int>("mission_" + i, (int)mission[i]);
            ES2Save<int>("curCount_" + i, curCount[i]);
            ES2Save<int>("maxCount_" + i, maxCount[i]);
        }
        ES2Save<int>("minTimeAttack", minTimeAttack);
        // The sortable format drops the UTC kind, but the parsed value keeps the same clock
        // reading, so comparisons with DateTime.UtcNow still hold.
        ES2Save<string>("lastAttendanceTime", lastAttendanceTime.ToString("s"));
        ES2Save<string>("timeAttackEnd", timeAttackEnd.ToString("s"));
    }

    public void Load()
    {
        // If the file is missing, state is reset to defaults instead of being read.
        if(ES2.Exists(Define.MISSION_FILE))
        {
            alreadyGet = ES2Load<bool>("alreadyGet");
            for (int i = 0; i <Define.LEN_MISSION; i++)
            {
                // A missing tag reads as default(T), so that slot falls back to 0, which is
                // TOTAL_POINTS.
                mission[i] = (TYPE)ES2Load<int>("mission_" + i);
                curCount[i] = ES2Load<int>("curCount_" + i);
                maxCount[i] = ES2Load<int>("maxCount_" + i);
            }
            minTimeAttack = ES2Load<int>("minTimeAttack");
            string tmpTime = ES2Load<string>("lastAttendanceTime");
            // Times are saved sortable ("s"), which DateTime.Parse reads in any culture.
            lastAttendanceTime = DateTime.Parse(tmpTime);
            tmpTime = ES2Load<string>("timeAttackEnd");
            timeAttackEnd = DateTime.Parse(tmpTime);
        }
        else
        {
            init();
        }
    }

    public void SetNewMission()
    {
        // Types are drawn without replacement: each slot removes its pick, so the three listed
        // types each land in one slot in random order.
        List<Mission.TYPE> candidateTypes = new List<Mission.TYPE>();


        // 다시 초기화
        alreadyGet = false;
        // 무조건 한개
        candidateTypes.Add(TYPE.TOTAL_POINTS);
        // 무조건 한개
        candidateTypes.Add(TYPE.STREAK);
        candidateTypes.Add(TYPE.WINS_COUNT);

        minTimeAttack = 0;

        // Targets scale with the player's current age; for example, MIDDLE_AGE gives 60000 points,
        // 7 wins and a streak of 4. Ages not listed take the default values.
        for (int i=0; i<Define.LEN_MISSION; i++)
        {
            curCount[i] = 0;

            // 리스트 왜 Shuffle 없냐
            int randNum = UnityEngine.Random.Range(0, candidateTypes.Count);
            mission[i] = candidateTypes[randNum];
            candidateTypes.RemoveAt(randNum);

            // TYPE에 따라서 Max 정해버림
            switch (mission[i])
            {
                case TYPE.TOTAL_POINTS:
                    switch (TotalManager.instance.userData.curAge)
                    {
                        case Age.TYPE.STONE_AGE:
                            maxCount[i] = 50000;
                            break;
                        case Age.TYPE.MIDDLE_AGE:
                            maxCount[i] = 60000;
                            break;
                        case Age.TYPE.INDUSTRIAL_AGE:
                            maxCount[i] = 80000;
                            break;
                        default:
                            maxCount[i] = 100000;
                            break;
                    }
                    break;
                case TYPE.WINS_COUNT:
                    switch (TotalManager.instance.userData.curAge)
                    {
                        case Age.TYPE.STONE_AGE:
                            maxCount[i] = 5;
                            break;
                        case Age.TYPE.MIDDLE_AGE:
                            maxCount[i] = 7;
                            break;
                        case Age.TYPE.INDUSTRIAL_AGE:
                            maxCount[i] = 10;
                            break;
                        default:
                            maxCount[i] = 15;
                            break;
                    }
                    break;
                case TYPE.TIME_ATTACK:
                    maxCount[i] = 3;

                    switch (TotalManager.instance.userData.curAge)
                    {
                        case Age.TYPE.STONE_AGE:
                            minTimeAttack = 40;
                            break;
                        case Age.TYPE.MIDDLE_AGE:
                            minTimeAttack = 60;
                            break;
                        case Age.TYPE.INDUSTRIAL_AGE:
                            minTimeAttack = 80;
                            break;
                        default:
                            minTimeAttack = 90;
                            break;
                    }
                    break;
                case TYPE.STREAK:
                    switch (TotalManager.instance.userData.curAge)
                    {
                        case Age.TYPE.STONE_AGE:
                            maxCount[i] = 3;
                            break;
                        case Age.TYPE.MIDDLE_AGE:
                            maxCount[i] = 4;
                            break;
                        case Age.TYPE.INDUSTRIAL_AGE:
                            maxCount[i] = 5;
                            break;
                        default:
                            maxCount[i] = 6;
                            break;
                    }
                    break;
            }
        }
            
        candidateTypes.Clear();
    }

    private static T ES2Load<T>(string tag)
    {
        // Builds an ES2 path with query parameters for encryption, password and tag, so every
        // value is a tagged entry inside the one mission file.
        string path = Define.MISSION_FILE + "?encrypt=true";
        path += "&password=" + Define.ENCRYPT_KEY;

        if (tag != null)
        {
            path += "&tag=" + tag;
        }

        if (ES2.Exists(path))
        {
            return ES2.Load<T>(path);
        }

        // Absent entries return default(T): 0, false or null.
        return default(T);
    }

    private static void ES2Save<T>(string tag, T value)
    {
        string path = Define.MISSION_FILE + "?encrypt=true";
        path += "&password=" + Define.ENCRYPT_KEY;

        if (tag != null)
        {
            path += "&tag=" + tag;
        }

        ES2.Save<T>(value, path);
    }

    void AddNCheck(Mission.TYPE _type, int val)
    {
        for (int i = 0; i < Define.LEN_MISSION; i++)
        {
            if (mission[i] == _type)
            {
                // Adds to every slot of that type and clamps at its target; for example, 48000 +
                // 3000 against a target of 50000 stores 50000.
                curCount[i] += val;
                if (curCount[i] > maxCount[i])
                    curCount[i] = maxCount[i];
            }
        }
    }

    void SetNCheck(Mission.TYPE _type, int val)
    {
        for (int i = 0; i<Define.LEN_MISSION; i++) 
        {
            if (mission[i] == _type)
            {
                // Uses the same matching and clamping as AddNCheck, but replaces the count instead
                // of adding to it.
                curCount[i] = val;
                if (curCount[i] > maxCount[i])
                    curCount[i] = maxCount[i];
            }
        }
    }

    public void MissionPoint(int points)
    {
        AddNCheck(TYPE.TOTAL_POINTS, points);
    }

    // 승리 또는 영웅이 승리
    public void MissionWins()
    {
        AddNCheck(TYPE.WINS_COUNT, 1);
    }

    public void MissionStreak(bool isWin)
    {
        // A loss resets the streak to 0, so only consecutive wins reach the target.
        if (isWin)
            AddNCheck(TYPE.STREAK, 1);
        else
            SetNCheck(TYPE.STREAK, 0);

    }

    public void MissionTimeAttack()
    {
        // 예외처리, 시간공격 아니면 호출 X
        int timeAttackCount = 0;
        bool hasTimeAttack = false;
        for (int i=0; i<Define.LEN_MISSION; i++)
        {
            if (mission[i] == TYPE.TIME_ATTACK)
            {
                timeAttackCount = curCount[i];
                hasTimeAttack = true;
            }
        }
        if (hasTimeAttack == false)
            return;
        
        // 시간공격에 대한 코드
        DateTime now = DateTime.UtcNow;
        // The first counted call opens a window of minTimeAttack minutes; for example, 40 minutes
        // starting at 10:00 ends at 10:40.
        if (timeAttackCount == 0)
        {
            timeAttackEnd = now + new TimeSpan(0, minTimeAttack, 0);
        }
        
        // Once the count is above zero the window is not reopened, so calls after timeAttackEnd
        // add nothing. With minTimeAttack at 0 the window closes at once.
        if (now < timeAttackEnd)
        {
            AddNCheck(TYPE.TIME_ATTACK, 1);
        }
    }
}
