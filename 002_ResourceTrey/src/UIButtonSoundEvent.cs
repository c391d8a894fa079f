using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Plays the click sound on pointer down, but only while the object's Selectable component is
/// enabled.
/// </summary>
public class UIButtonSoundEvent : MonoBehaviour, IPointerDownHandler
{
    public void OnPointerDown(PointerEventData ped)
    {
        if (GetComponent<Selectable>().enabled)
        {
            AudioManager.instance.Play("SOUND_EF_CLICK");            
        }
    }
}
