using UnityEngine;

/// <summary>
/// Parent class for invokable behviours that can lead to other behaviours
/// </summary>
public class BehaviourPath: MonoBehaviour {
    [SerializeField]
    private BehaviourPath _pathNext;
    
    /// <summary>
    /// Disables self, then starts the next path
    /// </summary>
    protected void NextPath() {
        // Self is disabled first. The next step's OnEnable runs inside this call and may chain
        // further. A null next ends the path.
        enabled = false;
        if (_pathNext != null) {
            _pathNext.enabled = true;
        }
    }
}
