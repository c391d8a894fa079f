/*
 * Covers a free-points button with a protector overlay until settingData.timeAdsOpen has passed
 * and a rewarded ad is loaded. Coroutines poll the time and the ad state, showing a countdown or
 * NO ADS in the meantime.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public class FreePointButton : MonoBehaviour
{
    public GameObject protector;
    public Text textAdsTime;

    // Use this for initialization
    void Start()
    {
        if (DateTime.UtcNow < TotalManager.instance.settingData.timeAdsOpen)
        {
            protector.SetActive(true);
            StartCoroutine(CheckTime());
        }
        else if (!AdsManager.instance.ReadyRewardAd())
        {
            protector.SetActive(true);
            textAdsTime.text = "NO ADS";
            StartCoroutine(CheckAds());
        }
        else
        {
            protector.SetActive(false);
        }
    }

    IEnumerator CheckTime()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            // Check Time
            if (DateTime.UtcNow >= TotalManager.instance.settingData.timeAdsOpen)
            {
                if (AdsManager.instance.ReadyRewardAd())
                {
                    protector.SetActive(false);
                }
                else
                {
                    textAdsTime.text = "NO ADS";
                    StartCoroutine(CheckAds());
                }
                // Ends the countdown coroutine; any further ad polling continues in CheckAds.
                break;
            }
            else
            {
                // printf 시간
                TimeSpan remainTime = TotalManager.instance.settingData.timeAdsOpen - DateTime.UtcNow;
                // Shows only the minutes and seconds components of the remaining time.
                textAdsTime.text = string.Format("{0:00} : {1:00}", remainTime.Minutes, remainTime.Seconds);
            }
        }
    }

    IEnumerator CheckAds()
    {
        // Polls every 5 s with no exit; Unity stops the coroutine when the object is disabled or
        // destroyed.
        while (true)
        {
            yield return new WaitForSeconds(5f);
            if (AdsManager.instance.ReadyRewardAd())
            {
                protector.SetActive(false);
            }
        }
    }
}
