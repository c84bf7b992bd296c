/*
 * Sizes one palette swatch to an equal share of its parent selector's width, places it by its
 * index, and reports that index to the selector when clicked.
 */
using UnityEngine;

/// <summary>
/// Displays one palette on the palette display.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class PaletteDisplay: MonoBehaviour, IPaletteSource {
    public int PaletteID {
        get {
            return _ownID;
        }
        set {
            _ownID = value;
        }
    }

    private int _ownID;
    private PaletteSelector _selector;

    private void Start() {
        _selector = GetComponentInParent<PaletteSelector>();
        RectTransform activeTransform = GetComponent<RectTransform>();
        // Example: selector width 300 and a starting x offset of 10 leave 280; with 8 palettes
        // each swatch is 35 wide, and ID 2 moves 70 to the right.
        float displayWidth = _selector.GetComponent<RectTransform>().sizeDelta.x - activeTransform.anchoredPosition.x * 2;
        activeTransform.sizeDelta = new Vector2(displayWidth / IdentityManager.PalettePrimary.Count, activeTransform.sizeDelta.y);
        activeTransform.anchoredPosition += Vector2.right * (activeTransform.sizeDelta.x * _ownID);
    }

    public void OnChangeSelection() {
        _selector.ChangePalette(_ownID);
    }
}
