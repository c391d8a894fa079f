/*
 * Daily reward popup: each card gets a random reward, the cards fly in, and the player opens one.
 * The picked reward is collected and the other cards are opened as not chosen. One rewarded ad
 * allows one more pick, in which the unopened cards close, shuffle and become clickable again.
 * OnButtonGetReward pays every collected reward into items or points, saves, and closes the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PanelDailyReward : MonoBehaviour
{
    public GameObject[] rewardCards;
    public Transform posOffset;
    public GameObject btnReward;
    public GameObject btnRewardOneMore;
    /// <summary>
    /// Set once the ad for an extra pick succeeds; after that the one-more button stays hidden.
    /// </summary>
    private bool isOneMore;
    /// <summary>
    /// Rewards picked so far, one per pick, paid out together in OnButtonGetReward.
    /// </summary>
    List<RewardTable> curRewards;
    void Start()
    {
        PlayManager.Instance.isPopup = true;
        transform.localScale = new Vector3(1, 0, 1);
        iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(1, 1, 1), "time", 1f, "easetype", "easeOutBack"));
        curRewards = new List<RewardTable>();
        for (int i = 0; i < rewardCards.Length; i++) {
            // Each card gets its reward before it is shown, then is hidden and flattened to zero
            // width so it can grow in.
            rewardCards[i].GetComponent<RewardCard>().SetReward(TotalManager.instance.GetRandomTodayReward());
            rewardCards[i].SetActive(false);
            rewardCards[i].transform.localScale = new Vector3(0, 1, 1);
        }
        StartCoroutine(ShowCards());
        btnReward.SetActive(false);
        btnRewardOneMore.SetActive(false);
    }
    IEnumerator ShowCards() {
        // Waits out the popup's 1 s scale-in before dealing.
        yield return new WaitForSeconds(1f);
        for (int i = 0; i < rewardCards.Length; i++) {
            // Each card starts at posOffset, grows in 0.5 s and moves back to its layout position
            // after a 0.5 s delay; clicks are enabled a second later.
            Vector3 v3Pos = rewardCards[i].transform.position;
            rewardCards[i].transform.position = posOffset.position;
            rewardCards[i].SetActive(true);
            rewardCards[i].GetComponent<Button>().interactable = false;
            iTween.ScaleTo(rewardCards[i], iTween.Hash("scale", new Vector3(1, 1, 1), "time", 0.5f));
            iTween.MoveTo(rewardCards[i], iTween.Hash("position", v3Pos, "time", 0.5f, "easetype", "easeOutBack", "delay", 0.5f));
        }
        yield return new WaitForSeconds(1);
        for (int i = 0; i < rewardCards.Length; i++) {
            rewardCards[i].GetComponent<Button>().interactable = true;
        }
    }
    IEnumerator ShuffleCards() {
        btnReward.SetActive(false);
        btnRewardOneMore.SetActive(false);
        for (int i = 0; i < rewardCards.Length; i++) {
            RewardCard rewardCard = rewardCards[i].GetComponent<RewardCard>();
            // Opened cards keep their face; only unopened ones close and reshuffle.
            if (!rewardCard.isOpened) {
                rewardCard.CloseCard();
            }
        }
        yield return new WaitForSeconds(1f);
        for (int i = 0; i < rewardCards.Length; i++) {
            RewardCard rewardCard = rewardCards[i].GetComponent<RewardCard>();
            if (!rewardCard.isOpened) {
                Vector3 v3Pos = rewardCards[i].transform.position;
                iTween.MoveTo(rewardCards[i], iTween.Hash("position", posOffset.position, "time", 0.5f, "easetype", "easeOutBack"));
                // Each card goes to posOffset and back to its own position after 0.5 s.
                iTween.MoveTo(rewardCards[i], iTween.Hash("position", v3Pos, "time", 0.5f, "easetype", "easeOutBack", "delay", 0.5f));
                rewardCards[i].GetComponent<Button>().interactable = true;
            }
        }
        yield return new WaitForSeconds(1f);
    }
    public void OnButtonSelectCard(int index) {
        for (int i = 0; i < rewardCards.Length; i++) {
            RewardCard rewardCard = rewardCards[i].GetComponent<RewardCard>();
            // Only unopened cards react; the chosen one adds its reward, and every card becomes
            // unclickable until a reshuffle.
            if (!rewardCard.isOpened) {
                if (i == index) {
                    rewardCard.OpenCard(true);
                    curRewards.Add(rewardCard.rewardInfo);
                }
                else {
                    rewardCard.OpenCard(false);
                }
            }
            rewardCards[i].GetComponent<Button>().interactable = false;
        }
        btnReward.SetActive(true);
        // The one-more button is offered only before the extra pick is used.
        btnRewardOneMore.SetActive(!isOneMore);
    }
    public void OnButtonGetReward() {
        bool isDailyBonus = false;
        int dailyBonusPoints = 0;
        // POINT rewards are summed and paid through PlayManager.DailyBonus, and SPECIAL adds its
        // value to all three items. Example: HINT 2 and SPECIAL 1 give shuffle +1, hint +3 and
        // magic +1.
        foreach (RewardTable reward in curRewards) {
            switch (reward.type) {
                case RewardCard.Reward.SHUFFLE:
                    TotalManager.instance.userData.items[(int)UserData.ITEM.SHUFFLE] += reward.value;
                    break;
                case RewardCard.Reward.HINT:
                    TotalManager.instance.userData.items[(int)UserData.ITEM.HINT] += reward.value;
                    break;
                case RewardCard.Reward.MAGIC:
                    TotalManager.instance.userData.items[(int)UserData.ITEM.MAGIC] += reward.value;
                    break;
                case RewardCard.Reward.POINT:
                    isDailyBonus = true;
                    dailyBonusPoints += reward.value;
                    break;
                case RewardCard.Reward.SPECIAL:
                    TotalManager.instance.userData.items[(int)UserData.ITEM.SHUFFLE] += reward.value;
                    TotalManager.instance.userData.items[(int)UserData.ITEM.HINT] += reward.value;
                    TotalManager.instance.userData.items[(int)UserData.ITEM.MAGIC] += reward.value;
                    break;
                default:
                    break;
            }
        }
        if (isDailyBonus) {
            PlayManager.Instance.DailyBonus(dailyBonusPoints);
        }
        TotalManager.instance.userData.Save();
        PlayManager.Instance.UpdateItem();
        iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(1, 0, 1), "time", 0.2f, "ignoretimescale", true));
        // Destroys the parent after the 0.2 s shrink ends.
        Destroy(gameObject.transform.parent.gameObject, .2f);
        // The attendance check runs only when no point bonus was paid.
        if (!isDailyBonus) {
            PlayManager.Instance.CheckNShowAttend();
        }
        PlayManager.Instance.isPopup = false;
    }
    public void OnButtonGetOneMore() {
        if (AdsManager.instance.ReadyRewardAd()) {
            // Clearing the static callback before adding keeps only this handler for the coming
            // ad.
            AdsManager.onRewardAds = null;
            // Reward 광고 완료처리
            AdsManager.onRewardAds += (_result) => {
                if (_result) {
                    isOneMore=true;
                    StartCoroutine(ShuffleCards());
                }
            };
            AdsManager.instance.ShowRewardedAd("rajj9t");
        }
        else {
            PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("NO_ADS"));
        }
    }
}
