using UnityEngine;

/// <summary>
/// (Path) Sets an object's active state to a value on activate.
/// </summary>
public class ToggleObject: BehaviourPath {
    [SerializeField]
    private GameObject _toToggle;
    [SerializeField]
    private bool _toggledState = true;

    /// <summary>
    /// Sets the active state, then advances without waiting a frame.
    /// </summary>
    private void OnEnable() {
        _toToggle.SetActive(_toggledState);
        NextPath();
    }
}
