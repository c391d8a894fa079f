/*
 * Grants the reward for clearing all missions. On start it pauses the game, locks events, picks
 * shuffle, hint and magic counts from the player's current age, adds them to the item stock and
 * saves. Closing restores time, shows an interstitial ad, and unlocks events after the shrink
 * animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PanelMissionReward : MonoBehaviour
{
    private const int LEN_REWARD = 3;

    public GameObject popupBox;
    public Image[] icon;
    public Text[] textNum;

    void Start()
    {
        PlayManager.Instance.isPopup = true;
        AudioManager.instance.Play("SOUND_EF_MISSION");
        Time.timeScale = 0f;
        EventManager.instance.LockEvent(true);
        popupBox.transform.localScale = new Vector3(0f, 0f, 0f);
        iTween.ScaleTo(popupBox, iTween.Hash("scale", new Vector3(1f, 1f, 1f), "time", 0.2f, "easetype", iTween.EaseType.easeOutBack, "ignoretimescale", true));

        SetRewards();
    }

    public void SetRewards()
    {
        int count_magic = 0;
        int count_shuffle = 0;
        int count_hint = 0;

        // STONE_AGE gives 3 shuffles, 3 hints and 1 magic; MIDDLE_AGE and INDUSTRIAL_AGE give 5, 5
        // and 3; any other age gives 7, 7 and 3.
        switch (TotalManager.instance.userData.curAge)
        {
            case Age.TYPE.STONE_AGE:
                count_shuffle = 3;
                count_hint = 3;
                count_magic = 1;
                break;
            case Age.TYPE.MIDDLE_AGE:
            case Age.TYPE.INDUSTRIAL_AGE:
                count_shuffle = 5;
                count_hint = 5;
                count_magic = 3;
                break;
            default:
                count_shuffle = 7;
                count_hint = 7;
                count_magic = 3;
                break;
        }

        // alreadyGet is saved first, so from now on the mission popup shows its cleared state
        // instead of an armed reward.
        TotalManager.instance.mission.alreadyGet = true;
        TotalManager.instance.mission.Save();

        // Slots 0, 1 and 2 of icon and textNum take shuffle, hint and magic in that order.
        SetReward(0, RewardCard.Reward.SHUFFLE, count_shuffle);
        SetReward(1, RewardCard.Reward.HINT, count_hint);
        SetReward(2, RewardCard.Reward.MAGIC, count_magic);

        TotalManager.instance.userData.Save();
        PlayManager.Instance.UpdateItem();
    }

    public void SetReward(int index, RewardCard.Reward _type, int num)
    {
        Image item = icon[index];
        Text text = textNum[index];

        switch (_type)
        {
            case RewardCard.Reward.SHUFFLE:
                item.sprite = Resources.Load<Sprite>("IngameUI/DailyShuffle");
                break;
            case RewardCard.Reward.HINT:
                item.sprite = Resources.Load<Sprite>("IngameUI/DailyHint");
                break;
            case RewardCard.Reward.MAGIC:
                item.sprite = Resources.Load<Sprite>("IngameUI/DailyWand");
                break;
        }

        text.text = string.Empty + num;
        // The Reward enum value serves as the index into items, so the enum order has to match the
        // item array.
        TotalManager.instance.userData.items[(int)_type] += num;
    }

    public void OnCloseAction()
    {
        PlayManager.Instance.isPopup = false;
        Time.timeScale = 1f;
        iTween.ScaleTo(popupBox, iTween.Hash("scale", new Vector3(0f, 0f, 0f), "time", 0.2f, "ignoretimescale", true));
        AdsManager.instance.ShowInterstitialAd();
        StartCoroutine(_LazyClose());
    }

    IEnumerator _LazyClose()
    {
        // A scaled wait works here because OnCloseAction has already set timeScale back to 1.
        yield return new WaitForSeconds(0.2f);
        EventManager.instance.LockEvent(false);
        Destroy(gameObject);
    }
}
