/*
 * Shows the mission popup: it pauses the game, locks events, fills one row per mission with its
 * progress, and decides whether the reward can be claimed. When every mission is cleared but the
 * reward is not yet taken, closing is refused until OnGetReward opens the reward panel, which then
 * holds the event lock.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PanelMission : MonoBehaviour
{
    public GameObject popupBox;
    public Image[] icon;
    public Image[] guage;
    public Text[] textName;
    public Text[] textBar;
    public Color colorClear;
    public Button btnReward;
    public Image iconGift;
    public GameObject textMissionClear;
    public GameObject panelReward;
    public GameObject btnClose;

    bool readyGift;
    bool isRewardOpen;

    void Start()
    {
        PlayManager.Instance.isPopup = true;
        Time.timeScale = 0f;
        EventManager.instance.LockEvent(true);
        popupBox.transform.localScale = new Vector3(0f, 0f, 0f);
        // The tweens ignore time scale because timeScale is 0 while this popup is open.
        iTween.ScaleTo(popupBox, iTween.Hash("scale", new Vector3(1f, 1f, 1f), "time", 0.2f, "easetype", iTween.EaseType.easeOutBack, "ignoretimescale", true));

        SetMission();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnCloseAction();
        }
    }

    public void SetMission()
    {
        int clearCount = 0;
        for (int i = 0; i < Define.LEN_MISSION; i++)
        {
            bool bClear = false;
            // A mission counts as cleared once its count reaches its maximum, so overshooting also
            // counts.
            if (TotalManager.instance.mission.curCount[i] >= TotalManager.instance.mission.maxCount[i])
            {
                bClear = true;
                clearCount++;
            }

            if(bClear)
            {
                icon[i].color = colorClear;
                textName[i].color = colorClear;
            }

            textName[i].text = TotalManager.instance.mission.GetName(i);
            // For example, counts of 1234 and 5000 show as "1,234/5,000", and the gauge fills to
            // 0.2468.
            textBar[i].text = string.Format("{0:#,##0}", TotalManager.instance.mission.curCount[i]) + "/" + string.Format("{0:#,##0}", TotalManager.instance.mission.maxCount[i]);
            guage[i].fillAmount = (float)TotalManager.instance.mission.curCount[i] / (float)TotalManager.instance.mission.maxCount[i];
        }

        // There are three states. If the reward was already taken, the clear text shows. If fewer
        // than all missions are cleared, the gift is disabled and greyed. If all are cleared, the
        // reward is armed and the close button is hidden, so the reward must be taken.
        if (TotalManager.instance.mission.alreadyGet)
        {
            textMissionClear.SetActive(true);
            btnReward.gameObject.SetActive(false);
        }
        else if(clearCount < Define.LEN_MISSION)
        {
            btnReward.interactable = false;
            iconGift.color = new Color(0.5f, 0.5f, 0.5f);
        }
        else
        {
            readyGift = true;
            btnClose.SetActive(false);
        }
    }

    public void OnCloseAction()
    {
        // A refused close leaves the popup flag set.
        if(readyGift)
        {
            return;
        }
        PlayManager.Instance.isPopup = false;

        // Time resumes at once, while the shrink and the delayed destroy run on real time.
        Time.timeScale = 1f;
        iTween.ScaleTo(popupBox, iTween.Hash("scale", new Vector3(0f, 0f, 0f), "time", 0.2f, "ignoretimescale", true));
        StartCoroutine(_LazyClose());
    }

    IEnumerator _LazyClose()
    {
        yield return new WaitForSecondsRealtime(0.2f);
        // The reward panel opened by OnGetReward holds the lock until it closes.
        if (!isRewardOpen)
            EventManager.instance.LockEvent(false);
        Destroy(gameObject);
    }

    public void OnGetReward()
    {
        // readyGift must be cleared before OnCloseAction, which otherwise refuses to close.
        readyGift = false;
        isRewardOpen = true;
        OnCloseAction();
        // The reward panel is parented to the popup canvas rather than to this panel, so
        // destroying this panel leaves it in place.
        Instantiate(panelReward, PlayManager.Instance.popupCanvas.transform);
    }
}
