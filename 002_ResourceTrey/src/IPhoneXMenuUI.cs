/*
 * Adjusts the menu's bottom bar at start, lifting it 40 units on iPhone X.
 */
using UnityEngine;

public class IPhoneXMenuUI : MonoBehaviour {

    public GameObject bottonGrid;
    public RectTransform[] bottonButtons;

	void Start () 
    {
        if (PlayManager.Instance.isIPhoneX)
        {
            bottonGrid.transform.localPosition += new Vector3(0, 40, 0);
        }

        // The resize to 120 by 90 runs on every device.
        for(int i = 0; i < bottonButtons.Length; i++)
        {
            bottonButtons[i].sizeDelta = new Vector2(120, 90);
        }
	}
}
