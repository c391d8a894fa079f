/*
 * Animates the loading blocks as a wave: each starts a 0.5 up-and-back ping-pong 0.25 s after the
 * previous one, on real time so it moves while paused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelLoading : MonoBehaviour
{
    public GameObject[] blocks;

    void Start()
    {
        StartCoroutine(LoadingAni());
    }

    IEnumerator LoadingAni()
    {
        foreach (GameObject block in blocks)
        {
            iTween.MoveBy(block, iTween.Hash("y", 0.5f, "time", 0.5f, "easetype", iTween.EaseType.easeOutQuad, "looptype", iTween.LoopType.pingPong, "ignoretimescale", true));
            yield return new WaitForSecondsRealtime(0.25f);
        }
    }
}
