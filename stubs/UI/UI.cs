// Stand-in for the engine's UI and event-system types and for the text package's text and input
// field: they hold the state the game sets and reads back (text, colour, selection, clicks).
using System.Linq;

using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private GameObject _selected;

        /// <summary>The first event system in the scene.</summary>
        public static EventSystem current => Object.FindObjectsByType<EventSystem>(FindObjectsSortMode.InstanceID).FirstOrDefault();

        public GameObject currentSelectedGameObject => _selected;

        public void SetSelectedGameObject(GameObject selected)
        {
            _selected = selected;
        }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>A UI graphic: on a RectTransform, as every UI object is.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Material material;

        public Canvas canvas => GetComponentInParent<Canvas>();

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
    }

    public class Selectable : MonoBehaviour
    {
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            onClick.Invoke();
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        private float _verticalNormalizedPosition;

        public float verticalNormalizedPosition
        {
            get => _verticalNormalizedPosition;
            set => _verticalNormalizedPosition = Mathf.Clamp01(value);
        }
    }
}

namespace TMPro
{
    using UnityEngine.UI;

    public class TMP_Text : Graphic
    {
        /// <summary>Empty until set, as a scene's empty text box is (a scene never holds a null string).</summary>
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        private string _text = "";

        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public UnityEvent<string> onSubmit = new UnityEvent<string>();

        /// <summary>Setting the text raises onValueChanged when it changes.</summary>
        public string text
        {
            get => _text;
            set
            {
                string next = value ?? "";
                if (next != _text)
                {
                    _text = next;
                    onValueChanged.Invoke(next);
                }
            }
        }

        public void MoveTextEnd(bool shift)
        {
        }
    }
}
