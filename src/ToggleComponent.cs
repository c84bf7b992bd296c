using UnityEngine;

/// <summary>
/// (Path) Sets one behaviour's enabled state to a different value, to the point where it disables inconsistently
/// with other similar scripts (does not check if the object is active).
/// </summary>
public class ToggleComponent: BehaviourPath {
    [SerializeField]
    private Behaviour _toToggle;
    [SerializeField]
    private bool _toggledState = true;

    /// <summary>
    /// Sets enabled directly even when the target's object is inactive, then advances in the same
    /// frame.
    /// </summary>
    private void OnEnable() {
        _toToggle.enabled = _toggledState;
        NextPath();
    }
}
