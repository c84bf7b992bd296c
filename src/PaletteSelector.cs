using UnityEngine;

/// <summary>
/// Displays a list of all possible player palettes.
/// </summary>
public class PaletteSelector: MonoBehaviour {
    public int Selected { get; private set; }

    private Lobby _lobby;
    [SerializeField]
    private FaceSelector _faceSelector;
    [SerializeField]
    private GameObject _palettePrefab;

    /// <summary>
    /// Read in Awake so Selected is set before any Start runs. A missing key gives 0.
    /// </summary>
    private void Awake() {
        Selected = PlayerPrefs.GetInt("LastPalette");
    }

    private void Start() {
        _lobby = GetComponentInParent<Lobby>();
        _lobby.SendNewPalette(Selected);
        // One display per palette. PaletteID is assigned right after Instantiate, before the
        // display's Start uses it for its position.
        for (int i = 0; i < IdentityManager.PalettePrimary.Count; i++) {
            Instantiate(_palettePrefab, transform).GetComponent<PaletteDisplay>().PaletteID = i;
        }
    }

    /// <summary>
    /// Changes the selected palette.
    /// </summary>
    /// <param name="newPalette">Palette to change to.</param>
    public void ChangePalette(int newPalette) {
        Selected = newPalette;
        PlayerPrefs.SetInt("LastPalette", newPalette);
        _faceSelector.Recreate();
        _lobby.SendNewPalette(Selected);
    }
}
