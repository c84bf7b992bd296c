/*
 * Keeps one lobby player's id, name, face and palette, and mirrors each value onto a child text
 * and face display once Start has found them. Setters used before Start only store the value, and
 * Start then copies every stored value across, so values assigned before Start still appear.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Holds name and face for lobby list.
/// </summary>
public class LobbyEntry: MonoBehaviour {
    [System.NonSerialized]
    public ulong PlayerID;

    private string _name;

    private int _face;

    private int _palette;

    private TMP_Text _nameDisplay;

    private FaceDisplay _faceDisplay;

    /// <summary>
    /// This player's chosen name.
    /// </summary>
    public string Name {
        get => _name;
        set {
            _name = value;
            if (_nameDisplay != null) {
                _nameDisplay.text = value;
            }
        }
    }

    /// <summary>
    /// This player's chosen face.
    /// </summary>
    public int Face {
        get => _face;
        set {
            _face = value;
            if (_faceDisplay != null) {
                _faceDisplay.FaceID = value;
                _faceDisplay.Recreate();
            }
        }
    }

    /// <summary>
    /// Palette for decorating faces.
    /// </summary>
    public int Palette {
        get => _palette;
        set {
            _palette = value;
            if (_faceDisplay != null) {
                _faceDisplay.PaletteID = value;
                _faceDisplay.Recreate();
            }
        }
    }

    private void Start() {
        _nameDisplay = GetComponentInChildren<TMP_Text>();
        _nameDisplay.text = Name;
        _faceDisplay = GetComponentInChildren<FaceDisplay>();
        // Both IDs are set before the single Recreate, so the face is rebuilt once with the full
        // state instead of once per value.
        _faceDisplay.FaceID = Face;
        _faceDisplay.PaletteID = Palette;
        _faceDisplay.Recreate();
    }
}
