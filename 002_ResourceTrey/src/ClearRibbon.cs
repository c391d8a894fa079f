/*
 * Ribbon with an age label and a localized caption that starts collapsed to zero width and grows
 * in when shown as a completed or a new age; DestroyRibbon then shrinks it and removes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClearRibbon : MonoBehaviour
{
    public Text textAge;
    public Text TextComplete;

	void Start () {
        gameObject.transform.localScale = new Vector3(0f, 1f, 1f);

    }

    public void ShowCompleteAge(string _age)
    {
        iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one, "time", 1f, "easetype", "easeOutBack"));
        textAge.text = _age;
        TextComplete.text = TextLocalization.GetLocalText("GOLDEN_AGE");   
    }

    public void ShowNewAge(string _age)
    {
        iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one, "time", 1f, "easetype", "easeOutBack", "delay", 1f));
        textAge.text = _age;
        TextComplete.text = TextLocalization.GetLocalText("NEW_ERA");
    }

    public void DestroyRibbon()
    {
        iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(0f, 1f, 1f), "time", 1f, "easetype", "easeInBack"));
        // The 1.2 s delay lets the 1 s shrink tween finish before the object is removed.
        Destroy(gameObject, 1.2f);
    }

}
