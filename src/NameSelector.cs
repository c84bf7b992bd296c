using TMPro;
using UnityEngine;

/// <summary>
/// Handles a player's name and its changing.
/// </summary>
[RequireComponent(typeof(TMP_InputField))]
public class NameSelector: MonoBehaviour {
    private Lobby _lobby;

    private TMP_InputField _nameInput;

    private void Start() {
        _lobby = GetComponentInParent<Lobby>();
        _nameInput = GetComponent<TMP_InputField>();
        string savedName = PlayerPrefs.GetString("LastName");
        // A missing or empty preference falls back to "Unnamed" and is written back, so the first
        // name sent to the lobby is never empty.
        if (string.IsNullOrEmpty(savedName)) {
            PlayerPrefs.SetString("LastName", "Unnamed");
            savedName = "Unnamed";
        }
        _nameInput.text = savedName;
        _lobby.SendNewName(savedName);
    }

    /// <summary>
    /// Changes the local player's name.
    /// </summary>
    /// <param name="newName">Name to change to, 32 chars max.</param>
    public void OnChangeName(string newName) {
        // Stored before sending so the next Start restores the last typed name.
        PlayerPrefs.SetString("LastName", newName);
        _lobby.SendNewName(newName);
    }
}
