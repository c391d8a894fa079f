/*
 * Popup that, each time it is enabled, offers a shuffle paid with an owned shuffle item, or with a
 * rewarded ad when none remain and an ad is loaded. An exit button asks for confirmation, then
 * abandons the game.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class NoMoreMoves : MonoBehaviour {

    public GameObject btnShuffleWithItem;
    public GameObject btnShuffleWithAds;
    public GameObject btnNewGame;

    public Text textNumShuffle;

    private static Action<bool> rewardListener;
    private static Action closeListener;
    
	// Use this for initialization
	void Start () {
		
	}

    /// <summary>
    /// Runs on every activation, so the button choice and the item count reflect the state at that
    /// moment.
    /// </summary>
    public void OnEnable()
    {
        // 아이템 유뮤 판단
        int remainCnt = TotalManager.instance.userData.items[(int)UserData.ITEM.SHUFFLE];
        if(remainCnt > 0)
        {
            textNumShuffle.text = TotalManager.instance.userData.items[(int)UserData.ITEM.SHUFFLE] + "";
            btnShuffleWithItem.SetActive(true);
            btnShuffleWithAds.SetActive(false);
        }
        else
        {
            btnShuffleWithItem.SetActive(false);

            // 광고 유무 판단
            if (AdsManager.instance.ReadyRewardAd())
            {
                btnShuffleWithAds.SetActive(true);
            }
            else
            {
                btnShuffleWithAds.SetActive(false);
            }
        }

        AudioManager.instance.Play("SOUND_EF_NOHINT");
    }

    public void OnShuffleWithItem()
    {
        PlayManager.Instance.OnShuffleBlocks();
        gameObject.SetActive(false);
    }

    public void OnShuffleWithAds()
    {
        if(!TotalManager.instance.isNetwork())
        {
            PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("CHECK_NETWORK"));
            return;
        }

        if (AdsManager.instance.ReadyRewardAd())
        {
            // Clearing the delegate before subscribing leaves this shuffle as the only reward
            // handler.
            AdsManager.onRewardAds = null;
            AdsManager.onRewardAds+= (result) =>
            {
                // Shuffles only when the ad callback passes true.
                if(result)
                {
                    BoardManager.Instance.ShuffleBlocks();
                }
            };
            AdsManager.instance.ShowRewardedAd("YOUR_REWARDED_PLACEMENT_ID");
        }
    }

    public void OnExit()
    {
        CommonPopup popup = PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("ASK_EXIT_GAME"));
        // Runs only if the player confirms. The streak is zeroed in user data and in mission
        // progress, both are saved, and then the game is given up.
        popup.SetAction(() => {
            // 종료 시 현재 연속 턴 초기화
            TotalManager.instance.userData.curStreak = 0;
            TotalManager.instance.mission.MissionStreak(false);
            TotalManager.instance.mission.Save();
            TotalManager.instance.userData.Save();
            PlayManager.Instance.GiveUpGame();
        }, true);
    }
}
