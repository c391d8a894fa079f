/*
 * Runs one era's city panel. Init and SetLevel work out how many landmarks are built from the
 * saved current era, landmark index and points, then set up each LandMarkNode from the shared
 * landmark table. UpgradeAge adds points to the landmark at the current level, capped at what it
 * still needs, and flies point markers to the exp balloon. After 2.5 seconds CheckUpgradeEnd
 * either raises ActionUpgrade with NORMAL or turns on the balloon button. BuildLandMark dims the
 * city, subscribes BuildLandMarkEnded to ActionUpgrade and hands that delegate to the node's
 * Build; BuildLandMarkEnded unsubscribes and fades the colour back.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

public class Age : MonoBehaviour {

	
	/// <summary>
	/// Static, so one event is shared by every Age instance; it starts as an empty delegate rather
	/// than null.
	/// </summary>
	public static event Action<UPGRADE> ActionUpgrade = delegate {};
	/// <summary>
	/// Values double as indices into the first dimension of the landmark table; MAX is the era
	/// count, not a real era.
	/// </summary>
	public enum TYPE
	{
        STONE_AGE = 0,
        MIDDLE_AGE,
        INDUSTRIAL_AGE,
        GLOBAL_AGE,
        RELAXATION_AGE,
        SPACE_AGE,
		MAX,
	}


	public enum UPGRADE
	{
		NORMAL ,
		LANDMARK_UP,
		AGE_UP,
		CONTENTS_END

	}

	public TYPE age;
	public GameObject[] landMarks;

	public GameObject expBalloon;
	/// <summary>
	/// Index of the landmark now being built, which is also how many landmarks are already built in
	/// this era.
	/// </summary>
	private int level;

	private int expForCurLandMark;
	private int needForCurLandMark;

	public Text txetNameLocked;
	public GameObject city;

	public string nameTag;
	void Start () {

		txetNameLocked.text = TextLocalization.GetLocalText (nameTag);
        Init();
        if (PlayManager.Instance.isIPhoneX)
        {
            gameObject.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        }
	}

	public void Init()
	{
		// Eras up to and including the saved current era are unlocked and show their city; later
		// eras show only the locked name.
		if (age <= TotalManager.instance.userData.curAge)
		{
			txetNameLocked.gameObject.SetActive (false);
			city.SetActive (true);
		}
		else
		{
			txetNameLocked.gameObject.SetActive (true);
			city.SetActive (false);
		}

		SetLevel ();
		for (int i = 0; i < landMarks.Length; i++)
		{
			LandMarkNode node = landMarks[i].GetComponent<LandMarkNode> ();

			node.age = age;
			node.level = i;
			node.nameTag = TotalManager.instance.landMarks[(int)node.age, node.level].nameTag;
			node.needExp = TotalManager.instance.landMarks[(int)node.age,node.level].needExp;

			// Example: with level 3, nodes 0 to 2 are built, shown and full, node 3 gets the saved
			// points, and nodes 4 onward get zero; nodes 3 onward are hidden.
			if (level > i) {
				node.isBuild = true;
				landMarks [i].SetActive (true);
				node.curExp = node.needExp;
			} else {
				if (level == i) {
					node.curExp = expForCurLandMark;
				} else {
					node.curExp = 0;
				}
					
				node.isBuild = false;
				landMarks [i].SetActive (false);
			}
		}
	}

	public void SetLevel(){

		Age.TYPE curAge = TotalManager.instance.userData.curAge;

		// A finished era counts all Define.LEN_LANDMARK landmarks and a locked one counts none;
		// only the current era reads saved progress and fills the two exp fields.
		if (curAge > age) {
			level = Define.LEN_LANDMARK;
		}
		else if (curAge < age){
			level = 0;
		}
		else {
			level = TotalManager.instance.userData.curLandmark;
			expForCurLandMark = TotalManager.instance.userData.curLandmarkPoint;
			needForCurLandMark = TotalManager.instance.landMarks [(int)age, level].needExp;
		}
	}

	/// <summary>
	/// Returns the points actually applied. Example: need 100, have 90, _exp 25, so addExp is 10
	/// and 10 is returned.
	/// </summary>
	public int UpgradeAge(int _exp)
	{
		LandMarkNode landMark = landMarks [level].GetComponent<LandMarkNode> ();
		int needExp = landMark.needExp;
		int curExp = landMark.curExp;
		int addExp = _exp;

		if (curExp + _exp > needExp) {
			addExp = needExp - curExp;
		}

		landMark.curExp += addExp;


		// Receives the points from before the add, so the balloon can animate from the old fill to
		// the new one.
		expBalloon.GetComponent<ExpBalloon> ().AddPercent (curExp,addExp,needExp);

		Transform trDest = expBalloon.GetComponent<ExpBalloon>().pointDest;

		// Ten markers start 0.1 s apart; the last starts at 0.9 s and lands at 1.9 s, before the
		// 2.5 s check in CheckUpgradeEnd.
		for (int i = 0; i < 10; i++) {
			GameObject fxPoint = Instantiate (PlayManager.Instance.prefPointMark, gameObject.transform);
			fxPoint.transform.position = PlayManager.Instance.pointMark.transform.position;

			// iTween calls _OnCompletePointMove by name on this object and passes the marker, so
			// renaming that method stops the sound and leaves markers undestroyed.
			iTween.MoveTo (fxPoint, iTween.Hash ("position", trDest.position, "time", 1f, "delay", 0.1f * i, "easetype", "easeOutQuad", "oncomplete", "_OnCompletePointMove", "oncompletetarget", gameObject, "oncompleteparams", fxPoint));
			 iTween.ScaleTo(fxPoint, iTween.Hash("scale",new Vector3(1.2f,1.2f ,1f) , "time", 1f , "delay",0.1f * i, "easetype" , "easeOutQuad"));
		}


		// The saved points advance by the same capped amount as the node, so the save and the
		// display stay equal.
		TotalManager.instance.userData.curLandmarkPoint += addExp;
		StartCoroutine (CheckUpgradeEnd ());
		return addExp;
	}
	void _OnCompletePointMove(object _FxPoint){
		AudioManager.instance.Play ("SOUND_EF_POINTUP");
		Destroy ((GameObject)_FxPoint);
	}
	IEnumerator CheckUpgradeEnd()
	{
		yield return new WaitForSeconds (2.5f);

		UPGRADE upgradeState = GetUpgradeState ();

		// Only NORMAL is broadcast here; a full landmark instead waits for the player to press the
		// balloon button.
		if (upgradeState == UPGRADE.NORMAL) {
            if(ActionUpgrade != null)
			    ActionUpgrade (upgradeState);
		} else {
			expBalloon.GetComponent<ExpBalloon> ().ActiveButton (true);	
		}


	}


	private UPGRADE GetUpgradeState()
	{
		LandMarkNode landMark = landMarks [level].GetComponent<LandMarkNode> ();

		int needExp = landMark.needExp;
		int curExp = landMark.curExp;

		if (curExp < needExp) {
			return UPGRADE.NORMAL;
		}
		else {
			// Index 8 is treated as the last landmark of an era (the topic shows "/ 9"); finishing
			// it in SPACE_AGE ends the content, and in any other era moves to the next era.
			if (level == 8) {
				if (age == TYPE.SPACE_AGE) {
					return UPGRADE.CONTENTS_END;
				} else {
					return UPGRADE.AGE_UP;
				}
			} else {
				return UPGRADE.LANDMARK_UP;
			}
		}

	}

	public void ShowExpBalloon(GameObject balloon){
		// A finished era has level Define.LEN_LANDMARK, which would index past the array.
		if (level >= landMarks.Length)
			return;

		if (TotalManager.instance.userData.curAge != age)
			return;
		
		expBalloon = balloon;
		// Detaching first lets the balloon take the landmark's world position; SetParent then
		// keeps that world position under this object.
		balloon.transform.SetParent (null);
		LandMarkNode landMark = landMarks [level].GetComponent<LandMarkNode>();

		balloon.transform.position = landMark.GetBuildPosition ();

		balloon.transform.SetParent(gameObject.transform);

		balloon.SetActive (true);
		balloon.GetComponent<ExpBalloon> ().InitPercent (expForCurLandMark,needForCurLandMark);
	}

	public void BuildLandMark(){
		FadeOutLand ();

		// Stored for _UpdateBGColor, which stops tinting at this landmark.
		curBuildLandMark = level;
		// Subscribing before the call means the delegate passed to Build already includes
		// BuildLandMarkEnded.
		ActionUpgrade += BuildLandMarkEnded;
		landMarks [level].GetComponent<LandMarkNode> ().Build (GetUpgradeState (), ActionUpgrade);

	}

	public void BuildLandMarkEnded(UPGRADE result)
	{
		// Unsubscribing here keeps handlers from piling up across repeated builds.
		ActionUpgrade -= BuildLandMarkEnded;
		FadeInLand ();
	}


	private void FadeOutLand()
	{
		// iTween moves a colour from white to dark grey over one second and sends each step to
		// _UpdateBGColor.
		iTween.ValueTo (gameObject, iTween.Hash ("from", Color.white, "to", new Color(0.25f,0.25f,0.25f,1) , "onupdate", "_UpdateBGColor" , "time" , 1f , "onupdatetarget" , gameObject));
	}

	private void FadeInLand()
	{
		iTween.ValueTo (gameObject, iTween.Hash ("from", new Color(0.25f,0.25f,0.25f,1), "to", Color.white , "onupdate", "_UpdateBGColor" , "time" , 1f , "onupdatetarget" , gameObject));
	}

	int curBuildLandMark = 0;
	/// <summary>
	/// The loop breaks at curBuildLandMark, so that landmark and every later one keep their colour
	/// while the city and earlier landmarks are tinted.
	/// </summary>
	public void _UpdateBGColor(Color newValue){

		city.GetComponent<Image> ().color = newValue;

		for (int i = 0; i < landMarks.Length; i++)
		{
			if (i == curBuildLandMark)
				break;

			landMarks [i].GetComponent<Image> ().color = newValue;
		}
	}

	public void OpenAge(){
		// Starts at zero scale so the coroutine can grow the panel into view.
		gameObject.transform.localScale = Vector3.zero;
		txetNameLocked.gameObject.SetActive (false);
		city.SetActive (true);
		StartCoroutine (_OpenAge ());
	}

	IEnumerator _OpenAge()
	{

		// After a one-second pause it moves to cityPos and grows to the same scale Start uses, 0.8
		// on isIPhoneX and 1 otherwise.
		yield return new WaitForSeconds (1);
        float scale = 1f;
        if (PlayManager.Instance.isIPhoneX)
        {
            scale = 0.8f;
        }
        gameObject.transform.position = PlayManager.Instance.cityPos.transform.position;
		
		iTween.ScaleTo (gameObject,  iTween.Hash ("scale", new Vector3 (scale, scale, scale), "time", 1f, "easetype", "easeOutBack"));
	}
}
