/*
 * Copies the inspector-set colour palettes and face prefabs into static read-only arrays at Start,
 * then removes this component so only the statics remain.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem.Utilities;

public class IdentityManager : MonoBehaviour
{
  public static ReadOnlyArray<Color> PalettePrimary { get; private set; }
  public static ReadOnlyArray<Color> PaletteSecondary { get; private set; }
  public static ReadOnlyArray<GameObject> Faces { get; private set; }

  [SerializeField]
  private IdentityPalette[] _palettes;
  [Serializable]
  private struct IdentityPalette
  {
    public Color Primary;
    public Color Secondary;
  }

  [SerializeField]
  private GameObject[] _faces;


  private void Start()
  {
    // Primary and secondary arrays share indices, so one palette index picks a matched pair.
    PalettePrimary = _palettes.Select(static palette => palette.Primary).ToArray();
    PaletteSecondary = _palettes.Select(static palette => palette.Secondary).ToArray();
    Faces = _faces;

    Destroy(this);
  }
}
