/*
 * Shows the current streak with the localized STREAK label and, when isAni is set, slides the
 * banner to posEnd over 0.5 s; a streak of 1 or less hides the banner instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class StreakBanner : MonoBehaviour
{

    public Transform posEnd;
    public Text numStreak;
    public bool isAni = true;

    public void Start()
    {
        SlideBanner();
    }

    public void SlideBanner()
    {
        if (TotalManager.instance.userData.curStreak > 1)
        {
            numStreak.text = TotalManager.instance.userData.curStreak + " " + TextLocalization.GetLocalText("STREAK");

            if (isAni)
            {
                iTween.MoveTo(gameObject, iTween.Hash("position", posEnd.position, "time", 0.5f, "easetype", "easeOutQuad"));
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
        
    }

}
