/*
 * Stand-in for Unity's UI and TextMeshPro modules (nothing is rendered): the graphics, button,
 * layout and canvas components as plain data, and UnityEvent as a list of listeners. A click is the
 * host invoking a button's onClick.
 */
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay }

    public sealed class Canvas : MonoBehaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed class CanvasGroup : MonoBehaviour
    {
        public float alpha { get; set; } = 1;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> _listeners = new();

        public void AddListener(Action call) => _listeners.Add(call);

        public void Invoke() => _listeners.ToList().ForEach(call => call());
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public sealed class Image : Graphic
    {
        public Sprite? sprite { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor;
    }

    public struct Navigation
    {
        /// <summary>
        /// Only two of Unity's navigation modes are defined here; their values match Unity's, which
        /// also has Horizontal, Vertical and Explicit.
        /// </summary>
        public enum Mode { None = 0, Automatic = 3 }

        public Mode mode;
    }

    public sealed class Button : MonoBehaviour
    {
        public Graphic? targetGraphic { get; set; }
        public ColorBlock colors { get; set; } = new() { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, selectedColor = Color.white };
        public Navigation navigation { get; set; } = new() { mode = Navigation.Mode.Automatic };
        public bool interactable { get; set; } = true;
        public Events.UnityEvent onClick { get; } = new();
    }

    public sealed class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout { get; set; }
    }

    public sealed class ScrollRect : MonoBehaviour
    {
        public RectTransform? content { get; set; }
        public RectTransform? viewport { get; set; }
        public bool horizontal { get; set; } = true;
    }

    public sealed class GraphicRaycaster : MonoBehaviour { }
}

namespace Il2CppTMPro
{
    public enum TextAlignmentOptions { Center, MidlineLeft }

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1 }

    public sealed class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; }
    }
}
