/*
 * Runs the end-of-game result panel: it counts up each score part in turn, adds the bonuses to the
 * play score, and then shows the buttons that fit the result mode. SetScore must run before the
 * first count starts, because ShowScore reads the score array it fills. Each OnReady method starts
 * the count for its step, and each count ends in _CompleteScore. That method fires the animator
 * trigger for the next nonzero part or goes straight to the double-point step, and OnCompleteScore
 * stops the animator and shows the buttons. Ad rewards and the daily share replay the same count
 * with a single bonus score through ShowBonusScore.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PanelClear : MonoBehaviour {
    /// <summary>
    /// Chooses which buttons SetMode turns on once the count is over.
    /// </summary>
    public enum MODE {
        READY_CALC, NO_PROFIT_GAME_CLEAR, END, BONUS_POINT, OPEN_NEXT_AGE, READY_NEXT_GAME, CONTENT_END,
    }
    /// <summary>
    /// Order of the counted parts; each value also indexes score and textScore, and MAX sizes the
    /// score array.
    /// </summary>
    private enum STEP {
        GAME_SCORE, TIME_BONUS, SEC_BONUS, STREAK_BONUS, DOUBLE_POINT, MAX
    }
    private Animator anim;
    public Text[] textScore;
    private int[] score;
    public Text textStreakNum;
    public Text textStreakRibbon;
    private int streakNum;
    public Text textDoublePoint;
    private STEP step;
    public GameObject panelButtons;
    public GameObject panelScore;
    public GameObject panelGameScore;
    public Text textTopic;
    public Text textContent;
    public Text text2XScore;
    public GameObject btnUpgrade;
    public GameObject btnScore2X;
    public GameObject btnShare;
    public GameObject btnSharePoint;
    public GameObject btnGoGame;
    public GameObject btnOpenNextAge;
    public GameObject[] pointMarks;
    public Transform outTransform;
    public GameObject shareTitle;
    public GameObject btnCalc;
    /// <summary>
    /// Amount an ad-watched bonus pays instead of totalScore; ScreenShotCity sets it from
    /// totalScore on the first share of the day, otherwise it stays 0.
    /// </summary>
    private int Bonus2XPoint;
    private bool isBonus2XPoint;
    //줌모드 점수를 임시 보관
    private int totalScore;
    /// <summary>
    /// Set by SetMode(BONUS_POINT); it switches OnGainPoint and the END layout to their bonus
    /// branches.
    /// </summary>
    private bool isBonusScore;
    /// <summary>
    /// Set by ShowBonusScore; while true, a count with only a game score does not end through
    /// _CompleteScore, because _ShowBonusScore ends it on its own timer.
    /// </summary>
    private bool isTwiceBonus;
    /// <summary>
    /// Divides the tween time in ShowScore and sets the animator speed; SkipCalc raises it to 10,
    /// so a 0.5 s count takes 0.05 s, and OnCompleteScore puts it back to 1.
    /// </summary>
    private float speedAni = 1f;
    /// <summary>
    /// Set by LandMarkCompleted and cleared by SetMode(BONUS_POINT); when true in the bonus branch,
    /// OnGainPoint skips adding and counting down bonusScore.
    /// </summary>
    private bool isRemainScore = false;
    public GameObject panelDoublePoint;
    //calc
    private int bonusScore;
    // Start is called before the first frame update
    void Start() {
        Bonus2XPoint = 0;
        shareTitle.SetActive(false);
        AudioManager.instance.Play("SOUND_EF_CLEAR");
        // The selected age's enum value indexes the background color table.
        GetComponent<Image>().color = PlayManager.Instance.bottomBGColor[(int)TotalManager.instance.userData.selectedAge];

        // Point marks are hidden when the game does not count for points.
        if (!PlayManager.Instance.isValidPointGame) {
            for (int i = 0; i < pointMarks.Length; i++) {
                pointMarks[i].SetActive(false);
            }
        }
        anim = this.gameObject.GetComponent<Animator>();
        step = STEP.GAME_SCORE;
        // ScreenShotCity checks this button's active state, so hiding it here means the daily
        // share bonus is already used.
        if (TotalManager.instance.userData.isTodayShare) {
            btnSharePoint.SetActive(false);
        }

        // Buttons stay hidden until OnCompleteScore shows them.
        panelButtons.SetActive(false);
    }
    public void OnReadyGameScorePanel() {
        ShowScore(STEP.GAME_SCORE);
    }
    public void OnReadyTimeBonusPanel() {
        ShowScore(STEP.TIME_BONUS);
    }
    public void OnReadySecBonusPanel() {
        ShowScore(STEP.SEC_BONUS);
    }
    public void OnReadyStreakBonusPanel() {
        ShowScore(STEP.STREAK_BONUS);
    }
    public void OnReadyDoublePointPanel() {
        ShowScore(STEP.DOUBLE_POINT);
    }
    //Result MODE / Calc End
    public void OnCompleteScore() {
        // Ends the count: disabling the animator stops any further trigger from playing.
        btnCalc.SetActive(false);
        speedAni = 1f;
        anim.enabled = false;
        panelButtons.SetActive(true);
    }
    /// <summary>
    /// Stores the parts and adds the total to the saved total score at once, so the saved total and
    /// the leaderboard include the full result even if the count is skipped. Each call adds again,
    /// which is how _ShowBonusScore adds its bonus.
    /// </summary>
    public void SetScore(int _gameScore, int _timeBonus, int _secBonus, int _streakBonus, int _streakNum, bool isDoublePoint) {
        score = new int[(int)STEP.MAX];
        score[(int)STEP.GAME_SCORE] = _gameScore;
        score[(int)STEP.TIME_BONUS] = _timeBonus;
        score[(int)STEP.SEC_BONUS] = _secBonus;
        score[(int)STEP.STREAK_BONUS] = _streakBonus;

        streakNum = _streakNum;

        // Any streak lets the 2x score button appear in the bonus branch of the END layout.
        if (_streakNum > 0) {
            isBonus2XPoint = true;
        }
        totalScore = _gameScore + _timeBonus + _secBonus + _streakBonus;
        if (isDoublePoint) {
            if (PlayManager.Instance.isValidPointGame)
                textDoublePoint.text = "DOUBLE POINT (" + TotalManager.instance.userData.cntDoublePoint + ")";
            else
                textDoublePoint.text = "DOUBLE SCORE (" + TotalManager.instance.userData.cntDoublePoint + ")";
            // With double points the DOUBLE_POINT step shows the sum once more and totalScore
            // doubles: parts 1000, 200, 0 and 50 give a step value of 1250 and a total of 2500.
            score[(int)STEP.DOUBLE_POINT] = totalScore;
            totalScore = totalScore + totalScore;

        } else {
            score[(int)STEP.DOUBLE_POINT] = 0;
        }
        TotalManager.instance.userData.totalScore += totalScore;
        GameService.instance.SubmitScore("YOUR_LEADERBOARD_ID", TotalManager.instance.userData.totalScore);

        //게임모드 2배버튼
        textStreakNum.text = streakNum + " STREAK" + "\n" + "BONUS";
        //줌모드 2배버튼
        textStreakRibbon.text = streakNum + " " + TextLocalization.GetLocalText("STREAK");
    }
    /// <summary>
    /// Tweens the shown number from 0 to the step's part over 0.5/speedAni seconds; _UpdateScore
    /// writes each value and _CompleteScore runs at the end. Every part except GAME_SCORE is added
    /// to the play score as its count begins.
    /// </summary>
    private void ShowScore(STEP _step) {
        step = _step;
        iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", score[(int)_step], "time", 0.5f / speedAni, "onupdate", "_UpdateScore", "onupdatetarget", gameObject, "oncomplete", "_CompleteScore", "oncompletetarget", gameObject));
        if (_step != STEP.GAME_SCORE) {
            PlayManager.Instance.AddScore(score[(int)_step]);
        }
    }
    /// <summary>
    /// Runs the game score number back down to 0 over a fixed 0.5 s; it has no completion callback,
    /// so the step flow does not move on.
    /// </summary>
    private void CountDownScore() {
        step = STEP.GAME_SCORE;
        iTween.ValueTo(gameObject, iTween.Hash("from", score[(int)step], "to", 0, "time", 0.5f, "onupdate", "_UpdateScore", "onupdatetarget", gameObject));
    }

    public void _UpdateScore(float newValue) {
        // The format adds thousands separators and no decimals, so 1234.6 shows as 1,235.
        textScore[(int)step].text = string.Format("{0:#,##0}", newValue);
    }
    /// <summary>
    /// Only counts started after this call use the new speed, while the animator speeds up at once;
    /// _CompleteScore applies the speed to the animator again.
    /// </summary>
    public void SkipCalc() {
        speedAni = 10f;
        anim.speed = speedAni;
        btnCalc.SetActive(false);
    }
    /// <summary>
    /// Picks the next nonzero part in STEP order. Time, second and streak bonuses start through
    /// animator triggers, the double-point step starts directly after its panel is shown, and with
    /// nothing left OnCompleteScore ends the count. Example: parts 500, 0, 30, 0, 0 go from
    /// GAME_SCORE to the secBonus trigger, then from SEC_BONUS straight to OnCompleteScore.
    /// </summary>
    public void _CompleteScore() {
        anim.speed = speedAni;
        switch (step) {
        case STEP.GAME_SCORE:
            if (score[(int)STEP.TIME_BONUS] > 0)
                anim.SetTrigger("timeBonus");
            else if (score[(int)STEP.SEC_BONUS] > 0)
                anim.SetTrigger("secBonus");
            else if (score[(int)STEP.STREAK_BONUS] > 0)
                anim.SetTrigger("streakBonus");
            else if (score[(int)STEP.DOUBLE_POINT] > 0) {
                panelDoublePoint.SetActive(true);
                OnReadyDoublePointPanel();
            } else {
                // In a bonus replay only the game score is set and the count arrives here;
                // _ShowBonusScore ends it after its own delays instead.
                if (isTwiceBonus == false)
                    OnCompleteScore();
            }
            break;
        case STEP.TIME_BONUS:
            if (score[(int)STEP.SEC_BONUS] > 0)
                anim.SetTrigger("secBonus");
            else {
                if (score[(int)STEP.STREAK_BONUS] > 0)
                    anim.SetTrigger("streakBonus");
                else if (score[(int)STEP.DOUBLE_POINT] > 0) {
                    panelDoublePoint.SetActive(true);
                    OnReadyDoublePointPanel();
                } else
                    OnCompleteScore();
            }
            break;
        case STEP.SEC_BONUS:
            if (score[(int)STEP.STREAK_BONUS] > 0)
                anim.SetTrigger("streakBonus");
            else {
                if (score[(int)STEP.DOUBLE_POINT] > 0) {
                    panelDoublePoint.SetActive(true);
                    OnReadyDoublePointPanel();
                } else
                    OnCompleteScore();
            }
            break;
        case STEP.STREAK_BONUS:
            if (score[(int)STEP.DOUBLE_POINT] > 0) {
                panelDoublePoint.SetActive(true);
                OnReadyDoublePointPanel();
            } else
                OnCompleteScore();
            break;
        case STEP.DOUBLE_POINT:
            OnCompleteScore();
            break;
        default:
            break;
        }
    }
    public void OnGoGame() {
        // Slides the panel out, and returns the city background scale and the city to their
        // starting position, all as 0.5 s tweens.
        iTween.MoveTo(gameObject, iTween.Hash("position", outTransform.position, "time", 0.5f));
        GameObject city = PlayManager.Instance.ageManager.GetSelectedAgeObject();
        iTween.ScaleTo(PlayManager.Instance.cityBG, iTween.Hash("scale", new Vector3(1, 1, 1), "time", 0.5f, "easetype", "easeInQuad"));
        iTween.MoveTo(city, iTween.Hash("position", PlayManager.Instance.posOriCity, "time", 0.5f, "easetype", "easeInQuad"));
        StartCoroutine(_GoGame());
    }
    IEnumerator _GoGame() {
        // The 0.6 s wait is slightly longer than the 0.5 s tweens, so they finish before the game
        // scene reloads.
        yield return new WaitForSeconds(0.6f);
        SceneManager.LoadScene("SceneGame");
    }
    
    public void OnGainPoint() {
        // Games that do not count for points skip the gain step and go straight back to the game.
        if (PlayManager.Instance.isValidPointGame) {
            if (isBonusScore) {
                // A completed landmark skips the bonusScore count-down and hands over at once.
                if (isRemainScore) {
                    PlayManager.Instance.OnGainPoint();

                } else {
                    StartCoroutine(BonusScoreUpdate());

                }
                // Hides the upgrade button so the gain cannot be asked for twice from this panel.
                btnUpgrade.SetActive(false);
            } else {
                PlayManager.Instance.OnGainPoint();
                btnUpgrade.SetActive(false);
            }
        } else {
            OnGoGame();
        }
    }
    /// <summary>
    /// Adds the pending bonus to the play score once and clears it, then waits out the 0.5 s
    /// count-down before handing over to PlayManager.
    /// </summary>
    IEnumerator BonusScoreUpdate() {
        PlayManager.Instance.AddScore(bonusScore);
        bonusScore = 0;
        CountDownScore();
        yield return new WaitForSeconds(0.5f);
        PlayManager.Instance.OnGainPoint();
    }
    public void OnOpenNextAge() {
	    // Hides its own button before asking PlayManager for the next age.
	    btnOpenNextAge.SetActive(false);
        PlayManager.Instance.OnButtonNextAge();
    }
    
    public void SetMode(MODE _mode) {
        // Hides every child of panelButtons first, so each mode shows only the buttons it turns
        // on; panelButtons itself stays hidden until OnCompleteScore.
        foreach (Transform child in panelButtons.transform) {
            child.gameObject.SetActive(false);
        }
        switch (_mode) {
        case MODE.BONUS_POINT://City_UpgradeMode
            isBonusScore = true;
            isRemainScore = false;
            textTopic.gameObject.SetActive(true);
            btnUpgrade.SetActive(true);
            break;
        case MODE.READY_CALC:
            textTopic.gameObject.SetActive(true);
            btnUpgrade.SetActive(true);
            break;
        case MODE.NO_PROFIT_GAME_CLEAR:
            textTopic.gameObject.SetActive(false);
            btnGoGame.SetActive(true);
            btnSharePoint.SetActive(false);
            btnShare.SetActive(true);
            break;
        case MODE.END:           //City_EndMode // Calc End Mode
            // In the bonus branch, the 2x button shows Bonus2XPoint only while a streak bonus is
            // still unclaimed. Otherwise the score panel is hidden and the 2x button offers
            // totalScore.
            if (isBonusScore == true) {
                if (isBonus2XPoint == true) {
                    text2XScore.text = string.Format("{0:#,##0}", Bonus2XPoint);
                    btnScore2X.SetActive(true);
                }
                btnGoGame.SetActive(true);
                btnShare.SetActive(true);
            } else {
                panelScore.SetActive(false);
                RectTransform tRect = panelButtons.GetComponent<RectTransform>();
                // A top offset of 0 lets the buttons fill the space of the hidden score panel;
                // _ShowBonusScore sets it back to -310.
                tRect.offsetMax = new Vector2(tRect.offsetMax.x, 0f);
                text2XScore.text = string.Format("{0:#,##0}", totalScore);
                btnScore2X.SetActive(true);
                btnShare.SetActive(true);
                btnGoGame.SetActive(true);
            }
            break;
        case MODE.OPEN_NEXT_AGE:        //Mission Mode
            textTopic.gameObject.SetActive(false);
            textContent.gameObject.SetActive(true);
            panelScore.SetActive(false);
            btnSharePoint.SetActive(false);
            btnShare.SetActive(true);
            btnOpenNextAge.SetActive(true);
            break;
        case MODE.READY_NEXT_GAME: //마지막 City Landmark 결과
            panelScore.SetActive(false);
            btnShare.SetActive(true);
            btnGoGame.SetActive(true);
            break;
        case MODE.CONTENT_END:
            textTopic.gameObject.SetActive(false);
            textContent.gameObject.SetActive(true);
            textContent.text = TextLocalization.GetLocalText("CONTENT_END");
            panelScore.SetActive(false);
            btnSharePoint.SetActive(false);
            btnShare.SetActive(true);
            btnGoGame.SetActive(true);
            break;
        default:
            break;
        }
    }

    public void LandMarkCompleted(Age.TYPE age, int landmark) {
        isRemainScore = true;
        // The localized title key is built from the age number and landmark index, so age 2 with
        // landmark 3 gives LANDMARK_2_3.
        textTopic.text = TextLocalization.GetLocalText("LANDMARK_" + (int)age + "_" + landmark);

        // The title starts flat, stretches to double height in 0.4 s, and then returns to normal
        // height after a 0.4 s delay.
        textTopic.gameObject.transform.localScale = new Vector3(1, 0, 1);
        iTween.ScaleTo(textTopic.gameObject, iTween.Hash("scale", new Vector3(1, 2, 1), "time", 0.4f, "easetype", "easeOutBack"));
        iTween.ScaleTo(textTopic.gameObject, iTween.Hash("scale", new Vector3(1, 1, 1), "time", 0.4f, "easetype", "easeInBack", "delay", 0.4f));

    }

    public void OnButtonBonusScore() {
        // The ad flow starts only from the popup's confirm action.
        CommonPopup popup = PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("ADS_FOR_REWARD"));
        popup.SetAction(() => {

            _OnButtonBonusScore();
        }, true);
    }

    public void _OnButtonBonusScore() {
        if (!TotalManager.instance.isNetwork()) {
            PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("CHECK_NETWORK"));
            return;
        }
        if (AdsManager.instance.ReadyRewardAd())
        {
            // Clearing the static callback before adding keeps only this handler for the coming
            // ad.
            AdsManager.onRewardAds = null;
            // Reward 광고 완료처리
            AdsManager.onRewardAds += (_result) => {
                if (_result) {
                    // A Bonus2XPoint set by the daily share replaces totalScore as the amount
                    // paid.
                    if (Bonus2XPoint > 0) {
                        totalScore = Bonus2XPoint;
                    }
                    // Clearing the streak flag keeps a later END layout from offering the 2x
                    // button again.
                    isBonus2XPoint = false;
                    ShowBonusScore(totalScore);
                }
            };
            AdsManager.instance.ShowRewardedAd("keipo2");

        } else {
            PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("NO_ADS"));
        }
    }
    public void ShowBonusScore(int point) {
        PlayManager.Instance.pointMark.SetActive(true);
        // Keeps _CompleteScore from ending the count, because _ShowBonusScore ends it after its
        // delays.
        isTwiceBonus = true;
        StartCoroutine(_ShowBonusScore(point));
    }
    /// <summary>
    /// Reuses the panel to show a single game-score line. The button panel moves down by 310, only
    /// panelGameScore among the score children shows, at y -86, and SetScore adds the points to the
    /// saved total. After 0.5 s the points wait in bonusScore for OnGainPoint; after another 0.5 s
    /// the upgrade state is set and the buttons appear.
    /// </summary>
    IEnumerator _ShowBonusScore(int point) {
        RectTransform tRect = panelButtons.GetComponent<RectTransform>();
        tRect.offsetMax = new Vector2(tRect.offsetMax.x, -310f);
        panelScore.SetActive(true);
        foreach (Transform child in panelScore.transform) {
            child.gameObject.SetActive(false);
        }
        tRect = panelGameScore.GetComponent<RectTransform>();
        tRect.localPosition = new Vector3(0, -86f, 0);
        panelGameScore.SetActive(true);
        // Only the game score part is set, so _CompleteScore reaches its final branch.
        SetScore(point, 0, 0, 0, 0, false);
        SetMode(MODE.BONUS_POINT);
        // SetMode turned on btnUpgrade, but the panel stays hidden until OnCompleteScore at the
        // end.
        panelButtons.SetActive(false);
        OnReadyGameScorePanel();

        yield return new WaitForSeconds(0.5f);
        bonusScore = point;

        yield return new WaitForSeconds(0.5f);
        PlayManager.Instance.SetState(PlayManager.STATE.READY_UPGRADE);
        OnCompleteScore();
    }
    public void OnButtonShare() {
        btnShare.SetActive(false);
        StartCoroutine(ScreenShotCity());

    }
    IEnumerator ScreenShotCity() {
        // The first share of the day hides the other buttons for the screenshot, and Bonus2XPoint
        // takes totalScore so a later ad pays that amount.
        if (!TotalManager.instance.userData.isTodayShare && btnSharePoint.activeSelf) {
            //버튼 숨김처리
            btnGoGame.SetActive(false);
            btnScore2X.SetActive(false);
            btnOpenNextAge.SetActive(false);
            //2배점수를 전체점수에 적용
            Bonus2XPoint = totalScore;
        }
        PlayManager.Instance.Share();
        // The 3 s wait gives the share time to run before the day is marked as shared.
        yield return new WaitForSeconds(3f);
        // The first share is saved for the day and starts a 500-point bonus count; any later share
        // just brings the share button back.
        if (!TotalManager.instance.userData.isTodayShare && btnSharePoint.activeSelf) {
            TotalManager.instance.userData.isTodayShare = true;
            TotalManager.instance.userData.Save();
            btnSharePoint.SetActive(false);
            ShowBonusScore(500);
        } else {
            btnShare.SetActive(true);
        }
    }
}
