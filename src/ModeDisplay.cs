/*
 * Each frame shows exactly one of three labels for the local player's movement: walk when not
 * swinging, swing when swinging without bracing, and brace when swinging and bracing.
 */
using UnityEngine;

/// <summary>
/// Shows the current move type.
/// </summary>
public class ModeDisplay: MonoBehaviour {
    [SerializeField]
    private GameObject _walkText;

    [SerializeField]
    private GameObject _swingText;

    [SerializeField]
    private GameObject _braceText;

    private void Update() {
        if (!PlayerComponents.LocalComponents.Movement.IsSwinging) {
            // Checking the wanted label first means the three SetActive calls run only when the
            // mode changes, not every frame.
            if (!_walkText.activeSelf) {
                _walkText.SetActive(true);
                _swingText.SetActive(false);
                _braceText.SetActive(false);
            }
        } else if (!PlayerComponents.LocalComponents.Movement.IsBracing) {
            if (!_swingText.activeSelf) {
                _walkText.SetActive(false);
                _swingText.SetActive(true);
                _braceText.SetActive(false);
            }
        } else {
            if (!_braceText.activeSelf) {
                _walkText.SetActive(false);
                _swingText.SetActive(false);
                _braceText.SetActive(true);
            }
        }
    }
}
