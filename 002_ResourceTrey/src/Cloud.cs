/*
 * Loops one cloud image from a start marker to an end marker forever. Update turns elapsed time
 * into a 0-1 progress, fades the image out over the last tenth of the trip and fades it back in
 * after wrapping, with both colour tweens feeding _UpdateBGColor.
 */
using UnityEngine;
using UnityEngine.UI;

public class Cloud : MonoBehaviour
{
    public Transform startPos;
    public Transform endPos;
    public GameObject cloud;

    private float delta;
    private bool isFadeOut;
    private float speed;
    private float dist;
    public bool isTitle = false;

    void Start()
    {
        startPos.gameObject.SetActive(false);
        endPos.gameObject.SetActive(false);
        dist = Vector3.Distance(startPos.position, endPos.position);
        if (isTitle)
        {
            float random = Random.Range(0.7f, 1.0f);
            cloud.transform.localScale = new Vector3(random, random, 1f);
            // speed is trip fractions per second, so a 500-unit trip takes 50 s here, and a 5-unit
            // trip takes 50 s in the else branch.
            speed = 10f / dist;
        }
        else
        {
            speed = 0.1f / dist;
        }
        // A random starting progress below 0.9 staggers the clouds and keeps each one out of the
        // fade zone when it starts.
        delta = Random.Range(0f, 0.9f / speed);
    }

    void Update()
    {
        delta += Time.deltaTime;
        float per = delta * speed;

        // 사라지는 구간 작성
        if (!isFadeOut && per > 0.9f)
        {
            isFadeOut = true;
            iTween.ValueTo(cloud, iTween.Hash("from", Color.white, "to", new Color(1, 1, 1, 0), "onupdate", "_UpdateBGColor", "time", 1f/speed*0.1f, "onupdatetarget", gameObject));
        }


        // 끝까지 움직임
        if (per > 1f)
        {
            delta = 0f;
            isFadeOut = false;
            // 원래대로
            iTween.Stop(cloud);
            iTween.ValueTo(cloud, iTween.Hash("from", new Color(1, 1, 1, 0), "to", Color.white, "onupdate", "_UpdateBGColor", "time", 1f / speed * 0.1f, "onupdatetarget", gameObject));
        }

        cloud.transform.position = Vector3.Lerp(startPos.position, endPos.position, per);
    }

    public void _UpdateBGColor(Color newValue)
    {
        cloud.GetComponent<Image>().color = newValue;
    }
}
