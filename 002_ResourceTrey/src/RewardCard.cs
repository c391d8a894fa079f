/*
 * Face-down reward card that can flip to show its reward. Start shows the back and sets the front
 * and effect scale to zero, so tweens can grow them; SetReward stores the reward and sets the icon
 * and label. OpenCard flips the card: the back shrinks to zero width over 0.5 s, then the front
 * grows over the next 0.5 s. A selected card is marked open, moved to first sibling and, after 1.2
 * s, shows a spinning effect and a pulsing front; other cards shrink to 0.8 scale after 1.5 s.
 * CloseCard runs the flip in reverse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RewardCard : MonoBehaviour
{
    public GameObject cardBack;
    public GameObject cardFront;
    public GameObject cardEffect;
    public Image icon;
    public Text textValue;

    [HideInInspector]
    public bool isOpened = false;

    [HideInInspector]
    public Reward reward;

    [HideInInspector]
    public RewardTable rewardInfo;

    [HideInInspector]
    public int value = 0;

    // Start is called before the first frame update
    void Start()
    {
        cardBack.SetActive(true);
        cardFront.SetActive(false);
        cardFront.transform.localScale = new Vector3(0, 0, 1);
        cardEffect.SetActive(false);
        cardEffect.transform.localScale = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Values start at 0 in this order; PopupReward uses a reward type's int value as the index
    /// into the user's items array.
    /// </summary>
    public enum Reward
    {
        SHUFFLE = 0,
        HINT,
        MAGIC,
        POINT,
        SPECIAL,
        DOUBLE_POINT,
        MAX
    }

    /// <summary>
    /// DOUBLE_POINT and MAX get no sprite, so the icon keeps whatever it had. POINT shows the bare
    /// number and other types show a multiplier, e.g. a value of 3 becomes x3.
    /// </summary>
    public void SetReward(RewardTable reward)
    {
        rewardInfo = reward;
        switch (reward.type)
        {
            case Reward.SHUFFLE:
                icon.sprite = Resources.Load<Sprite>("IngameUI/DailyShuffle");
                break;
            case Reward.HINT:
                icon.sprite = Resources.Load<Sprite>("IngameUI/DailyHint");
                break;
            case Reward.MAGIC:
                icon.sprite = Resources.Load<Sprite>("IngameUI/DailyWand");
                break;
            case Reward.POINT:
                icon.sprite = Resources.Load<Sprite>("IngameUI/point_icon");
                break;
            case Reward.SPECIAL:
                icon.sprite = Resources.Load<Sprite>("IngameUI/DailyAll");
                break;
        }

        if(reward.type == Reward.POINT)
            textValue.text = "" + reward.value;
        else
            textValue.text = "x" + reward.value;
    }

    public void OpenCard(bool isSelect)
    {
        cardFront.SetActive(true);

        // Scaling x down to 0, then up from 0 to 1 after a 0.5 s delay, gives a flip; the front is
        // activated first so its tween can be seen.
        iTween.ScaleTo(cardBack, iTween.Hash("scale", new Vector3(0, 0, 1), "time", 0.5f, "easetype", "easeInQuad"));
        iTween.ScaleTo(cardFront, iTween.Hash("scale", new Vector3(1, 1, 1), "time", 0.5f, "easetype", "easeInQuad", "delay", 0.5f));

        if (isSelect)
        {
            isOpened = true;
            // Moves the card to first sibling, which changes its draw order among its siblings.
            gameObject.transform.SetAsFirstSibling();
            StartCoroutine(_LookAtMe());
        }
        else
        {
            iTween.ScaleTo(cardFront, iTween.Hash("scale", new Vector3(0.8f, 0.8f, 1), "time", 0.5f, "easetype", "easeOutQuad", "delay", 1.5f));
        }
        
    }

    public void CloseCard()
    {
        iTween.ScaleTo(cardFront, iTween.Hash("scale", new Vector3(0, 0, 1), "time", 0.5f, "easetype", "easeInQuad"));
        iTween.ScaleTo(cardBack, iTween.Hash("scale", new Vector3(1, 1, 1), "time", 0.5f, "easetype", "easeInQuad", "delay", 0.5f));
    }

    IEnumerator _LookAtMe()
    {
        // Waits until the 1 s flip has ended before starting the highlight.
        yield return new WaitForSeconds(1.2f);

        cardEffect.SetActive(true);
        iTween.ScaleTo(cardEffect, iTween.Hash("scale", new Vector3(1, 1, 1), "time", 0.5f, "easetype", "easeOutQuad"));
        iTween.RotateBy(cardEffect, iTween.Hash("z", 360, "time", 5000f, "looptype", "loop"));
        // Sets the front to full scale before the pingpong pulse between 1 and 1.2 starts.
        cardFront.transform.localScale = new Vector3(1, 1, 1);
        iTween.ScaleTo(cardFront, iTween.Hash("scale", new Vector3(1.2f, 1.2f, 1.2f), "time", 0.5f, "easetype", "easeOutQuad", "looptype", "pingpong"));
    }
}
