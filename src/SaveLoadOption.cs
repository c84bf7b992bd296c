using TMPro;
using UnityEngine;

/// <summary>
/// An entry on the save/load menu, for a save on the player's disk.
/// </summary>
public class SaveLoadOption: MonoBehaviour {
    public string SaveRepresented { get; set; }

    private SaveLoadButtons _saveLoad;
    [SerializeField]
    private TMP_Text _whileSelected;
    /// <summary>
    /// Selection state lives in the indicator text's enabled flag, not in a separate field.
    /// </summary>
    public bool IsSelected {
        get => _whileSelected.enabled;
        set => _whileSelected.enabled = value;
    }
    
    private void Start() {
        _saveLoad = GetComponentInParent<SaveLoadButtons>();
    }
    
    /// <summary>
    /// Selects this save.
    /// </summary>
    public void PickSave() {
        // SaveSwitched runs first so the previous entry is unmarked before this one is marked.
        // Picking the same entry twice therefore still leaves it selected.
        _saveLoad.SaveSwitched(this);
        IsSelected = true;
        SandboxSaveLoad.Handler.FileName = SaveRepresented;
    }

    /// <summary>
    /// Sets the save as no longer selected.
    /// </summary>
    public void SwitchedAway() {
        IsSelected = false;
    }
}
