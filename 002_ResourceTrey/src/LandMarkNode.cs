/*
 * Stages a landmark's construction. Build reveals the hidden object while it is fully transparent,
 * and the _Build coroutine plays effects at the build position, fades the image in through
 * _UpdateBGColor, then hands the upgrade result to the caller's listener.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;


public class LandMarkNode : MonoBehaviour
{
    public Age.TYPE age;
    public int level;
    public int needExp;
    public int curExp;

    public bool isBuild;
    public Transform buildMarker;

    public string nameTag;

	// Use this for initialization
	public void Start () {
        if(buildMarker != null)
            buildMarker.gameObject.SetActive(false);
	}

    public void Build(Age.UPGRADE result, Action<Age.UPGRADE> _listener)
    {
        // Setting alpha to 0 first keeps the activated object from flashing the finished landmark
        // before the fade.
        gameObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
        gameObject.SetActive(true);

        // StartCoroutine 은 Inactive 에서 작동하지 않음
        StartCoroutine(_Build(result, _listener));
    }

    IEnumerator _Build(Age.UPGRADE result, Action<Age.UPGRADE> _listener)
    {
        // Timeline: trample effect at 0 s, sunshine at 0.5 s, fade-in at 1.5 s, and the listener
        // at 2.5 s, once the 1 s fade has ended. Both effects are parented to the landmark.
        var FxTrample = Instantiate(FxManager.Instance.FxTrample, gameObject.transform);
        FxTrample.transform.position = GetBuildPosition();

        yield return new WaitForSeconds(0.5f);

        var FxSunShine = Instantiate(FxManager.Instance.FxSunShine, gameObject.transform);
        FxSunShine.transform.position = GetBuildPosition();

        yield return new WaitForSeconds(1.0f);

        FadeInLandMark();

        yield return new WaitForSeconds(1.0f);

        _listener(result);
    }

    private void FadeInLandMark()
    {
        AudioManager.instance.Play("SOUND_EF_BUILDCOMPLETE");
        iTween.ValueTo(gameObject, 
            iTween.Hash("from", new Color(1f, 1f, 1f, 0f), 
                        "to", Color.white, 
                        "onupdate", "_UpdateBGColor", 
                        "time", 1f, 
                        "onupdatetarget", gameObject));
    }
    public void _UpdateBGColor(Color newValue)
    {
        gameObject.GetComponent<Image>().color = newValue;
    }

    public Vector3 GetBuildPosition()
    {
        // Falls back to the node's own position when no marker is assigned.
        if(buildMarker != null) {
            return buildMarker.position;
        }
        else {
            return gameObject.transform.position;
        }
    }
}
