using System.IO;
using TMPro;
using UnityEngine;
using RectTransform = UnityEngine.RectTransform;
using Vector2 = UnityEngine.Vector2;

/// <summary>
/// Handles reacting to the UI options of the save/load menu.
/// </summary>
public class SaveLoadButtons: MonoBehaviour {
    [SerializeField]
    private GameObject _saveEntry;

    private SaveLoadOption _currentlySelected;

    /// <summary>
    /// Entries are only built when a save handler exists. The Saves folder must exist, or GetFiles
    /// throws.
    /// </summary>
    private void OnEnable() {
        if (SandboxSaveLoad.Handler != null) {
            string[] saveFiles = Directory.GetFiles(Application.persistentDataPath + "/Saves");
            int shown = 0;
            for (int i = 0; i < saveFiles.Length; i++) {
                // save files will automatically be .dat, don't evaluate anything else
                if (saveFiles[i].EndsWith(".dat")) {
                    string fileName = Path.GetFileName(saveFiles[i]);
                    // Strips the four-character ".dat" to get the save name, so "world1.dat" gives
                    // "world1".
                    string saveName = fileName[..^4];
                    RectTransform newEntry = Instantiate(_saveEntry, transform).GetComponent<RectTransform>();
                    // Position uses the index among the listed saves, so skipped files leave no
                    // gaps in the list.
                    newEntry.anchoredPosition = Vector2.down * (shown++ * newEntry.sizeDelta.y);
                    newEntry.GetComponent<TMP_Text>().text = saveName;
                    SaveLoadOption option = newEntry.GetComponent<SaveLoadOption>();
                    option.SaveRepresented = saveName;
                    // The entry matching the handler's current file starts selected and is tracked
                    // so SaveSwitched can unmark it later.
                    if (saveName == SandboxSaveLoad.Handler.FileName) {
                        _currentlySelected = option;
                        _currentlySelected.IsSelected = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Entries are rebuilt on each enable, so every child is destroyed on disable.
    /// </summary>
    private void OnDisable() {
        foreach (Transform child in transform) {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Internal callback to set the new save state.
    /// </summary>
    /// <param name="switchedTo">Option that switched to</param>
    public void SaveSwitched(SaveLoadOption switchedTo) {
        // Only unmarks the previous entry. The caller marks the new one.
        if (_currentlySelected != null) {
            _currentlySelected.IsSelected = false;
        }
        _currentlySelected = switchedTo;
    }

    public void PressSave() {
        SandboxSaveLoad.Handler.DoSave();
    }

    public void PressLoad() {
        SandboxSaveLoad.Handler.Load();
    }

    public void PressExplore() {
        System.Diagnostics.Process.Start(Application.persistentDataPath + "/Saves");
    }
}
