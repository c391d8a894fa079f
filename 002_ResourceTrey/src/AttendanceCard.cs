/*
 * Shows one day's card in the attendance reward list: Init marks it as claimed or open, and
 * ShowRewardAnimation fires the Animator's "check" trigger.
 */
using UnityEngine;
using UnityEngine.UI;

public class AttendanceCard : MonoBehaviour {

	public RewardCard.Reward rewatdType;
	public int value;
	public int day;//1부터
	public Image imgCheck;
	public GameObject imgBlack;

	// Use this for initialization
	void Start () {
		
	}
	
	public void Init(bool alreadyGot){
		if (alreadyGot) {
			// Turning off the Animator keeps an already claimed card still while its check mark
			// and dark overlay show.
			GetComponent<Animator> ().enabled = false;
			imgCheck.gameObject.SetActive (true);
			imgBlack.SetActive (true);
		} else {
			imgCheck.gameObject.SetActive (false);
			imgBlack.SetActive (false);
		}
	}

	public void ShowRewardAnimation(){
		GetComponent<Animator> ().SetTrigger ("check");
	}
}
