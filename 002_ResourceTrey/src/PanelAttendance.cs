/*
 * Attendance reward panel over a seven-card cycle. It opens by initialising the cards before
 * today's position, animates today's card, and on claim grants that card's reward, advances and
 * saves the attendance count, then closes and may show missions.
 */
using UnityEngine;

public class PanelAttendance : MonoBehaviour 
{
    public GameObject[] attendCard;
    public GameObject box;

    int curCheck;
    bool isGet;
    // Use this for initialization
    void Start()
    {
        // Position within the seven-card cycle; for example, checkAttend 9 gives card 2, and cards
        // 0 and 1 get Init(true). attendCard needs at least seven entries.
        curCheck = TotalManager.instance.userData.checkAttend % 7;

        for (int i = 0; i < curCheck; i++)
            attendCard[i].GetComponent<AttendanceCard>().Init(true);

        // Marks a popup as open until the reward is claimed.
        PlayManager.Instance.isPopup = true;

        box.transform.localScale = new Vector3(1.0f, 0f, 1f);
        iTween.ScaleTo(box, iTween.Hash("scale", new Vector3(1.0f, 1f, 1f), "time", 1f, "easetype", "easeOutBack"));

        StartCoroutine(_Check());
    }

    System.Collections.IEnumerator _Check()
    {
        // Waits past the 1 s opening tween before animating today's card.
        yield return new WaitForSeconds(1.2f);
        AttendanceCard attendNode = attendCard[curCheck].GetComponent<AttendanceCard>();
        attendNode.ShowRewardAnimation();
    }

    public void OnButtonGetReward()
    {
        // The card pays once, though the panel stays 0.2 s while it closes.
        if (isGet)
            return;
        isGet = true;

        // 포인트 예외처리 위한 부분
        bool isPoint = false;

        AttendanceCard attendNode = attendCard[curCheck].GetComponent<AttendanceCard>();
        switch (attendNode.rewatdType)
        {
            case RewardCard.Reward.SHUFFLE:
                TotalManager.instance.userData.items[(int)UserData.ITEM.SHUFFLE] += attendNode.value;
                break;
            case RewardCard.Reward.HINT:
                TotalManager.instance.userData.items[(int)UserData.ITEM.HINT] += attendNode.value;
                break;
            case RewardCard.Reward.MAGIC:
                TotalManager.instance.userData.items[(int)UserData.ITEM.MAGIC] += attendNode.value;
                break;
            case RewardCard.Reward.POINT:
                isPoint = true;
                PlayManager.Instance.DailyBonus(attendNode.value);
                break;
            case RewardCard.Reward.SPECIAL:
                // The special card adds its value to all three item types.
                TotalManager.instance.userData.items[(int)UserData.ITEM.SHUFFLE] += attendNode.value;
                TotalManager.instance.userData.items[(int)UserData.ITEM.HINT] += attendNode.value;
                TotalManager.instance.userData.items[(int)UserData.ITEM.MAGIC] += attendNode.value;
                break;
            case RewardCard.Reward.DOUBLE_POINT:
                // Overwrites rather than adds, so the count becomes 10 however many remained.
                TotalManager.instance.userData.cntDoublePoint = 10; // 10턴 저장
                break;
        }

        // Advancing before Save moves the next opening to the following card, wrapping back to
        // card 0 after card 6.
        TotalManager.instance.userData.checkAttend++;
        TotalManager.instance.userData.Save();

        PlayManager.Instance.UpdateItem();

        // ignoretimescale keeps the closing tween running even when time is paused.
        iTween.ScaleTo(box, iTween.Hash("scale", new Vector3(1.0f, 0f, 1f), "time", 0.2f,"ignoretimescale",true));
        Destroy(gameObject, 0.2f);

        // 포인트 받아폈으면 미션 출력 X
        if (!isPoint)
            PlayManager.Instance.CheckNShowMission();

        PlayManager.Instance.isPopup = false;
    }
}
