/*
 * Runs commands typed into a terminal. When the enter action fires, the typed text is matched
 * against a list of responses. A match invokes that response's event, and anything else enables a
 * fallback path. The line is then added to a running transcript unless the matched response skips
 * that step.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

[RequireComponent(typeof(TMP_InputField))]
public class TypingTerminal : MonoBehaviour
{
    [SerializeField] private InputActionReference _enterInput;
    private TMP_InputField _terminalInput;
    [SerializeField] private TMP_Text _concatinated;

    [System.Serializable]
    private class ResponseOption
    {
        [field: SerializeField] public string Response { get; private set; }
        [field: SerializeField] public UnityEvent Event { get; private set; }
        [field: SerializeField] public bool SkipConcat { get; private set; }
    }
    [SerializeField] private ResponseOption[] _validResponses;
    [SerializeField] private BehaviourPath _invalidResponsePath;

    private void OnEnable()
    {
        // The field is fetched before subscribing, so OnSubmitCommand always has it.
        _terminalInput = GetComponent<TMP_InputField>();
        _enterInput.action.Enable();
        _enterInput.action.performed += OnSubmitCommand;
    }

    private void OnDisable()
    {
        _enterInput.action.Disable();
        _enterInput.action.performed -= OnSubmitCommand;
    }

    /// <summary>Changes the input string to all lower case.</summary>
    public void OnChangeCommand()
    {
        _terminalInput.text = _terminalInput.text.ToLower();
    }

    private void OnSubmitCommand(InputAction.CallbackContext _)
    {
        // Only Response is lower-cased here. The comparison works when OnChangeCommand has already
        // lower-cased the input. The first match wins, and no match gives null.
        ResponseOption option = _validResponses.FirstOrDefault(potentialResponse => potentialResponse.Response.ToLower() == _terminalInput.text);
        // A match with no event set also enables the fallback path.
        if (option?.Event != null)
        {
            option.Event.Invoke();
        }
        else
        {
            _invalidResponsePath.enabled = true;
        }
        if (option == null || !option.SkipConcat)
        {
            // When the transcript ends in "<br>", those four characters are cut off and added back
            // after the new text, so the break stays last.
            if (_concatinated.text.EndsWith("<br>"))
            {
                _concatinated.text = _concatinated.text[..^4] + _terminalInput.text + "<br>";
            }
            else
            {
                _concatinated.text += _terminalInput.text;
            }
        }
    }
}
