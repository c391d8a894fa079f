/*
 * Runs one play session of a tile-board city game, from the menu through timed play to the results
 * and upgrade flow. Start lays out the UI for banner ads and device type, then shows the queued
 * popups. OnGameStart and StartGame pick the age and reset the board, timer and score. SetSeason
 * then moves the city aside and fills the board, which leads to the PLAY state. LateUpdate counts
 * the timer down; Victory or GiveUpGame lead to ReadyUpgrade, where the score is spent on
 * landmarks through AgeManager and an Age callback. The STATE value set by SetState gates input,
 * timers, ad balloons and interstitial ads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PlayManager : MonoBehaviour
{

	/// <summary>
	/// Singleton reference, set in Awake; the scene is expected to hold a single PlayManager.
	/// </summary>
	private static PlayManager instance = null;

	/// <summary>
	/// Logs an error when read before Awake has run, but still returns null, so callers must not
	/// use it that early.
	/// </summary>
	public static PlayManager Instance{
		get{
			if (instance == null) {
				Debug.LogError ("PlayManager is null!");
			}
			return instance;
		}
	}

	/// <summary>
	/// NO_PLAY is the menu state between games. Update, LateUpdate and the item handlers check this
	/// value, so adding a state means checking those switches too.
	/// </summary>
	public enum STATE{
		NO_PLAY = -1,
		READY = 0,		
		PLAY,
		PAUSE,
		NO_MORE_MOVES,
		SEASON,
		CLEAR,
		READY_UPGRADE,
		POINT_CALCULATE,
		LANDMARK_UPGRADE,
		GAMEOVER,
		WAIT,
	}
	[HideInInspector]
	public STATE state = STATE.NO_PLAY;
	/// <summary>
	/// MAX is a count marker, not a season; seasons index ptcSeasonFX 0 to 3, and index 4 is used
	/// for the victory and age-clear effects.
	/// </summary>
	public enum SEASON{ SPRING=0, SUMMER, FALL, WINTER, MAX }
	[HideInInspector]
	public SEASON season;
	/// <summary>
	/// True only when this game can earn landmark points, meaning the selected age is the current
	/// unlocked age; StartGame and NoGameBonus set it.
	/// </summary>
	[HideInInspector]
	public bool isValidPointGame=false;

	public GameObject PanelPauseUI;
	public GameObject PanelInGameUI;
	public GameObject PanelMenuUI;
	public GameObject PanelMissionUI;
	public GameObject PanelTopMenu;
	public GameObject PanelTuto;	
	public GameObject prefPanelShop;
	public GameObject prefPopupSmall;
	public GameObject prefPopupBig;
	public GameObject prefPopupAddTimeMode;
	public GameObject[] ptcSeasonFX;
    public Image gameBG;
	public Material matBG;
    public Color[] seasonBGColor;
    public Color[] ageBGColor;
    public Color[] bottomBGColor;
	private GameObject curSeasonFX;
	public Text seasonNotice;
	/// <summary>
	/// Full length of the timer bar in seconds; it is reset per difficulty and replaced by
	/// Define.CONTINUE_TIME when the player continues.
	/// </summary>
	private float remainTimeMax;
	/// <summary>
	/// Seconds left in the game, clamped to 0..remainTimeMax by AddTimeBonus.
	/// </summary>
	private float remainTimeOri;
	/// <summary>
	/// Last whole second written to remainText, so the label is only rebuilt when the integer
	/// changes.
	/// </summary>
	private int remainTimeView;
	public Text remainText;
	public Image remainTimeBar;
	public GameObject alarm;
	private bool isAlarm;
	/// <summary>
	/// curScore is the real score; viewScore trails it as the value the iTween counter has
	/// displayed so far.
	/// </summary>
	private int curScore;
	private int viewScore;
	private int gainFromCurGame;
	public Text lbScore;
    public GameObject cityBG;
    public GameObject cityPos;
    public GameObject cityOriPos;
    public GameObject pointMark;
    public GameObject prefPointMark;    
    public AgeManager ageManager;
    public Text textVictory;
    public GameObject imgVictory;
    public GameObject btnVictorySkip;
    public GameObject clearUI;
    public GameObject gameoverUI;
    public GameObject dailyRewardUI;
    public GameObject attendRewardUI;
    public GameObject settingUI;
	public GameObject UICanvas;
	public GameObject UICanvasOver;	
	public GameObject popupCanvas;	
	private PanelClear _clearView;	
    public Text[] textItemNum;
    [HideInInspector]
    public bool is2XMode;    
    /// <summary>
    /// State to return to if the time-bonus ad flow is cancelled or cannot run.
    /// </summary>
    private STATE stateBeforeTimeBonus;
    public Button btnTimeBonusMode;
    public GameObject lb2XMode;
    public Button btnNoAds;
    public GameObject prefAdBalloon;
    public GameObject prefAdBalloonGold;
    public Transform[] AdBalloonSrcPos;
    public Transform[] AdBalloonDestPos;
    public Transform posInGameCity;
    public Vector3 posOriCity;
    public Text cityTopicInGame;
    [HideInInspector]
    public GameObject curAdBalloon;
    public GameObject topArea;
    public Text lbMissionBtn;
    /// <summary>
    /// Static so the flags outlive scene reloads; each suppresses the focus-return interstitial in
    /// OnApplicationFocus.
    /// </summary>
    public static bool protectADThisTurn;
    public static bool protectADThisGame;
    /// <summary>
    /// Reset to 2 on each OnGameStart.
    /// </summary>
    public int addedTimeCount=2;
    public Camera shareCamera1;
    public Camera shareCamera2;
    public Camera shareCamera3;
	public bool isPopup=false;
	/// <summary>
	/// Seconds until the next ad balloon; it counts down in Update only during PLAY with no popup
	/// open.
	/// </summary>
	public float reserveAdBalloon = 0f;
	/// <summary>
	/// Static count of normal game starts across scene reloads; every third one shows an
	/// interstitial.
	/// </summary>
	public static int curCountAd=0;
	public bool isIPhoneX = false;
    [HideInInspector]
    public bool nowHint = false;
	public Transform posPointInGame;
	/// <summary>
	/// City and point-mark positions saved before the in-game move, so the results screen can put
	/// them back.
	/// </summary>
	private Vector3 posPointOri;
	public Image imgInGameBG;
	public Sprite[] sprInGameBG;
	public GameObject imgTimeUp;	
    private bool nowUsingItem = false;
    [HideInInspector]
    public bool isLoading = false;
    public bool isSettingPopup = false;
    public bool isSettingOnPopup = false;
    public GameObject cheatMenu;

	void Awake()
	{
		instance = this;

		// Sets isIPhoneX when the trimmed model string contains "iPhone10" and its last character
		// is 3 or 6. Layout offsets and city scale depend on this flag.
		string strDeviceModel = SystemInfo.deviceModel;
		strDeviceModel = strDeviceModel.Trim ();

		if (strDeviceModel.Contains ("iPhone10")) {
			if (strDeviceModel.Substring (strDeviceModel.Length - 1, 1).Equals ("3") || strDeviceModel.Substring (strDeviceModel.Length - 1, 1).Equals ("6")) {
				isIPhoneX = true;
			}
		}
	}

	void Start ()
	{
        // Resets per-scene flags, because each reload of SceneGame starts with a fresh
        // PlayManager.
        AudioManager.instance.SetVolume(1);
		imgTimeUp.SetActive (false);
        nowHint = false;
        nowUsingItem = false;        
        isLoading = false;
        isSettingOnPopup = false;
        isSettingPopup = false;
		state = STATE.NO_PLAY;
		shareCamera3.enabled = false;

		protectADThisTurn = false;
		protectADThisGame = false;
		// Hides the time-bonus button when no rewarded ad is ready or a 2X game is already queued;
		// the 2X label appears only in the queued case.
		if (!AdsManager.instance.ReadyRewardAd () || TotalManager.instance.reserve2XMode) {
			btnTimeBonusMode.gameObject.SetActive (false);
			if (TotalManager.instance.reserve2XMode) {
				lb2XMode.SetActive (true);
			} else {
				lb2XMode.SetActive (false);
			}
		} else {
			lb2XMode.SetActive (false);
		}
        
		// AdsOffset reads noAds, which is why a no-ads purchase reloads the scene to get the new
		// layout.
		AdsOffset ();
        // Stores the menu position of the point mark before any game moves it.
        posPointOri = pointMark.transform.position;
		pointMark.SetActive (false);
		InitAge ();
        UpdateItem();
        // A restored purchase shows its own popup and reloads, so the daily reward and mission
        // popups are skipped. Retry and 2X reloads also skip them so play starts at once.
        if (RestoreNoAds ()) {
        } else {
            if (TotalManager.instance.reserve2XMode == false && TotalManager.instance.reserveRetry == false) {
                CheckNShowDailyReward ();
            }
        }

		// reserveRetry is set by StartWithTimeBonus before the reload; the game starts right away
		// and the flag is cleared so the next reload opens the menu.
		if(TotalManager.instance.reserveRetry){
			OnGameStart (true);
			TotalManager.instance.reserveRetry = false;
			PanelMenuUI.SetActive (false);
		}
        
	}

	
        
    /// <summary>
    /// Returns true only when the store reports the no-ads product as owned but the saved data does
    /// not yet say so. It then saves the flag and offers a scene reload so the layout can drop the
    /// banner.
    /// </summary>
    public bool RestoreNoAds(){
		bool isRestored = UM_InAppPurchaseManager.Client.IsProductPurchased(PanelShop.productID[7]);
		if(isRestored && !TotalManager.instance.userData.noAds){
			TotalManager.instance.userData.noAds = true;
			TotalManager.instance.userData.Save ();
			AdsManager.instance.HideBanner ();
            CommonPopup popup = Instance.ShowPopup (TextLocalization.GetLocalText("RESTORE_SUCC"));
			popup.SetAction (delegate() {
                SceneManager.LoadScene ("SceneGame");
            }, false);
            return true;
		}
        return false;
    }

    /// <summary>
    /// Applies fixed canvas-unit offsets for three cases: no ads on a normal device, no ads on the
    /// flagged device, and ads on the flagged device. When ads are shown on a normal device the
    /// prefab layout is left as is. For example, with no ads on a normal device the in-game panel
    /// moves up 100 and grows 100 to fill the banner space.
    /// </summary>
    private void AdsOffset()
    {
        
        if (TotalManager.instance.userData.noAds && !PlayManager.instance.isIPhoneX){
            AdsManager.instance.HideBanner();
            btnNoAds.gameObject.SetActive(false);
			RectTransform rectUI = PanelTopMenu.GetComponent<RectTransform>();
			rectUI.anchoredPosition += new Vector2(0f, 50);
			rectUI.sizeDelta +=  new Vector2(0, 100);

            rectUI = PanelInGameUI.GetComponent<RectTransform>();
            rectUI.anchoredPosition += new Vector2(0f, 100f);
            rectUI.sizeDelta += new Vector2(0, 100f);

            rectUI = ageManager.GetComponent<RectTransform>();
            rectUI.anchoredPosition += new Vector2(0f, 50);
            rectUI.sizeDelta += new Vector2(0, 100);

            rectUI = topArea.GetComponent<RectTransform>();
            rectUI.anchoredPosition += new Vector2(0, 100f);
		}else if(TotalManager.instance.userData.noAds && PlayManager.instance.isIPhoneX){
            AdsManager.instance.HideBanner();
            btnNoAds.gameObject.SetActive(false);            
            RectTransform rectUI = topArea.GetComponent<RectTransform>();
            rectUI.sizeDelta += new Vector2(0, 25);

            rectUI = PanelInGameUI.GetComponent<RectTransform>();
            rectUI.anchoredPosition -= new Vector2(0f, 25f);
            rectUI.sizeDelta -= new Vector2(0, 45);
		}else if(!TotalManager.instance.userData.noAds && PlayManager.instance.isIPhoneX){
            RectTransform rectUI = PanelTopMenu.GetComponent<RectTransform>();
            rectUI.anchoredPosition -= new Vector2(0f, 50f);
            rectUI.sizeDelta -= new Vector2(0, 10);

            rectUI = PanelInGameUI.GetComponent<RectTransform>();
            rectUI.anchoredPosition -= new Vector2(0f, 50f);
            rectUI.sizeDelta -= new Vector2(0, 60);

            rectUI = ageManager.GetComponent<RectTransform>();
            rectUI.anchoredPosition -= new Vector2(0f, 50f);
            rectUI.sizeDelta -= new Vector2(0, 10);

            rectUI = topArea.GetComponent<RectTransform>();
            rectUI.anchoredPosition -= new Vector2(0, 50f);

			rectUI = cityBG.GetComponent<RectTransform>();            
            rectUI.anchoredPosition += new Vector2(0, 50);
            rectUI.sizeDelta += new Vector2(0, 100);
        }
    }

	/// <summary>
	/// Shows the saved selected age page and its experience balloon on the menu.
	/// </summary>
	private void InitAge(){		
        ageManager.SelectAgePage(TotalManager.instance.userData.selectedAge, true);
		ageManager.SetExpBalloon ();
	}

    /// <summary>
    /// Label slots are in a fixed order: 0 shuffle, 1 hint, 2 magic.
    /// </summary>
    public void UpdateItem()
    {
        textItemNum[0].text = TotalManager.instance.userData.items[(int)UserData.ITEM.SHUFFLE] + string.Empty;
        textItemNum[1].text = TotalManager.instance.userData.items[(int)UserData.ITEM.HINT] + string.Empty;
        textItemNum[2].text = TotalManager.instance.userData.items[(int)UserData.ITEM.MAGIC] + string.Empty;
    }



    /// <summary>
    /// Shows at most one startup popup, in this order: a queued review request, then the daily
    /// reward, then the attendance reward, then new missions. The reward checks compare UTC dates
    /// as short date strings, so any change of calendar day counts. No reward appears until the
    /// tutorial flag is set.
    /// </summary>
    public void CheckNShowDailyReward(){
		DateTime lastAttendTime = TotalManager.instance.userData.lastAttendanceTime;
		DateTime attendTime = TotalManager.instance.userData.lastAttendanceTime2;
		DateTime curTime = DateTime.UtcNow;

		if(TotalManager.instance.reserveReview){
			TotalManager.instance.reserveReview = false;
			CommonPopup popup = Instance.ShowPopup (TextLocalization.GetLocalText("POPUP_REVIEW"));
			popup.SetAction (delegate() {
				OnButtonReview ();
			},true);
		}else if (lastAttendTime.ToShortDateString () != curTime.ToShortDateString () && TotalManager.instance.settingData.isTuto) {
			// The stored time is updated before the panel opens, so the same reward will not
			// reopen on the next reload that day.
			TotalManager.instance.userData.lastAttendanceTime = curTime;
			Instantiate (dailyRewardUI, popupCanvas.transform);
		}else if (attendTime.ToShortDateString () != curTime.ToShortDateString () && TotalManager.instance.settingData.isTuto) {
			TotalManager.instance.userData.lastAttendanceTime2 = curTime;
			Instantiate (attendRewardUI, popupCanvas.transform);
		} else {            
            if(TotalManager.instance.settingData.isTuto)
                CheckNShowMission ();
		}
    }

	/// <summary>
	/// Only the attendance part of the startup check, with the same per-UTC-day rule.
	/// </summary>
	public void CheckNShowAttend(){
		DateTime attendTime = TotalManager.instance.userData.lastAttendanceTime2;
		DateTime curTime = DateTime.UtcNow;

		if (attendTime.ToShortDateString () != curTime.ToShortDateString () && TotalManager.instance.settingData.isTuto) {
			TotalManager.instance.userData.lastAttendanceTime2 = curTime;
			Instantiate (attendRewardUI, popupCanvas.transform);
		} 
	}

    /// <summary>
    /// Opens the mission panel only when CheckNewMission reports something new, while ShowMission
    /// always opens it.
    /// </summary>
    public void CheckNShowMission(){
		if (TotalManager.instance.mission.CheckNewMission()) {			
			Instantiate (PanelMissionUI, popupCanvas.transform);
		}
    }

    public void ShowMission(){
		TotalManager.instance.mission.CheckNewMission();
		Instantiate (PanelMissionUI, popupCanvas.transform);
    }

    public void OnButtonMission(){
        ShowMission();
    }

    public void TimeCheatDetect(){
        GameObject obj = GameObject.Instantiate(prefPopupSmall, popupCanvas.transform);
		CommonPopup popup = obj.GetComponent<CommonPopup> ();
        popup.SetContent("시간 치트가 감지되었습니다.");
    }



	/// <summary>
	/// The in-game panel is active only in PLAY, so every other state also hides the timer, score
	/// bar and item buttons.
	/// </summary>
	public void SetState(STATE _state){
		state = _state;
        if(state == STATE.PLAY)
        {
            PanelInGameUI.SetActive(true);
        }else
        {
            PanelInGameUI.SetActive(false);
        }
	}

    /// <summary>
    /// Counts only normal starts. With curCountAd at 2, a start makes it 3 and 3 % 3 == 0 shows an
    /// interstitial; starts 4 and 5 show none. 2X starts neither count nor show an ad.
    /// </summary>
    public void OnGameStart(bool isRetry=false)
    {
		addedTimeCount = 2;
		// The first ad-balloon delay depends on the selected age; later balloons use
		// Define.AD_BALLOON.
		reserveAdBalloon = Define.FIRST_AD_BALLOON [(int)TotalManager.instance.userData.selectedAge];
		if (!TotalManager.instance.reserve2XMode)
        {
            curCountAd++;
        }
        if (curCountAd % 3 == 0 && !TotalManager.instance.reserve2XMode){
            AdsManager.instance.ShowInterstitialAd();
        }
        
        StartGame (isRetry);
    }

    /// <summary>
    /// Picks the age to play. Once every age is cleared (curAge at MAX), any out-of-range selection
    /// falls back to SPACE_AGE and no points are earned. An earlier age than curAge also earns
    /// nothing. Otherwise the selection is forced to curAge and the game counts for points.
    /// </summary>
    public void StartGame(bool isRetry=false)
    {
		protectADThisGame = false;
        GameService.instance.UnlockAchievement("ACHIEVEMENT_ID_FIRST_GAME");
		if (TotalManager.instance.userData.curAge >= Age.TYPE.MAX) {
            if (TotalManager.instance.userData.selectedAge >= Age.TYPE.MAX)
            {
				TotalManager.instance.userData.selectedAge = Age.TYPE.SPACE_AGE;
            }
			isValidPointGame = false;
		}else if(TotalManager.instance.userData.curAge>TotalManager.instance.userData.selectedAge){
			isValidPointGame = false;
		}else{
			TotalManager.instance.userData.selectedAge = TotalManager.instance.userData.curAge;
			isValidPointGame = true;
		}
		ageManager.SelectAgePage (TotalManager.instance.userData.selectedAge,false);

		// A queued 2X flag becomes active for this game and is consumed.
		if(TotalManager.instance.reserve2XMode){
			is2XMode = true;
			TotalManager.instance.reserve2XMode = false;
		}
        
		ageManager.EnableScroll(false);
        // READY is set before InitBoard; SetSeason then switches to SEASON, and PLAY only comes
        // when the season coroutine has filled the board.
        SetState (STATE.READY);
		BoardManager.Instance.InitBoard();        
        SetSeason(SEASON.SPRING);

        InitRemainTime();
		InitScore();
		// A streak of exactly 1 shows the streak notice, except when this start is a retry.
		if (TotalManager.instance.userData.curStreak == 1 && !isRetry) {
			GameObject obj = GameObject.Instantiate(prefPopupSmall, popupCanvas.transform);
			CommonPopup popup = obj.GetComponent<CommonPopup> ();
			popup.SetContent (TextLocalization.GetLocalText("NOTICE_STREAK_INFO"));
		}

		// On the first game ever, the tutorial panel opens and the tutorial flag is saved, which
		// also enables the daily popups later.
		if (!TotalManager.instance.settingData.isTuto) {
			TotalManager.instance.settingData.isTuto = true;
			TotalManager.instance.settingData.Save ();
			OnButtonInfo ();
		}
    }

    public void ClearSeason(){
        if (season != SEASON.SPRING){            
			SetSeason (season + 1);
            
        }
        else{
            StartCoroutine(Victory ());
        }
    }

	/// <summary>
	/// Runs the win sequence. It removes any ad balloon, then after 1.2 s raises the streak,
	/// unlocks streak achievements at 5, 10, 15, 20, 25 and 30, starts the victory effects and
	/// tweens, and hands off to _EndVictory.
	/// </summary>
	IEnumerator Victory(){
		if (curAdBalloon != null) {
			Destroy (curAdBalloon);
			curAdBalloon = null;
		}
		SetState (STATE.CLEAR);
		yield return new WaitForSeconds (1.2f);
        iTween.MoveTo(pointMark, iTween.Hash("position", posPointOri, "time", 0.5f, "easetype", "easeInQuart"));
		// Asks for an interstitial at a later point; TotalManager reads this flag.
		TotalManager.instance.reserveInterstitial = true;

		TotalManager.instance.userData.curStreak++;
		switch (TotalManager.instance.userData.curStreak)
		{
		case 5:
			GameService.instance.UnlockAchievement ("ACHIEVEMENT_ID_STREAK_5");
			break;
		case 10:
			GameService.instance.UnlockAchievement ("ACHIEVEMENT_ID_STREAK_10");
			break;
		case 15:
			GameService.instance.UnlockAchievement ("ACHIEVEMENT_ID_STREAK_15");
			break;
		case 20:
			GameService.instance.UnlockAchievement ("ACHIEVEMENT_ID_STREAK_20");
			break;
		case 25:
			GameService.instance.UnlockAchievement ("ACHIEVEMENT_ID_STREAK_25");
			break;
		case 30:
			GameService.instance.UnlockAchievement ("ACHIEVEMENT_ID_STREAK_30");
			break;
		}

		if(curSeasonFX!=null)
			Destroy(curSeasonFX);
		curSeasonFX = Instantiate (ptcSeasonFX [4]);

        // iTween calls _UpdateBGColor by name on this object every frame, fading the background to
        // the selected age's bottom colour over 1 s.
        iTween.ValueTo(gameBG.gameObject, iTween.Hash(
                    "from", gameBG.color,
                    "to", bottomBGColor[(int)TotalManager.instance.userData.selectedAge],
                    "onupdate", "_UpdateBGColor",
                    "time", 1f,
                    "onupdatetarget"	, this.gameObject
                ));   

		curSeasonFX.transform.position = new Vector3 (0, 0, 0);
        GameObject city = ageManager.GetSelectedAgeObject();
        iTween.ScaleTo(city, iTween.Hash("scale", new Vector3(0f, 0f, 0f), "time", 1f, "easetype", "easeInBack"));
		imgVictory.SetActive (true);
        iTween.ScaleTo(imgVictory, iTween.Hash("scale", new Vector3(1.2f, 1.2f, 1f), "time", 0.5f, "easetype", "easeOutQuad", "looptype", "pingpong"));
		// -1 is passed instead of a season index.
		BoardManager.Instance.FillBlocksInBoard(-1);
		BoardManager.Instance.ShowVictory ();
		StartCoroutine(_EndVictory ());
		AudioManager.instance.StopBG (false);
		AudioManager.instance.Play ("SOUND_EF_YOUWIN");
	}

	/// <summary>
	/// Shows the skip button after 1.2 s and auto-skips 4 s later if the button is still shown.
	/// </summary>
	IEnumerator _EndVictory(){    
		yield return new WaitForSeconds (1.2f);
		btnVictorySkip.SetActive (true);
		yield return new WaitForSeconds (4f);
		if(btnVictorySkip.activeSelf){            
			StartCoroutine (_SkipEndVictory ());
		}
	}

	/// <summary>
	/// Both the button and the timer path go through _SkipEndVictory. That routine hides the button
	/// first, so whichever runs first stops the other from running a second time.
	/// </summary>
	public void SkipEndVictory(){
		if (btnVictorySkip.activeSelf) {
			AudioManager.instance.StopBG (false);
			StartCoroutine (_SkipEndVictory ());
		}
	}

	/// <summary>
	/// Undoes the victory visuals, restores the city to posOriCity at full scale (0.8 on the
	/// flagged device), then opens the results after the 1 s tween.
	/// </summary>
	IEnumerator _SkipEndVictory(){
		btnVictorySkip.SetActive (false);
		BoardManager.Instance.HideVictory ();
        iTween.Stop(imgVictory);
		imgVictory.SetActive(false);
		imgVictory.transform.localScale = Vector3.one;
		yield return new WaitForSeconds (0.5f);
        float scale = 1f;
        if(isIPhoneX)
        {
           scale = 0.8f;
        }
        GameObject city = ageManager.GetSelectedAgeObject();
        city.transform.position = posOriCity;
        iTween.ScaleTo(city, iTween.Hash("scale", new Vector3(scale, scale, 1f), "time", 1f, "easetype", "easeOutBack"));
        yield return new WaitForSeconds(1f);
		ReadyUpgrade ();
	}

	/// <summary>
	/// Opens the results and upgrade screen. isGamePlayed is true after a win; it is false after a
	/// give-up with points or a free point grant. In that case no bonuses are computed and the
	/// score is handed to the panel as it stands.
	/// </summary>
	private void ReadyUpgrade(bool isGamePlayed=true){        

        imgInGameBG.gameObject.SetActive(false);
        SetState(STATE.READY_UPGRADE);
		if(curSeasonFX!=null)
			Destroy(curSeasonFX);
		ageManager.ageTopic.gameObject.SetActive (true);
        GameObject city = ageManager.GetSelectedAgeObject();
        iTween.ScaleTo(cityBG, iTween.Hash("scale", new Vector3(1.5f, 1.5f, 1.5f), "time", 0.5f, "easetype", "easeOutQuad"));
        iTween.MoveTo(city, iTween.Hash("position", cityPos.transform.position, "time", 0.5f, "easetype", "easeOutQuad"));
        iTween.MoveTo(pointMark, iTween.Hash("position", posPointOri, "time", 0.5f, "easetype", "easeInQuart"));

        float scale = 1f;
        if (isIPhoneX)
            scale = 0.8f;
        iTween.ScaleTo(city, iTween.Hash("scale", new Vector3(scale, scale, 1f), "time", 0.5f, "easetype", "easeOutQuad"));
        if (isValidPointGame) { 
			textVictory.transform.localScale = new Vector3(1f, 0f, 1f);
			textVictory.gameObject.SetActive (true);        
			iTween.ScaleTo (textVictory.gameObject, iTween.Hash ("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBack", "delay", 1.5f));
		}

		GameObject obj = Instantiate(clearUI, popupCanvas.transform);
		_clearView = obj.GetComponent<PanelClear> ();        

		if (isGamePlayed) {
			// Remaining time is floored at 1 s before GetTimeBonus.
			if (remainTimeOri < 1f)
				remainTimeOri = 1f;
            int bonusBNTime = TotalManager.instance.GetTimeBonus((int)remainTimeOri);

			int bonusBNBlock = (int)(curScore * 0.2f);
			// Difficulty 0 doubles the time bonus and difficulty 1 multiplies it by 1.5 with
			// truncation, so 33 becomes 49. Other difficulty values leave it unchanged.
			if (BoardManager.Instance.difficulty == 0)
			{
				bonusBNTime *= 2;
			}
			else if (BoardManager.Instance.difficulty == 1)
			{
				bonusBNTime = (int)(bonusBNTime * 1.5f);
			}
			
			{
				bonusBNBlock = 0;
			}

			// The streak bonus is a multiplier on the base score, truncated. gainFromCurGame sums
			// the base score with all bonuses for the mission point counter.
			int bonusBNStreak = (int)( TotalManager.instance.GetStreakBonus () * curScore);
			gainFromCurGame = curScore + bonusBNTime + bonusBNBlock + bonusBNStreak;
			TotalManager.instance.mission.MissionPoint (gainFromCurGame);
			
			// Only a game in the current unlocked age enters the point calculation mode; others
			// show the no-profit result.
			if (TotalManager.instance.userData.curAge == TotalManager.instance.userData.selectedAge)
            {
				_clearView.SetMode (PanelClear.MODE.READY_CALC);
            }else
            {
                _clearView.SetMode(PanelClear.MODE.NO_PROFIT_GAME_CLEAR);
            }
			// One stored double-point charge is used up and saved here, whether or not the panel
			// later applies it.
			bool useDP = false;
			if (TotalManager.instance.userData.cntDoublePoint > 0)
            {
				useDP = true;
				TotalManager.instance.userData.cntDoublePoint--;                
				TotalManager.instance.userData.Save ();
			}
			_clearView.SetScore (curScore, bonusBNTime, bonusBNBlock, bonusBNStreak, TotalManager.instance.userData.curStreak, useDP);            
            TotalManager.instance.mission.MissionWins();
			TotalManager.instance.mission.MissionStreak (true);
			TotalManager.instance.mission.MissionTimeAttack ();
            TotalManager.instance.mission.Save();
		} else {
			int result = curScore;
			// For a valid point game the score is zeroed here and its value passed to
			// ShowBonusScore.
			if(isValidPointGame){
				InitScore ();
				_clearView.ShowBonusScore (result);
			}else{
				_clearView.SetMode(PanelClear.MODE.NO_PROFIT_GAME_CLEAR);
				_clearView.SetScore (curScore, 0, 0, 0, 0, false);
			}
			TotalManager.instance.mission.MissionPoint (result);
            TotalManager.instance.mission.Save();
		}
	}

	/// <summary>
	/// The state guard ignores repeat presses while a calculation is running. The callback is
	/// subscribed before UpgradeAge so its result is not missed. The score UpgradeAge reports as
	/// used is then subtracted with the animated counter.
	/// </summary>
	private void AddPointToLandMark(){
		if (state != STATE.READY_UPGRADE)
			return;
		
		SetState (STATE.POINT_CALCULATE);

		Age.ActionUpgrade += CB_CheckUpgrade;
		int useScore = ageManager.UpgradeAge (curScore);
		AddScore (-useScore);
	}

	/// <summary>
	/// Unsubscribes first so one press gets one callback. It applies the upgrade result to the
	/// saved progress, saves, and starts the matching end animation.
	/// </summary>
	private void CB_CheckUpgrade(Age.UPGRADE result){
		Age.ActionUpgrade -= CB_CheckUpgrade;

		switch (result) {
		case Age.UPGRADE.NORMAL:
			break;
		case Age.UPGRADE.LANDMARK_UP:
			// The review request is queued when the Stone Age landmark index is 3 before the
			// increment, unless a review was already given.
			if(TotalManager.instance.userData.curAge==Age.TYPE.STONE_AGE && TotalManager.instance.userData.curLandmark==3 && !TotalManager.instance.settingData.isReview)
				TotalManager.instance.reserveReview = true;
			TotalManager.instance.userData.curLandmark++;
			TotalManager.instance.userData.curLandmarkPoint = 0;
			ageManager.ReInitAges ();
            ageManager.UpdateTopic ();
			// With no points left, the result is treated as NORMAL so the panel ends. Otherwise
			// the state goes back to READY_UPGRADE so OnGainPoint can spend the rest.
			if (curScore == 0) {
				result = Age.UPGRADE.NORMAL;
			} else {
				SetState (STATE.READY_UPGRADE);
			}
			break;
		case Age.UPGRADE.AGE_UP:
			if(!TotalManager.instance.settingData.isReview)
				TotalManager.instance.reserveReview = true;
			TotalManager.instance.userData.curAge += 1;
			TotalManager.instance.userData.curLandmark = 0;
			TotalManager.instance.userData.curLandmarkPoint = 0;
			string eventToken = string.Empty;
			// Each reached age maps to a tracking event token, and some also unlock an
			// achievement. An age with no token set sends no event.
			switch (TotalManager.instance.userData.curAge) {
			case Age.TYPE.STONE_AGE:
				break;
			case Age.TYPE.MIDDLE_AGE:
				GameService.instance.UnlockAchievement ("ACHIEVEMENT_ID_MIDDLE_AGE");
				eventToken = "ADJUST_EVENT_TOKEN_MIDDLE_AGE";
				break;
			case Age.TYPE.INDUSTRIAL_AGE:
				GameService.instance.UnlockAchievement ("ACHIEVEMENT_ID_INDUSTRIAL_AGE");
				eventToken = "ADJUST_EVENT_TOKEN_INDUSTRIAL_AGE";
				break;
			case Age.TYPE.GLOBAL_AGE:
				eventToken = "ADJUST_EVENT_TOKEN_GLOBAL_AGE";
				break;
			case Age.TYPE.RELAXATION_AGE:
				GameService.instance.UnlockAchievement ("ACHIEVEMENT_ID_RELAXATION_AGE");
				eventToken = "ADJUST_EVENT_TOKEN_RELAXATION_AGE";
				break;
			case Age.TYPE.MAX:
				eventToken = "ADJUST_EVENT_TOKEN_ALL_AGES";
				break;
			}
			if (eventToken.CompareTo (string.Empty) != 0) {
				com.adjust.sdk.AdjustEvent _event = new com.adjust.sdk.AdjustEvent (eventToken);
				com.adjust.sdk.Adjust.trackEvent (_event);
			}
			// Points left over are dropped on an age change.
			curScore = 0;            
			lbScore.text = "0";
			break;
		case Age.UPGRADE.CONTENTS_END:
			TotalManager.instance.userData.curAge += 1;
			TotalManager.instance.userData.curLandmark = 0;
			TotalManager.instance.userData.curLandmarkPoint = 0;
			curScore = 0;
			lbScore.text = "0";
			break;
		}
		TotalManager.instance.userData.Save ();
		StartCoroutine (_OnEndUpGrade (result));
	}

	/// <summary>
	/// Waits 0.5 s, rebuilds the age views, then sets the panel mode for the result. An age-up
	/// waits another 4 s for the clear effect and 4 s more before OPEN_NEXT_AGE, so about 8.5 s in
	/// all.
	/// </summary>
	IEnumerator _OnEndUpGrade(Age.UPGRADE result){
		yield return new WaitForSeconds (0.5f);
		ageManager.ReInitAges ();

		switch (result) {
		case Age.UPGRADE.NORMAL:
			_clearView.SetMode (PanelClear.MODE.END);
			break;
		case Age.UPGRADE.LANDMARK_UP:
			ageManager.SetExpBalloon ();
			_clearView.SetMode (PanelClear.MODE.READY_CALC);
			break;
		case Age.UPGRADE.AGE_UP:            
			yield return new WaitForSeconds (4f);
			ageManager.ClearAge ();            
			if(curSeasonFX!=null)
				Destroy(curSeasonFX);            
            curSeasonFX = Instantiate (ptcSeasonFX [4]);
			curSeasonFX.transform.position = new Vector3 (0, 0, 0);

			textVictory.gameObject.SetActive (false);
			yield return new WaitForSeconds (4f);
			_clearView.SetMode (PanelClear.MODE.OPEN_NEXT_AGE);
			break;
		case Age.UPGRADE.CONTENTS_END:
			ageManager.ClearAge ();
			if(curSeasonFX!=null)
				Destroy(curSeasonFX);
            curSeasonFX = Instantiate (ptcSeasonFX [4]);
			curSeasonFX.transform.position = new Vector3 (0, 0, 0);

			textVictory.gameObject.SetActive (false);
			yield return new WaitForSeconds (4f);
			_clearView.SetMode (PanelClear.MODE.CONTENT_END);
			break;
		}
	}

	public void OnButtonNextAge(){
		StartCoroutine (_OnButtonNextAge ());
	}

	/// <summary>
	/// The 2 s wait lets the next-age opening play before the panel offers the next game.
	/// </summary>
	IEnumerator _OnButtonNextAge(){
		ageManager.OpenNextAge ();
		ageManager.SetExpBalloon ();
		yield return new WaitForSeconds (2f);
		_clearView.SetMode (PanelClear.MODE.READY_NEXT_GAME);
	}

	/// <summary>
	/// Leaving PLAY stops the LateUpdate countdown, so this runs once when the timer hits zero.
	/// </summary>
	private void GameOver(){
		SetState (STATE.GAMEOVER);
		Instantiate (gameoverUI,UICanvasOver.transform);
	}

	/// <summary>
	/// Resets the streak, records the streak loss in the missions, saves both, and then takes the
	/// give-up path.
	/// </summary>
	IEnumerator _GameOver (){
		yield return new WaitForSeconds (1f);
		TotalManager.instance.userData.curStreak = 0;
		TotalManager.instance.mission.MissionStreak (false);
		TotalManager.instance.mission.Save ();
		TotalManager.instance.userData.Save ();
		PlayManager.Instance.GiveUpGame ();
	}
	public void ContinueGame(){
        AddContinueTime();
	}

	/// <summary>
	/// iTween-style update callback that sets the city background height to the tweened value.
	/// </summary>
	public void _UpdateCityBG(float _val){
		RectTransform rt = cityBG.GetComponent<RectTransform> ();
		rt.sizeDelta = new Vector2 (0, _val);
	}

	/// <summary>
	/// SEASON stops the timer and item use while _SetSeason moves the city out and refills the
	/// board.
	/// </summary>
	public void SetSeason(SEASON _season){        
        SetState(STATE.SEASON);
		season = _season;        
        StartCoroutine(_SetSeason(_season));        
	}

    /// <summary>
    /// After 1 s it starts the board fill, which sets PLAY about 2 s later. At the same moment it
    /// swaps the background, shrinks the city to 0.4 scale at the in-game spot and moves the point
    /// mark. The city and mark positions are saved first so the results screen can restore them.
    /// </summary>
    IEnumerator _SetSeason(SEASON _season)
    {
        yield return new WaitForSeconds(1f);
        int _seasonIndex = (int)_season;        
		StartCoroutine(_FillBlocksInBoard(_seasonIndex));
		// The season particle effect is created only when the background effects setting is on.
		if (TotalManager.instance.settingData.isBGFX) {
			if (curSeasonFX != null)
				Destroy (curSeasonFX);
			curSeasonFX = Instantiate (ptcSeasonFX [_seasonIndex]);
        }
        imgInGameBG.sprite = sprInGameBG[(int)TotalManager.instance.userData.selectedAge];
        imgInGameBG.gameObject.SetActive(true);
        GameObject city = ageManager.GetSelectedAgeObject();
        posOriCity = city.transform.position;
        iTween.ScaleTo(city, iTween.Hash("scale", new Vector3(0.4f, 0.4f, 1f), "time", 1f, "easetype", "easeInBack"));
        iTween.MoveTo(city, iTween.Hash("position", posInGameCity.position, "time", 1f, "easetype", "easeInQuart"));
        posPointOri = pointMark.transform.position;        
        pointMark.transform.position = posPointInGame.position;
        cityTopicInGame.text = ageManager.ageTopic.text;
        ageManager.ageTopic.gameObject.SetActive(false);
        
		FillGameBG();
	}

	/// <summary>
	/// Collapses the city background vertically over 1 s; ReadyUpgrade scales it back up to 1.5.
	/// </summary>
	public void FillGameBG(){
        iTween.ScaleTo(cityBG, iTween.Hash("scale", new Vector3(1f, 0f, 1f), "time", 1f, "easetype", "easeInQuart"));
	}

	public void _UpdateFillGameBG(float newValue){
	}

	/// <summary>
	/// Keeps the UI image and the shared material's _BottomColor in step, so the fade affects both.
	/// </summary>
	public void _UpdateBGColor(Color newValue){
		gameBG.color = newValue;
		matBG.SetColor ("_BottomColor", newValue);
    }

	public void InitScore(){
		curScore = viewScore = 0;
		lbScore.text = "0";
	}

	/// <summary>
	/// Negative values are allowed, as AddPointToLandMark does. The tween starts from viewScore, so
	/// a new change picks up smoothly from what is currently shown.
	/// </summary>
	public void AddScore(int _value){
		curScore += _value;
		iTween.ValueTo (this.gameObject, iTween.Hash("from", viewScore, "to", curScore,"time", 0.5f, "onupdate", "_UpdateScore", "onupdatetarget"	, this.gameObject));
	}

	/// <summary>
	/// iTween calls this by name. The format rounds and groups thousands, so 12345.6 shows as
	/// "12,346".
	/// </summary>
	public void _UpdateScore(float newValue){
		viewScore = (int)newValue;
		lbScore.text = string.Format ("{0:#,##0}", newValue);
	}

	/// <summary>
	/// The bar's full length comes from the per-difficulty table indexed by
	/// BoardManager.difficulty, and the game starts with a full bar.
	/// </summary>
	public void InitRemainTime(){
        remainTimeMax = Define.MAX_REMAIN_TIME [BoardManager.Instance.difficulty];
		remainTimeOri = remainTimeMax;
		remainTimeView = (int)remainTimeOri;

		remainTimeBar.fillAmount = 1f;
	}

    /// <summary>
    /// Pops the time-up badge in over 0.5 s and shrinks it away after 2 s. It stops earlier tweens
    /// first so quick repeats restart cleanly.
    /// </summary>
    public void AddTimeBlockBonus(float _value)
    {
        iTween.Stop(imgTimeUp);
        imgTimeUp.transform.localScale = new Vector3(0, 0, 1);
        imgTimeUp.SetActive(true);

        iTween.ScaleTo(imgTimeUp, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBack"));
        iTween.ScaleTo(imgTimeUp, iTween.Hash("scale", Vector3.zero, "time", 0.5f, "delay", 2f));
        
        AddTimeBonus (_value);
    }

	/// <summary>
	/// Also used with negative values as the per-frame countdown. The result is clamped to the
	/// bar's length, and dropping below zero ends the game.
	/// </summary>
	public void AddTimeBonus(float _value){
		remainTimeOri += _value;
		if (remainTimeOri > remainTimeMax) {
			remainTimeOri = remainTimeMax;
		}else if(remainTimeOri < 0f){
			remainTimeOri = 0f;
			GameOver ();
		}

		// The alarm switches on at a tenth of the bar and off again above it. With a 60 s bar it
		// starts at 6 s, and a time bonus that lifts the time past 6 s stops it and resets its
		// tint.
		if(!isAlarm && remainTimeOri <= remainTimeMax / 10f){			
			isAlarm = true;
			alarm.GetComponent<Animator> ().SetBool ("alarm", true);
		} else if(isAlarm && remainTimeOri > remainTimeMax / 10f){							
			isAlarm = false;
			alarm.GetComponent<Animator> ().SetBool ("alarm", false);
			alarm.GetComponent<Image> ().color = new Color(0, 0, 0, 0.25f);
		}
		
		
	}

	/// <summary>
	/// Continuing replaces the bar length with CONTINUE_TIME, so the refill fills the whole bar.
	/// </summary>
	public void AddContinueTime(){
		remainTimeMax = Define.CONTINUE_TIME;
        AddTimeBonus(Define.CONTINUE_TIME);
        // The alarm is a child of the in-game panel, which is hidden in any state other than PLAY.
        // It is moved to the main canvas during the refill so it stays visible, then moved back
        // once PLAY shows the panel again.
        alarm.transform.SetParent(UICanvas.transform);
        StartCoroutine(_AddContinueTime());
	}

    IEnumerator _AddContinueTime()
    {
        yield return new WaitForEndOfFrame();
        // Animates the bar and label from 0 up to CONTINUE_TIME over 1 s through _UpdateTimeBar.
        iTween.ValueTo(this.gameObject, iTween.Hash("from", 0, "to", Define.CONTINUE_TIME, "time", 1f, "onupdate", "_UpdateTimeBar", "onupdatetarget", this.gameObject));
        yield return new WaitForSeconds(1.2f);
        alarm.transform.SetParent(PanelInGameUI.transform);
        SetState(STATE.PLAY);
    }

	public void _UpdateTimeBar(float amount){
		remainTimeBar.fillAmount = amount / Define.CONTINUE_TIME;
		remainText.text = (int)amount + "\"";
	}

    /// <summary>
    /// Only updates during PLAY. The bar uses one colour above 70% full, a second above 30%, and a
    /// third below that.
    /// </summary>
    public void UpdateRemainTime()
    {
		if (state != STATE.PLAY)
			return;
		remainTimeBar.fillAmount = remainTimeOri / remainTimeMax;
		if (remainTimeBar.fillAmount > 0.7f) {
			remainTimeBar.color = new Color32 (43, 222, 64, 255);
		} else if (remainTimeBar.fillAmount > 0.3f) {
			remainTimeBar.color = new Color32 (255, 180, 0, 255);
		} else {
			remainTimeBar.color = new Color32 (255, 101, 60, 255);
		}
		if ((int)remainTimeOri != remainTimeView) {
			remainTimeView = (int)remainTimeOri;
			remainText.text = remainTimeView+"\"";
		}
    }

	/// <summary>
	/// Time drains here only in PLAY, so pausing, seasons, popups that change state and the results
	/// screen all stop the clock.
	/// </summary>
	public void LateUpdate(){

		if (state == STATE.PLAY) {
			AddTimeBonus (-Time.deltaTime);
			UpdateRemainTime ();
		}
	}

    /// <summary>
    /// Waits 1 s, fills the board with the layout for this season index, then waits 1 s more before
    /// play starts. The point mark shows only in games that earn points.
    /// </summary>
    IEnumerator _FillBlocksInBoard(int prefBoardDataIndex)
    {
        yield return new WaitForSeconds(1f);
        
        BoardManager.Instance.FillBlocksInBoard(prefBoardDataIndex);

        yield return new WaitForSeconds(1f);
		SetState (STATE.PLAY);
		if(!isValidPointGame)
			pointMark.SetActive(false);
		else{
            pointMark.SetActive (true);
		}

        
    }

	/// <summary>
	/// Hides any ad balloon while paused; OnResumeGame shows it again.
	/// </summary>
	public void OnPause(){
		SetState (STATE.PAUSE);
		PanelPauseUI.SetActive (true);
		if (curAdBalloon != null) {
			curAdBalloon.SetActive (false);
		}
	}

	public void OnResumeGame(){
		if (curAdBalloon != null) {
			curAdBalloon.SetActive (true);
		}
		SetState (STATE.PLAY);
	}

	/// <summary>
	/// Both reload the scene, which resets everything this component holds except the static
	/// fields.
	/// </summary>
	public void OnRestart(){    
        SceneManager.LoadScene("SceneGame");		
	}

    public void OnNewGame(){
        SceneManager.LoadScene("SceneGame");		
    }

	public void OnGainPoint(){
		AddPointToLandMark ();
	}

	public void OnButtonLike(){
		// Opening an external page makes the app lose focus. This flag stops the focus-return
		// interstitial once.
		protectADThisTurn = true;
		Application.OpenURL ("https://www.facebook.com/ExampleGameStudio/?ref=settings");
	}

	public void OnButtonReview(){
		TotalManager.instance.settingData.isReview = true;
		TotalManager.instance.settingData.Save ();
		protectADThisTurn = true;
		Application.OpenURL ("https://play.google.com/store/apps/details?id=com.example.mahjongcitybuilder");
	}

	/// <summary>
	/// The ad flow saves the current state and sets WAIT, which stops the timer while the ad runs.
	/// </summary>
	public void OnButtonTimeBonusMode(){
		GameObject obj = Instantiate (prefPopupAddTimeMode, popupCanvas.transform);
		CommonPopup popup = obj.GetComponent<CommonPopup> ();
		popup.SetAction (delegate() {
			stateBeforeTimeBonus = state;
			SetState (STATE.WAIT);
			StartWithTimeBonus ();
		}, true);
	}

	/// <summary>
	/// Without network access or a ready rewarded ad, it restores the saved state and shows a
	/// notice. The reward callback is cleared before subscribing, so only this handler reacts to
	/// the ad result.
	/// </summary>
	public void StartWithTimeBonus(){
		if (!TotalManager.instance.isNetwork ()) {
			SetState (stateBeforeTimeBonus);
			Instance.ShowPopup (TextLocalization.GetLocalText ("CHECK_NETWORK"));
			return;
		}

		if(AdsManager.instance.ReadyRewardAd()){
			AdsManager.onRewardAds = null;
			AdsManager.onRewardAds += (bool _result) => {
				if(_result){
					// A watched ad ends this game and reloads into a retried 2X game; a cancelled
					// ad returns to the state the button was pressed in.
					TotalManager.instance.reserve2XMode = true;
					TotalManager.instance.reserveRetry = true;
					GiveUpGame();
				}else{
					SetState (stateBeforeTimeBonus);
				}
			};
			AdsManager.instance.ShowRewardedAd ("ADJUST_EVENT_TOKEN_TIME_BONUS");
		}else{
			SetState (stateBeforeTimeBonus);
			instance.ShowPopup (TextLocalization.GetLocalText ("NO_ADS"));
		}
	}

	public void OnQuit(){
	}

    /// <summary>
    /// Blocks item use for 1 s after each use, so quick taps cannot use two items at once.
    /// </summary>
    IEnumerator _WaitItem()
    {
        nowUsingItem = true;
        yield return new WaitForSeconds(1f);
        nowUsingItem = false;
    }

    /// <summary>
    /// The guard order matters: items are only used during PLAY and not on the last block. With
    /// none left the shop opens, even during the 1 s lockout. A use then takes one item, shuffles
    /// the board, refreshes the labels and saves.
    /// </summary>
    public void OnShuffleBlocks()
    {
        if(state != PlayManager.STATE.PLAY || BoardManager.Instance.isLastBlock)
            return;

        if (TotalManager.instance.userData.items[(int)UserData.ITEM.SHUFFLE] <= 0)
		{
            Instantiate(prefPanelShop, popupCanvas.transform);
			return;
		}
        if (nowUsingItem)
            return;
        StartCoroutine(_WaitItem());
		TotalManager.instance.userData.items[(int)UserData.ITEM.SHUFFLE] -= 1;        
		BoardManager.Instance.ShuffleBlocks();				
        UpdateItem();
        TotalManager.instance.userData.Save();
    }

    /// <summary>
    /// Same flow as the shuffle item, but with no last-block check.
    /// </summary>
    public void OnMagicChain()
    {
        if (state != PlayManager.STATE.PLAY)
            return;
        if (TotalManager.instance.userData.items[(int)UserData.ITEM.MAGIC] <= 0)
        {
            Instantiate(prefPanelShop, popupCanvas.transform);
            return;
        }
        if (nowUsingItem)
            return;
        StartCoroutine(_WaitItem());
        TotalManager.instance.userData.items[(int)UserData.ITEM.MAGIC] -= 1;
        BoardManager.Instance.MagicChain();
        UpdateItem();
        TotalManager.instance.userData.Save();
    }

    /// <summary>
    /// Also refuses while a hint is already shown. nowHint is set here and is not cleared anywhere
    /// in this class.
    /// </summary>
    public void OnHint()
    {
        if (state != PlayManager.STATE.PLAY || nowHint || BoardManager.Instance.isLastBlock)
        {
            return;
        }
		if (TotalManager.instance.userData.items[(int)UserData.ITEM.HINT] <= 0)
        {
            Instantiate(prefPanelShop, popupCanvas.transform);
            return;
        }
        if (nowUsingItem)
            return;
        StartCoroutine(_WaitItem());
        nowHint = true;
		TotalManager.instance.userData.items[(int)UserData.ITEM.HINT] -= 1;        
		BoardManager.Instance.Hint();		
        UpdateItem();
        TotalManager.instance.userData.Save();
    }

	public void OnLandMarkUpgrade(){
		SetState (STATE.LANDMARK_UPGRADE);
		_clearView.LandMarkCompleted (TotalManager.instance.userData.curAge, TotalManager.instance.userData.curLandmark);
		
		ageManager.BuildLandMark ();
	}

    /// <summary>
    /// Changes only the saved selection and refreshes the age info; StartGame decides later whether
    /// points can be earned.
    /// </summary>
    public void SelectAge(Age.TYPE age)
    {
        TotalManager.instance.userData.selectedAge = age;
        ageManager.ReInfoAge(true);
    }

	public void OnButtonSetting(){
		Instantiate (settingUI, popupCanvas.transform);
	}


	/// <summary>
	/// Asks for confirmation, then checks the network, then subscribes the result callback before
	/// the purchase starts.
	/// </summary>
	public void BuyNoAds(){
		CommonPopup popup = Instance.ShowPopup (TextLocalization.GetLocalText("ASK_BUY_NO_ADS"));
		popup.SetAction (delegate() {
			if (!TotalManager.instance.isNetwork ()) {
				Instance.ShowPopup (TextLocalization.GetLocalText ("CHECK_NETWORK"));
				return;
			}
			IAPManager.OnPurchaseResult += CB_BuyNoAds;
			IAPManager.instance.Purchase (PanelShop.productID[7]);	
		},true);
	}

	/// <summary>
	/// Unsubscribes so each purchase gets one result. A success saves noAds and offers a reload so
	/// Start and AdsOffset rebuild the layout.
	/// </summary>
	public void CB_BuyNoAds(bool isSucc){
		IAPManager.OnPurchaseResult -= CB_BuyNoAds;
		if (isSucc) {
			TotalManager.instance.userData.noAds = true;
			TotalManager.instance.userData.Save ();
			CommonPopup popup = Instance.ShowPopup (TextLocalization.GetLocalText("BUY_SUCC"));
			popup.SetAction (delegate() {
				SceneManager.LoadScene ("SceneGame");
			}, false);
		} else {
			Instance.ShowPopup (TextLocalization.GetLocalText("BUY_CANCEL"));
		}
	}

	public void DailyBonus(int point){		
		NoGameBonus (point);
	}

    /// <summary>
    /// A watched rewarded ad grants the points through NoGameBonus and sets timeAdsOpen 30 min
    /// ahead. The handler list is cleared first so only this reward runs.
    /// </summary>
    public void OnButtonGetPoint(int point=4000){
        if (AdsManager.instance.ReadyRewardAd()){
            AdsManager.onRewardAds = null;
            AdsManager.onRewardAds += (bool _result) => {
                if (_result)
                {                    
                    NoGameBonus(point);
					TotalManager.instance.settingData.timeAdsOpen = DateTime.UtcNow + new TimeSpan (0, 30, 0);
					TotalManager.instance.settingData.Save ();
                }
            };
            AdsManager.instance.ShowRewardedAd ("ADJUST_EVENT_TOKEN_GET_POINT");
        }else{
            instance.ShowPopup (TextLocalization.GetLocalText("NO_ADS"));
        }
    }    

	/// <summary>
	/// With points earned, it drops the balloon, clears the board and opens the results with no
	/// bonuses. With zero points it just reloads the scene.
	/// </summary>
	public void GiveUpGame(){
		BoardManager.Instance.cursorF.SetActive (false);
		BoardManager.Instance.cursorS.SetActive (false);
		if (curScore > 0) {
			if (curAdBalloon != null) {
				Destroy (curAdBalloon);
				curAdBalloon = null;
			}
			BoardManager.Instance.ClearBoard ();
			PanelMenuUI.SetActive (false);

			ReadyUpgrade (false);
		} else {
			OnNewGame ();
		}
	}

	/// <summary>
	/// Gives points with no game played. It does nothing once every age is cleared. Otherwise it
	/// switches to the current age, saves the city position for the later restore, and opens the
	/// upgrade screen as a valid point game.
	/// </summary>
	public void NoGameBonus(int point){
		if (TotalManager.instance.userData.curAge == Age.TYPE.MAX) {
			return;
		}
		curScore = point;
        GameObject city = ageManager.GetSelectedAgeObject();
        posOriCity = city.transform.position;
        TotalManager.instance.userData.selectedAge = TotalManager.instance.userData.curAge;
		PanelMenuUI.SetActive (false);
		ageManager.SelectAgePage (TotalManager.instance.userData.selectedAge,false);        
		ageManager.EnableScroll(false);
		isValidPointGame = true;
		ReadyUpgrade (false);
	}


	public void OnButtonInfo(){
		Instantiate (PanelTuto, popupCanvas.transform);
	}

	public void OnButtonShop(){
		Instantiate (prefPanelShop, popupCanvas.transform);
	}

	/// <summary>
	/// Marks a popup as open, then puts a small popup on the popup canvas. A null string keeps the
	/// prefab's own text.
	/// </summary>
	public CommonPopup ShowPopup(string str=null){
		Instance.isSettingOnPopup = true;
		GameObject obj = Instantiate(prefPopupSmall, popupCanvas.transform);
		CommonPopup popup = obj.GetComponent<CommonPopup> ();
		if (str != null) {
			popup.SetContent (str);
		}
		return popup;
	}

	public void ShowAchievement(){
		protectADThisTurn = true;
		EFDebug.Log ("ShowAchievement()");
		GameService.instance.ShowAchievement ();
	}

	public void ShowLeaderBoard(){
		protectADThisTurn = true;
		EFDebug.Log ("ShowLeaderBoard()");
		GameService.instance.ShowLeaderBoard ();
	}
		
	/// <summary>
	/// When the app gains focus, an interstitial shows in menu, ready, play or pause states unless
	/// a protect flag is set. The per-turn flag is then cleared on every focus gain, so it only
	/// covers one return from an external screen.
	/// </summary>
	public void OnApplicationFocus(bool focus){
		if (focus && !protectADThisGame && !protectADThisTurn)
        {
			if(state==STATE.PLAY || state==STATE.PAUSE || state==STATE.NO_PLAY || state==STATE.READY)
            {
				EFDebug.Log("OnApplicationFocus ShowInterstitialAd: "+focus);
                AdsManager.instance.ShowInterstitialAd();
            }
		}
		if (focus) {
			protectADThisTurn = false;
		}
	}

	public void ShowQuitPopup(){
		CommonPopup popup = Instance.ShowPopup(TextLocalization.GetLocalText("ASK_QUIT"));
		popup.SetAction (delegate() {
			Application.Quit ();
		},true);
	}

	/// <summary>
	/// Escape asks to quit only on the menu with no popup, loading or settings open. During play
	/// without a popup it pauses.
	/// </summary>
	void Update(){
		if (Input.GetKeyDown (KeyCode.Escape)) {
			if(state==STATE.NO_PLAY && !isPopup && !isLoading && !isSettingPopup)
			{
				ShowQuitPopup ();
			}else if(state==STATE.PLAY && !isPopup)
			{
				OnPause ();	
			}
		}

		// When the countdown runs out it restarts at Define.AD_BALLOON and creates a balloon.
		if (state == STATE.PLAY && !isPopup) {
			reserveAdBalloon -= Time.deltaTime;
			if (reserveAdBalloon <= 0) {
				reserveAdBalloon = Define.AD_BALLOON;
				CreateAdBalloon ();
			}
		}
	}

	/// <summary>
	/// Random.Range with int bounds excludes 20, so the gold balloon comes up 1 time in 20. Any
	/// earlier balloon is destroyed so only one exists.
	/// </summary>
	public void CreateAdBalloon(){
		int ran = UnityEngine.Random.Range (0, 20);
		if (curAdBalloon != null) {
			Destroy (curAdBalloon);
			curAdBalloon = null;
		}
		if (ran == 0) {
			curAdBalloon = Instantiate (prefAdBalloonGold, UICanvasOver.transform);
		} else {
			curAdBalloon = Instantiate (prefAdBalloon, UICanvasOver.transform);
		}
		// Moving the balloon to the first child slot draws it behind the other UI on the overlay
		// canvas.
		curAdBalloon.transform.SetAsFirstSibling ();
	}

    public void Share() {
        StartCoroutine(_Share());
    }

    /// <summary>
    /// Captures a strip whose size scales with a reference height of 1400. At a 1400 px tall screen
    /// the margin is 100 and the strip is 675, so startY is 1400 - 100 - 675 = 625. Without ads the
    /// strip grows to 775 and the margin is not subtracted, so startY is again 625 and the capture
    /// reaches the top edge.
    /// </summary>
    IEnumerator _Share()
    {        
        bool noAds = TotalManager.instance.userData.noAds;
        int bannerMargin = (int)(100 * ((float)Screen.height / 1400));
        int rectHeight = (int)(675 * ((float)Screen.height / 1400));
        if (noAds)
            rectHeight += bannerMargin;

        int startY = Screen.height - (noAds ? 0 : bannerMargin) - rectHeight;
        

        Texture2D Screenshot = new Texture2D(Screen.width, rectHeight, TextureFormat.RGB24, false);

        // ReadPixels must run after rendering has finished for the frame, so the camera is
        // rendered once and the pixels are read after the wait.
        yield return new WaitForEndOfFrame();
		shareCamera3.enabled = true;
		shareCamera3.Render();
		shareCamera3.enabled = false;
        Screenshot.ReadPixels(new Rect(0, startY, Screen.width, rectHeight), 0, 0);        
        Screenshot.Apply();
        yield return new WaitForEndOfFrame();
        UM_ShareUtility.ShareMedia("Mahjong City Builder", "Mahjong City Builder", Screenshot);
        // The texture is destroyed after the share call to free its memory.
        Destroy (Screenshot);
    }

    public void ShowCheat()
    {
        Instantiate(cheatMenu, popupCanvas.transform);
    }
}
