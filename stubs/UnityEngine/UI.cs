// Stand-in for Unity's engine: UnityEngine.UI, Events and EventSystems parts as plain state (headless).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum VerticalWrapMode { Truncate, Overflow }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public VerticalWrapMode verticalOverflow { get; set; }

        // Nothing is laid out: about half the font size per character, a line 1.2 font sizes high.
        string[] Lines => Regex.Replace(text ?? "", "<[^>]*>", "").Split('\n');
        public float preferredWidth { get { int n = 0; foreach (var l in Lines) n = Math.Max(n, l.Length); return n * fontSize * 0.5f; } }
        public float preferredHeight => Lines.Length * fontSize * 1.2f;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color32(255, 255, 255, 255),
            highlightedColor = new Color32(245, 245, 245, 255),
            pressedColor = new Color32(200, 200, 200, 255),
            disabledColor = new Color32(200, 200, 200, 128),
        };
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
    }

    public class Button : Selectable { }

    public class ScrollRect : UIBehaviour
    {
        /// <summary>
        /// Setting horizontalNormalizedPosition here only stores the number and never moves
        /// content, nor does moving content change it; in Unity the two stay tied.
        /// </summary>
        public RectTransform content { get; set; }
        /// <summary>0 shows the content's left end, 1 its right end.</summary>
        public float horizontalNormalizedPosition { get; set; }
        public Vector2 velocity { get; set; }
        public void StopMovement() => velocity = default;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour { }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system passed in is dropped here, while Unity's event data keeps it, and its
        /// currentInputModule reads from it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }
}
