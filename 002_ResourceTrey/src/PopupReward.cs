/*
 * Reward popup that pauses play and credits up to card.Length rewards. On Start it saves
 * PlayManager's state, switches to WAIT, locks the back key, scales the box in with a tween that
 * ignores timescale, and hides each card at or past cnt. AddReward fills the next card and adds
 * the amount to the user's items at once. OnCloseAction restores the state, saves and destroys the
 * popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupReward : MonoBehaviour
{
    public GameObject popupBox;
    public GameObject buttonOK;

    public Image[] icon;
    public Text[] textNum;
    public GameObject[] card;
    public int cnt = 0;

    private PlayManager.STATE prevState = PlayManager.STATE.WAIT;

    // Start is called before the first frame update
    void Start()
    {
        prevState = PlayManager.Instance.state;
        PlayManager.Instance.state = PlayManager.STATE.WAIT;
        EventManager.instance.LockEvent(true);

        popupBox.transform.localScale = new Vector3(0, 0, 0);
        iTween.ScaleTo(popupBox, iTween.Hash("scale", new Vector3(1, 1, 1), "time", 0.2f, "easetype", "easeOutBack", "ignoretimescale", true));
        AudioManager.instance.Play("SOUND_EF_POPUP");

        // Cards filled by AddReward before Start runs stay visible; the rest are hidden.
        for (int i = 0; i < card.Length; i++)
        {
            if (cnt <= i)
            {
                card[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Fills card cnt, so cnt must stay below card.Length. Only SHUFFLE, HINT and MAGIC get an icon
    /// here, and the reward type's int value is used directly as the items index.
    /// </summary>
    public void AddReward(RewardTable reward)
    {
        //왼쪽에서 부터 하나씩 생성함.
        card[cnt].SetActive(true);
        Image icon_image = icon[cnt];
        Text text_value = textNum[cnt];

        switch (reward.type)
        {
            case RewardCard.Reward.SHUFFLE:
                icon_image.sprite = Resources.Load<Sprite>("IngameUI/DailyShuffle");
                break;
            case RewardCard.Reward.HINT:
                icon_image.sprite = Resources.Load<Sprite>("IngameUI/DailyHint");
                break;
            case RewardCard.Reward.MAGIC:
                icon_image.sprite = Resources.Load<Sprite>("IngameUI/DailyWand");
                break;
        }
        text_value.text = "" + reward.value;
        cnt++;

        // The reward is credited immediately, but user data is saved only on close.
        TotalManager.instance.userData.items[(int)reward.type] += reward.value;
        PlayManager.Instance.UpdateItem();
    }

    public virtual void OnCloseAction()
    {
        // Restores state and saves user data before the object is destroyed, so the reward just
        // credited are kept.
        PlayManager.Instance.state = prevState;
        TotalManager.instance.userData.Save();
        Time.timeScale = 1f;
        Destroy(this.gameObject);
        // Destroy takes effect at the end of the frame, so this unlock still runs.
        EventManager.instance.LockEvent(false);
    }

    private void Update()
    {
        // Escape closes the popup directly; this check does not consult EventManager's lock.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnCloseAction();
        }
    }
}
