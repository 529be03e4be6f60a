// Stand-in for Unity's engine: the UI controls. They hold their values and fire their events; nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
        public TextAnchor alignment;
        public Font font;
        public bool resizeTextForBestFit;
        // Height of the text laid out in the rectangle's width at about 0.6 em a character.
        public float preferredHeight
        {
            get
            {
                float width = rectTransform != null ? rectTransform.rect.width : 100f;
                // This is a plain character count with no word wrapping, where Unity's text
                // generator wraps whole words using the font's glyph widths. For example, a width
                // of 100 at fontSize 14 gives 100 / 8.4, cut to 11 characters a line.
                int perLine = Math.Max(1, (int)(width / (fontSize * 0.6f)));
                int lines = 0;
                foreach (string line in (text ?? "").Split('\n')) lines += Math.Max(1, (line.Length + perLine - 1) / perLine);
                return lines * fontSize * 1.15f;
            }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
        public static ColorBlock defaultColorBlock
        {
            get { return new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f) }; }
        }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        // The next selectable below this one on screen: the nearest one whose position is lower.
        public Selectable FindSelectableOnDown()
        {
            Selectable best = null;
            float bestDistance = float.MaxValue;
            // Unity follows each Selectable's navigation mode and weighs direction against
            // distance. Here only a lower position and straight-line distance count.
            foreach (Selectable s in FindObjectsOfType<Selectable>())
            {
                if (s == this || !s.interactable || !s.isActiveAndEnabled) continue;
                Vector3 d = s.transform.position - transform.position;
                if (d.y >= 0f) continue;
                if (d.sqrMagnitude < bestDistance) { bestDistance = d.sqrMagnitude; best = s; }
            }
            return best;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        [NonSerialized] public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        [NonSerialized] public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;
        public bool isOn { get { return on; } set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        public class SubmitEvent : UnityEvent<string> { }
        [NonSerialized] public SubmitEvent onEndEdit = new SubmitEvent();
        [NonSerialized] public SubmitEvent onValueChanged = new SubmitEvent();
        public Text textComponent;
        string value = "";
        public string text
        {
            get { return value; }
            set
            {
                string v = value ?? "";
                if (this.value == v) return;
                this.value = v;
                if (textComponent != null) textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }
        public bool isFocused { get; private set; }
        public void ActivateInputField() { isFocused = true; }
        public void DeactivateInputField() { if (isFocused) { isFocused = false; onEndEdit.Invoke(value); } }
        public void OnPointerClick(PointerEventData eventData) { ActivateInputField(); }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }
        [NonSerialized] public ScrollEvent onValueChanged = new ScrollEvent();
        float position;
        public float size = 0.2f;
        public float value { get { return position; } set { float v = Mathf.Clamp01(value); if (v == position) return; position = v; onValueChanged.Invoke(v); } }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        /// <summary>
        /// This is a plain field that moves nothing, unlike Unity, where setting normalizedPosition
        /// scrolls the content. verticalNormalizedPosition only clamps and stores the value.
        /// </summary>
        public Vector2 normalizedPosition = new Vector2(0f, 1f);
        public float verticalNormalizedPosition { get { return normalizedPosition.y; } set { normalizedPosition = new Vector2(normalizedPosition.x, Mathf.Clamp01(value)); } }
    }

    public class Canvas : Behaviour { }
}
