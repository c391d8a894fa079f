/*
 * Drives the game-over panel. It offers a rewarded-ad continue, a give-up that resets the streak,
 * or a plain OK when no continue is possible. Retry and continue each go through a confirmation
 * popup first. The panel destroys itself after a give-up, or after a rewarded ad that paid out.
 */
using UnityEngine;

public class PanelGameover : MonoBehaviour
{
    public GameObject btnContinueWithAds;
    public GameObject btnNewGame;
    public GameObject btnOK;

    public void Start()
    {
        // With no ad ready, or no continues left (addedTimeCount 0), only OK is shown; otherwise
        // the buttons keep their scene setup.
        if (!AdsManager.instance.ReadyRewardAd() || PlayManager.Instance.addedTimeCount == 0)
        {
            btnContinueWithAds.SetActive(false);
            btnNewGame.SetActive(false);
            btnOK.SetActive(true);
        }

        if (PlayManager.Instance.curAdBalloon != null)
        {
            // The ad balloon stays hidden while this panel is up, and _OnContinue shows it again
            // after a paid continue.
            PlayManager.Instance.curAdBalloon.SetActive(false);
        }
    }

    public void Giveup()
    {
        // The streak reset is written to both the mission save and the user save before the game
        // is given up.
        TotalManager.instance.userData.curStreak = 0;
        TotalManager.instance.mission.MissionStreak(false);
        TotalManager.instance.mission.Save();
        TotalManager.instance.userData.Save();

        PlayManager.Instance.GiveUpGame();
        Destroy(gameObject);
    }

    public void OnRetry()
    {
        CommonPopup popup = PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("NEW_GAME_ASK"));
        popup.SetAction(() =>
        {
            this.Giveup();
        }, true);
    }

    public void OnContinue()
    {
        CommonPopup popup = PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("ADS_FOR_REWARD"));
        popup.SetAction(() =>
        {
            _OnContinue();
        }, true);
    }

    public void _OnContinue()
    {
        if (!TotalManager.instance.isNetwork())
        {
            PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("CHECK_NETWORK"));
            return;
        }

        if (AdsManager.instance.ReadyRewardAd())
        {
            // Clearing the delegate first leaves this handler as the only one, so a handler left
            // from an earlier panel can't run as well.
            AdsManager.onRewardAds = null;
            AdsManager.onRewardAds += (_result) =>
            {
                // A false result does nothing and leaves the panel open for another try.
                if (_result)
                {
                    // Each paid continue spends one; going from 1 to 0 means the next game over
                    // shows only OK.
                    PlayManager.Instance.addedTimeCount--;

                    // re active changed balloon on continue
                    if (PlayManager.Instance.curAdBalloon != null)
                    {
                        PlayManager.Instance.curAdBalloon.SetActive(true);
                    }

                    PlayManager.Instance.ContinueGame();
                    Destroy(gameObject);
                }
            };
            AdsManager.instance.ShowRewardedAd("mcft09");
        }
        else
        {
            PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("NO_ADS"));
        }
    }
}
