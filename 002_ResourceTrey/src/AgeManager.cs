/*
 * Holds one Age per era, indexed by Age.TYPE, and sends exp, landmark building and the exp balloon
 * to the Age of the saved current era. The background sprite, the colours and gradient of
 * PlayManager's background, and the topic text follow the selected era; when that era is still
 * locked or set to MAX, it shows the current era's look instead and clears the topic. Ribbons
 * announce a finished era and the newly opened one.
 */
using UnityEngine;
using UnityEngine.UI;

public class AgeManager : MonoBehaviour {

	public GameObject prefExpBalloon;

	ScrollSnapRect swiper;
	ScrollRect scrollRect;


	public Age[] ages;

	public Text ageTopic;

	public GameObject prefClearRibbon;
	[HideInInspector]
	public ClearRibbon ribbon;

	public Image ageBG;
	Sprite[] sprBG;

	public void Start()
	{
		swiper = gameObject.GetComponent<ScrollSnapRect>();
		scrollRect = gameObject.GetComponent<ScrollRect>();

		// One sprite per era, loaded by index; for example, era 2 loads "AgeSprite/AgeBG/2_bg".
		sprBG = new Sprite[(int)Age.TYPE.MAX];
		for(int i = 0 ; i < sprBG.Length ; i ++){
			sprBG[i] = Resources.Load<Sprite>("AgeSprite/AgeBG/" + i + "_bg");
		}

		swiper.SetPage ((int)TotalManager.instance.userData.selectedAge, false);
	}

	public void SetExpBalloon(){
		// A curAge of MAX means every era is done; it would also index past ages, so no balloon is
		// made.
		if (TotalManager.instance.userData.curAge < Age.TYPE.MAX) {
			GameObject balloon = Instantiate (prefExpBalloon, gameObject.transform);
			ages [(int)TotalManager.instance.userData.curAge].ShowExpBalloon (balloon);
		}
	}

	public void SelectAgePage(Age.TYPE _age,bool isPlaySound = false){
		swiper.SetPage ((int)_age, false);
		ReInfoAge (isPlaySound);
	}

	public int UpgradeAge(int exp){
		return ages [ (int)TotalManager.instance.userData.curAge].UpgradeAge (exp);
	}

	public void BuildLandMark(){
		ages [(int)TotalManager.instance.userData.curAge].BuildLandMark ();
	}

	public void ReInitAges()
	{
		for (int i = 0; i < ages.Length; i++)
			ages [i].Init();
	}

	public void EnableScroll(bool isScroll){
		if (isScroll) {
			scrollRect.enabled = true;
			GetComponent<ScrollSnapRect> ().enabled = true;
		} else {
			scrollRect.enabled = false;
			GetComponent<ScrollSnapRect> ().enabled = false;
		}
	}

	
	public void ClearAge(){
		ageTopic.gameObject.SetActive (false);
		// The reference is kept so OpenNextAge can destroy this ribbon before showing the next
		// one.
		ribbon = Instantiate(prefClearRibbon , transform).GetComponent<ClearRibbon> ();
		ribbon.ShowCompleteAge (TextLocalization.GetLocalText (ages[(int)TotalManager.instance.userData.selectedAge].nameTag));

        AudioManager.instance.Play("SOUND_EF_AGESUCCESS");
        GetComponent<ScrollSnapRect> ().enabled = true;
	}

	public void OpenNextAge(){
		swiper.NextScreen ();
		ages [(int)TotalManager.instance.userData.curAge].OpenAge ();
		if(ribbon != null)
			ribbon.DestroyRibbon ();
		ribbon = Instantiate(prefClearRibbon , transform).GetComponent<ClearRibbon> ();
		ribbon.ShowNewAge (TextLocalization.GetLocalText (ages[(int)TotalManager.instance.userData.selectedAge].nameTag));
	}

	public GameObject GetSelectedAgeObject()
	{
		return ages [(int)TotalManager.instance.userData.selectedAge].gameObject;
	}

	public void ReInfoAge(bool isPlaySound = false)
	{
		Age.TYPE age = TotalManager.instance.userData.selectedAge;
		Age.TYPE curAge = TotalManager.instance.userData.curAge;

		// MAX is clamped to SPACE_AGE so the array lookups below stay in range.
		if (age >= Age.TYPE.MAX)
			age = Age.TYPE.SPACE_AGE;
		if (curAge >= Age.TYPE.MAX)
			curAge = Age.TYPE.SPACE_AGE;

        // Only an unlocked, real selected era gets its own look, topic and music; otherwise the
        // current era's look is used and the topic is cleared.
        if (age <= curAge && TotalManager.instance.userData.selectedAge != Age.TYPE.MAX)
		{
            ageBG.sprite = sprBG[(int)age];
            UpdateTopic();

            PlayManager.Instance.gameBG.color = PlayManager.Instance.bottomBGColor[(int)age];
            
            PlayManager.Instance.matBG.SetColor("_TopColor", PlayManager.Instance.ageBGColor[(int)age]);
            PlayManager.Instance.matBG.SetColor("_BottomColor", PlayManager.Instance.bottomBGColor[(int)age]);
            
            if (isPlaySound && age <= TotalManager.instance.userData.curAge)
            {
				// Range with ints excludes the upper bound, so rnd is 1 or 2; for example,
				// selected era 3 plays "SOUND_BG_3_1" or "SOUND_BG_3_2".
				int rnd = UnityEngine.Random.Range (1, 3);
                AudioManager.instance.Play("SOUND_BG_" + (int)(TotalManager.instance.userData.selectedAge) + "_" + rnd);
            }
        }
		else
		{
            ageBG.sprite = sprBG[(int)curAge];

            PlayManager.Instance.gameBG.color = PlayManager.Instance.bottomBGColor[(int)curAge];

            PlayManager.Instance.matBG.SetColor("_TopColor", PlayManager.Instance.ageBGColor[(int)curAge]);
            PlayManager.Instance.matBG.SetColor("_BottomColor", PlayManager.Instance.bottomBGColor[(int)curAge]);

            int rnd = UnityEngine.Random.Range(1, 3);
			ageTopic.text = string.Empty;
		}
	}


	public void UpdateTopic()
	{
		Age.TYPE curAge = TotalManager.instance.userData.curAge;
		Age.TYPE age = TotalManager.instance.userData.selectedAge;
		int level  = 0;
		
		// This uses the same rule as Age.SetLevel. Example: in the current era with curLandmark 4,
		// the topic reads the era name, then "  4 / 9" with the 9 in grey rich text.
		if(curAge > age)	{
			level = Define.LEN_LANDMARK;
		}
		else if (curAge < age) {
			level = 0;
		}
		else {
			level = TotalManager.instance.userData.curLandmark;
		}

		ageTopic.text = TextLocalization.GetLocalText(ages [(int)age].nameTag) + "  " + level +" / <color=grey>9</color>";
	}
}
