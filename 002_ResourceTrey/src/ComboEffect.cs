/*
 * Pops up a sprite-based combo counter that scales in, shrinks back to zero and destroys itself
 * after 2 s. Every multiple of 5 uses the alternate combo sprite and digit set.
 */
using UnityEngine;
using UnityEngine.UI;

public class ComboEffect : MonoBehaviour
{
    public SpriteRenderer imgCombo;
    public SpriteRenderer imgNumber1;
    public SpriteRenderer imgNumber10;
    public SpriteRenderer imgNumber01;

    public Sprite[] sprCombo;
    public Sprite[] sprNumber1;
    public Sprite[] sprNumber2;

	// Use this for initialization
	void Start () {
		
	}

    public void ShowCombo(int combo)
    {
        transform.localScale = Vector3.zero;

        Sprite[] arrSpr;
        // 이미지 세팅
        if (combo % 5 == 0)
        {
            imgCombo.sprite = sprCombo[1];
            arrSpr = sprNumber2;
        }
        else
        {
            imgCombo.sprite = sprCombo[0];
            arrSpr = sprNumber1;
        }

        // Single digits use one sprite indexed directly by combo; for example, 7 shows
        // sprNumber1[7].
        if (combo / 10 == 0)
        {
            imgNumber1.gameObject.SetActive(true);
            imgNumber10.gameObject.SetActive(false);
            imgNumber01.gameObject.SetActive(false);

            imgNumber1.sprite = arrSpr[combo];
        }
        else
        {
            imgNumber1.gameObject.SetActive(false);
            imgNumber10.gameObject.SetActive(true);
            imgNumber01.gameObject.SetActive(true);

            // Two digits split as 25 → tens 2 and units 5, both drawn from sprNumber2 because 25
            // is a multiple of 5.
            int tens = combo / 10 % 10;
            imgNumber10.sprite = arrSpr[tens];
            imgNumber01.sprite = arrSpr[combo % 10];
        }


        // 애니메이션 출력
        iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(1.0f, 1.0f, 1.0f), "time", 0.5f, "easetype", "easeOutBack"));
        // The 0.5 s delay starts the shrink just as the grow ends.
        iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(0.0f, 0.0f, 0.0f), "time", 0.2f, "delay", 0.5f));  
        Destroy(gameObject, 2f);
    }
}
