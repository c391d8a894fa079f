/*
 * On iPhone X layouts, lifts the in-game bottom grid 40 units once at start.
 */
using UnityEngine;

// 노치 디자인 관련
public class IPhoneXInGameUI : MonoBehaviour {

    public GameObject bottonGrid;

	void Start () {
        if (PlayManager.Instance.isIPhoneX)
        {
            bottonGrid.transform.localPosition += new Vector3(0, 40, 0);
        }
	}
}
