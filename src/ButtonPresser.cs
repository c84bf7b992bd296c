using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// (Toggle) Presses a button as soon as it becomes enabled.
/// </summary>
[RequireComponent(typeof(Button))]
public class ButtonPresser: MonoBehaviour {
    /// <summary>
    /// Fires one click, then disables itself, so enabling the component again presses again.
    /// </summary>
    private void OnEnable() {
        GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));
        enabled = false;
    }
}
