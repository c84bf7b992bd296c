/*
 * Handles typing and submitting a join code. Edits and the submit action only set flags, and
 * Update does the work. It normalises the text into LastCode. On submit, an 11-character code
 * becomes a dotted address, the client starts and the valid path is enabled; any other code
 * enables the invalid path. In both cases the code is added to _concatinated, padded to full
 * length.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using TMPro;

using Unity.Netcode;
using Unity.Netcode.Transports.UTP;

using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(TMP_InputField))]
public class JoinInput : MonoBehaviour
{
    [SerializeField] InputActionReference _enterInput;
    TMP_InputField _codeInput;

    [SerializeField] TMP_Text _concatinated;

    bool _entryDirty, _submitted;

    [SerializeField] BehaviourPath _pathSubmitValid;
    [SerializeField] BehaviourPath _pathSubmitInvalid;

    /// <summary>
    /// JoinDisplay reads this, and it is put back into the field on each enable.
    /// </summary>
    public static string LastCode { get; private set; }

    void OnEnable()
    {
        _codeInput = GetComponent<TMP_InputField>();
        _codeInput.text = LastCode;

        _enterInput.action.Enable();
        _enterInput.action.performed += OnSubmitCode;

        _submitted = false;
    }

    void OnDisable()
    {
        _enterInput.action.Disable();
        _enterInput.action.performed -= OnSubmitCode;
    }

    public void OnChangeCode()
    {
        _entryDirty = true;
    }

    void OnSubmitCode(InputAction.CallbackContext _)
    {
        _submitted = true;
    }

    void Update()
    {
        if (_entryDirty)
        {
            // Uppercases the text, drops everything that is not a hex digit, then adds a space
            // after each pair that has more text after it. For example, "ab12cd" becomes "AB 12
            // CD".
            _codeInput.text = Regex.Replace(Regex.Replace(_codeInput.text.ToUpper(), "[^A-F0-9]+", ""), ".{2}(?=.)", "$0 ");
            LastCode = _codeInput.text;
        }

        if (_submitted)
        {
            // After the normalising above, 11 characters means four hex pairs and three spaces.
            if (_codeInput.text.Length == 11)
            {
                // Each hex pair becomes its decimal byte, so "FF" becomes 255, and the bytes are
                // joined with dots.
                NetworkManager.Singleton.GetComponent<UnityTransport>().ConnectionData.Address = string.Join('.', _codeInput.text.Split(' ').Select(codePiece => Convert.ToByte(codePiece, 16).ToString()));
                NetworkManager.Singleton.StartClient();
                _pathSubmitValid.enabled = true;
            }
            else
            {
                _pathSubmitInvalid.enabled = true;
            }

            string toDisplay = _codeInput.text.Replace(' ', '-');
            // Pads the code with the tail of a blank template so it always shows 11 characters.
            // For example, "AB-12" (length 5) gets "-  -  " added and becomes "AB-12-  -  ".
            toDisplay = toDisplay + "  -  -  -  ".Substring(Math.Min(toDisplay.Length, 11));

            // A trailing <br> is kept at the end, so the code is inserted in front of it.
            if (_concatinated.text.EndsWith("<br>"))
            {
                _concatinated.text = _concatinated.text[..^4] + toDisplay + "<br>";
            }
            else
            {
                _concatinated.text += toDisplay;
            }
        }

        // The flags reset every frame, so each edit or submit is handled once. The caret then
        // moves to the end, because rewriting the text changes its length.
        _entryDirty = false;
        _submitted = false;
        _codeInput.MoveTextEnd(false);
    }
}
