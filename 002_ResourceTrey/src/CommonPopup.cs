/*
 * A modal popup that, on Start, flags the game as showing a popup, freezes time, locks events,
 * plays a sound and scales its box in with an animation that ignores the frozen time scale.
 * Callers set its text and handlers right after instantiating it. OK and Cancel both undo the
 * freeze through OnCloseAction before running their handler, and Escape presses whichever button
 * is the default.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommonPopup : MonoBehaviour
{
    public GameObject popupBox;

    public GameObject buttonOK;
    public GameObject buttonCancel;
    public Text buttonOKText;
    public Text content;

    public System.Action OKActionHandler;
    public System.Action CancelActionHandler;

    // true : 확인 버튼 default, false : 취소 버튼 default
    public bool backIsOK = true;


    void Start()
    {
        PlayManager.Instance.isPopup = true;

        Time.timeScale = 0;
        EventManager.instance.LockEvent(true);

        popupBox.transform.localScale = new Vector3( 0f, 0f, 0f );
        iTween.ScaleTo(this.popupBox, iTween.Hash("scale", new Vector3(1f, 1f, 1f), "time", 0.2f, "easetype", "easeOutBack", "ignoretimescale", true));

        AudioManager.instance.Play("SOUND_EF_POPUP");
    }

    /// <summary>
    /// With enableCancel, Cancel is shown and Back presses Cancel, but no cancel handler is set
    /// here.
    /// </summary>
    public void SetAction(System.Action _action, bool enableCancel = false)
    {
        if (enableCancel)
        {
            buttonCancel.SetActive(true);
            backIsOK = false;
        }
        OKActionHandler = _action;
    }

    /// <summary>
    /// A null cancel action leaves Cancel hidden and Back on OK.
    /// </summary>
    public void SetAction(System.Action _action, System.Action _cancelAction )
    {
        if ( _cancelAction != null )
        {
            buttonCancel.SetActive( true );
            backIsOK = false;
            CancelActionHandler = _cancelAction;
        }

        OKActionHandler = _action;
    }



    public void SetContent( string _content )
    {
        content.text = _content;
    }

    public void SetOKButtonName(string _name)
    {
        buttonOKText.text = _name;
    }

    /// <summary>
    /// Overrides must still clear the popup flag, unlock events and restore the time scale set in
    /// Start.
    /// </summary>
    public virtual void OnCloseAction()
    {
        PlayManager.Instance.isPopup = false;

        EventManager.instance.LockEvent(false);

        Time.timeScale = 1;
        Destroy(this.gameObject);
    }


    public void OnButtonOK()
    {
        // Destroy takes effect at frame end, so the handler below still runs on this component.
        OnCloseAction();



        if ( OKActionHandler != null )
        {
            OKActionHandler.Invoke();
        }
    }

    public void OnButtonCancel()
    {
        OnCloseAction();

        if ( CancelActionHandler != null )
        {
            CancelActionHandler.Invoke();
        }
    }

    void Update()
    {
        // Back presses the default button: OK, or Cancel while it is shown.
        if ( Input.GetKeyDown( KeyCode.Escape ) )
        {
            if ( backIsOK )
                OnButtonOK();
            else
                OnButtonCancel();
        }
    }
}
