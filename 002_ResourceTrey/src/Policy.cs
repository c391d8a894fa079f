/*
 * A consent panel. The accept toggle shows or hides the check mark and enables Confirm only while
 * checked. Confirm records acceptance in the settings and removes the panel, and the link button
 * opens the privacy policy page.
 */
using UnityEngine;
using UnityEngine.UI;

public class Policy : MonoBehaviour
{
    public Button btnConfirm;
    public Image imgCheck;

    private bool isCheck;

    private void Start()
    {
        imgCheck.gameObject.SetActive(false);
        btnConfirm.interactable = false;

        isCheck = false;
    }

    public void OnButtonIAccept()
    {
        if (isCheck)
        {
            isCheck = false;
            imgCheck.gameObject.SetActive(false);
            btnConfirm.interactable = false;
        }
        else
        {
            isCheck = true;
            imgCheck.gameObject.SetActive(true);
            btnConfirm.interactable = true;
        }
    }

    public void OnButtonConfirm()
    {
        // Saving right away makes CheckPolicy on the title screen return true on later launches,
        // so this panel stays hidden.
        TotalManager.instance.settingData.isPolicy = true;
        TotalManager.instance.settingData.Save();

        Destroy(this.gameObject);
    }

    public void OnButtonLink()
    {
        Application.OpenURL("http://caltetec.example/privacy-policy/");
    }
}
