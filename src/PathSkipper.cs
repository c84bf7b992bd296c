using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Controller for fast-forwarding animation paths. Put on one listening component, periodically
/// checked by ones paying attention to skipping.
/// </summary>
public class PathSkipper: MonoBehaviour {
    [SerializeField]
    private InputActionReference _skipInput;
    private static bool _hasSubscribed;
    public static bool FastForward { get; private set; }

    /// <summary>
    /// FastForward is static, shared by every path, and reset to false whenever a PathSkipper
    /// starts. It is true from the skip action's performed event until canceled, so it tracks a
    /// held input.
    /// </summary>
    private void Start() {
        FastForward = false;
        if (!_hasSubscribed) {
            _skipInput.action.Enable();
            _skipInput.action.performed += _ => FastForward = true;
            _skipInput.action.canceled += _ => FastForward = false;
            _hasSubscribed = true;
        }
    }
}
