/*
 * Drives a balloon that drifts from a source point to a destination over 18 seconds and removes
 * itself when that time is up. Clicking it opens a popup. Confirming checks the network and ad
 * readiness, then shows a rewarded ad whose success callback builds a reward popup.
 * PlayManager.curAdBalloon is cleared before each Destroy, so the manager keeps no reference to a
 * removed balloon.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdBalloon : MonoBehaviour
{
	const float DOWN_TIME = 3f;
	const float WAIT_TIME = 15f;
	const float UP_TIME = 1f;
	Vector3 startPos;
	public bool isGold = false;
	public GameObject prefRewardPopup;
	/// <summary>
	/// Seconds since Start. Update destroys the balloon once this reaches 18, the same length as
	/// the MoveTo tween.
	/// </summary>
	float timeExist;
	int step;

	void Start()
	{
		timeExist = 0f;
		step = 0;
		// Only the first source and destination points are used.
		var index = 0;
		startPos = transform.position = new Vector3(PlayManager.Instance.AdBalloonSrcPos[index].position.x, PlayManager.Instance.AdBalloonSrcPos[index].position.y, 0f);
		iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3(PlayManager.Instance.AdBalloonDestPos[index].position.x, PlayManager.Instance.AdBalloonDestPos[index].position.y, 0f), "time", 18f, "easetype", "easeOutQuad"));
	}


	/// <summary>
	/// Waits DOWN_TIME, pulses the scale, then waits WAIT_TIME in 15-second steps while paused plus
	/// one more WAIT_TIME. It then tweens back to startPos over UP_TIME before clearing the
	/// reference and destroying itself.
	/// </summary>
	IEnumerator WaitBalloon()
	{
		yield return new WaitForSeconds(DOWN_TIME);

		iTween.ScaleTo(this.gameObject, iTween.Hash("scale", new Vector3(1.2f, 1.2f, 1f), "time", 1f, "looptype", "pingpong", "easetype", "easeOutQuad"));

		while (PlayManager.Instance.state == PlayManager.STATE.PAUSE)
		{
			yield return new WaitForSeconds(WAIT_TIME);
		}

		yield return new WaitForSeconds(WAIT_TIME);        
		// Stops the ping-pong scale tween before the return move starts.
		iTween.Stop(this.gameObject);
		iTween.MoveTo(this.gameObject, iTween.Hash("position", startPos, "time", UP_TIME, "easetype", "easeInQuad"));

		yield return new WaitForSeconds(UP_TIME);
		PlayManager.Instance.curAdBalloon = null;
		Destroy(this.gameObject);
	}

	public void Update()
	{
		timeExist += Time.deltaTime;
		if (timeExist >= 18f)
		{
			PlayManager.Instance.curAdBalloon = null;
			Destroy(this.gameObject);
		}
	}

	public void OnClick()
	{
		var popup = PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("ADS_FOR_ITEM"));
		popup.SetAction(delegate
		{
			AskAdsYes();
		}, true);
	}

	void AskAdsYes()
	{
		if (!TotalManager.instance.isNetwork())
		{
			PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("CHECK_NETWORK"));
			return;
		}

		if (AdsManager.instance.ReadyRewardAd())
		{
			// Clearing before subscribing leaves only this balloon's handler, so an earlier
			// listener won't also grant a reward.
			AdsManager.onRewardAds = null;
			AdsManager.onRewardAds += (bool _result) =>
			{
				if (_result)
				{
					ShowReward();
				}
			};

			AdsManager.instance.ShowRewardedAd("mqumig");
		}
		else
		{
			PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("NO_ADS"));
		}
	}

	void ShowReward()
	{
		var popupReward = Instantiate(prefRewardPopup, PlayManager.Instance.popupCanvas.transform);
		var popupRewardCom = popupReward.GetComponent<PopupReward>();

		// Gold balloons give 2 hints and 2 shuffles. Normal ones give one of the two at random.
		if (isGold)
		{
			popupRewardCom.AddReward(new RewardTable(RewardCard.Reward.HINT, 2));
			popupRewardCom.AddReward(new RewardTable(RewardCard.Reward.SHUFFLE, 2));
		}
		else
		{
			// Integer Range excludes the max, so each branch has a 1 in 2 chance.
			var randIndex = UnityEngine.Random.Range(0, 2); //0~1
			if(randIndex == 0)
			{
				popupRewardCom.AddReward(new RewardTable(RewardCard.Reward.HINT, 1));
			}
			else
			{
				popupRewardCom.AddReward(new RewardTable(RewardCard.Reward.SHUFFLE, 1));
			}
		}

		PlayManager.Instance.curAdBalloon = null;
		if (this.gameObject != null)
		{
			Destroy(this.gameObject);
		}
	}
}
