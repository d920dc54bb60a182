// Stand-in for the game engine (UnityEngine): the UI components the scripts use (Graphic, Text,
// Image, Selectable, CanvasGroup) and the event data passed to selection handlers. Nothing is
// drawn: they hold the values the scripts set, for the host (tests) to read.

namespace UnityEngine
{
    /// <summary>Fades and gates a UI subtree; here it only holds its alpha.</summary>
    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>Data passed with a UI event (here only to OnSelect).</summary>
    public class BaseEventData
    {
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    /// <summary>Anything drawn on a canvas: holds its color (white by default).</summary>
    public class Graphic : MonoBehaviour
    {
        [SerializeField] private Color graphicColor = new Color(1f, 1f, 1f, 1f);

        public Color color
        {
            get { return graphicColor; }
            set { graphicColor = value; }
        }
    }

    public class Text : Graphic
    {
        [SerializeField] private string shownText = "";

        public string text
        {
            get { return shownText; }
            set { shownText = value; }
        }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite shownSprite;

        public Sprite sprite
        {
            get { return shownSprite; }
            set { shownSprite = value; }
        }
    }

    /// <summary>A control that can be selected; Select calls OnSelect on it.</summary>
    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool isInteractable = true;

        public bool interactable
        {
            get { return isInteractable; }
            set { isInteractable = value; }
        }

        public virtual void Select()
        {
            OnSelect(new BaseEventData());
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }
    }
}
