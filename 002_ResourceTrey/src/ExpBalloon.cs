/*
 * Shows progress toward a landmark upgrade as an image fill and a percentage, and animates gains
 * through _UpdateScore. At 100% it swaps the text for a check mark, and once enabled the button
 * pulses until a click triggers the upgrade.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExpBalloon : MonoBehaviour
{
    public Text percent;
    public Image guage;
    public Image check;
    public Transform pointDest;

    void Start()
    {
        ActiveButton(false);
    }

    public void InitPercent(int curPoint, int maxPoint)
    {
        float per = (float)curPoint / maxPoint;
        if (per > 1) per = 1f;
        guage.fillAmount = per;
        // Example: 30 of 40 gives 0.75, a 75% fill and "75%"; values over the maximum clamp to
        // 100%.
        percent.text = (int)(per*100) + "%";
    }

    public void AddPercent(int curPoint, int addPoint, int maxPoint)
    {
        int newPoint = curPoint + addPoint;
        float oldPer = (float)curPoint / maxPoint;
        float newPer = (float)newPoint / maxPoint;
        if (newPer > 1) newPer = 1f;

        // Tweens from the old fraction to the clamped new one over 1 s, after a 1 s delay, calling
        // _UpdateScore each frame.
        iTween.ValueTo(gameObject, iTween.Hash("from", oldPer, "to", newPer, "time", 1f, "delay", 1f, "onupdate", "_UpdateScore", "onupdatetarget", gameObject));
    }

    public void _UpdateScore(float newValue)
    {
        // 100% 도달시 체크마크 출력
        if (newValue >= 1.0f)
        {
            newValue = 1.0f;
            guage.fillAmount = newValue;

            check.gameObject.SetActive(true);
            percent.gameObject.SetActive(false);
        }
        else
        {
            guage.fillAmount = newValue;
            percent.text = (int)(newValue * 100) + "%";
        }
    }

    public void ActiveButton(bool isActive)
    {
        gameObject.GetComponent<Button>().interactable = isActive;

        if (isActive)
        {
            iTween.Stop(gameObject);
            // Stopping first keeps the pulse from stacking on an earlier scale tween.
            iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(1.2f, 1.2f, 1f), "time", 0.5f, "looptype", "pingPong", "easetype", "easeInQuad"));
        }
    }

    public void OnButtonClick()
    {
        PlayManager.Instance.OnLandMarkUpgrade();
        Destroy(gameObject);
    }
}
