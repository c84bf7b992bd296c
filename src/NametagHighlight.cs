/*
 * Each frame, while the local player is not swinging, casts a ray from the main camera and, on
 * hitting a PlayerIdentity within sight range, shows that object's name tinted with its palette's
 * primary color; in every other case the text is cleared.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Displays the name of the player being viewed.
/// </summary>
[RequireComponent(typeof(TMP_Text))]
public class NametagHighlight: MonoBehaviour {
    private TMP_Text _nameText;
    [SerializeField]
    private float _sightRange;

    private void Start() {
        _nameText = GetComponent<TMP_Text>();
    }

    private void Update() {
        if (PlayerComponents.LocalComponents != null) {
            if (!PlayerComponents.LocalComponents.Movement.IsSwinging) {
                // The inverted mask makes the ray skip every collider on the Player layer.
                if (Physics.Raycast(
                    Camera.main.transform.position,
                    Camera.main.transform.forward,
                    out RaycastHit other,
                    _sightRange,
                    ~LayerMask.GetMask("Player"))) {
                    if (other.transform.TryGetComponent(out PlayerIdentity identityFound)) {
                        _nameText.text = identityFound.gameObject.name;
                        _nameText.color = IdentityManager.PalettePrimary[identityFound.PaletteID];
                        return;
                    }
                }
            }
        }
        _nameText.text = null;
    }
}
