/*
 * Colors a Light, or a UI Image, from the parent IPaletteSource's PaletteID, indexing
 * IdentityManager's static palette arrays once at Start.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Light))]
public class IdentityLight : MonoBehaviour
{
    private void Start()
    {
        var parent = GetComponentInParent<IPaletteSource>();
        int id = parent.PaletteID;
        GetComponent<Light>().color = IdentityManager.PalettePrimary[id];
    }
}
public class IdentityRecolor : MonoBehaviour
{
    /// <summary>
    /// Selects PalettePrimary when true and PaletteSecondary when false.
    /// </summary>
    [SerializeField] private bool _isPrimary = true;
    private void Start()
    {
        var parent = GetComponentInParent<IPaletteSource>();
        int id = parent.PaletteID;
        if (_isPrimary)
        {
            GetComponent<Image>().color = IdentityManager.PalettePrimary[id];
        }
        else
        {
            GetComponent<Image>().color = IdentityManager.PaletteSecondary[id];
        }
    }
}
