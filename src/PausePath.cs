using UnityEngine;

/// <summary>
/// (Path) No-op until pause over.
/// </summary>
public class PausePath: BehaviourPath {
    [SerializeField]
    private float _pauseTime;

    /// <summary>
    /// Fast-forward ends the wait at once, whatever time is left.
    /// </summary>
    private void Update() {
        _pauseTime -= Time.deltaTime;
        if (_pauseTime <= 0 || PathSkipper.FastForward) {
            NextPath();
        }
    }
}
