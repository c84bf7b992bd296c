using TMPro;
using UnityEngine;

/// <summary>
/// (Path) For displaying text in a "computer display" fashion. Only one public line per list element. Does not
/// rely on TMPro typewriter automator due to need to implement applied tags.
/// </summary>
[RequireComponent(typeof(TMP_Text))]
public class TerminalText: BehaviourPath {
    private TMP_Text _terminalDisplay;
    [SerializeField, Space(8)]
    private bool _antiBreak;
    [SerializeField]
    private string[] _shownLines;
    private int _currentChar;
    private int _currentLine;
    [SerializeField]
    private float _waitTime;
    private float _waitRemaining;
    
    private const float FastTime = 0.0125f;

    /// <summary>
    /// Position resets on every enable so the lines can replay. Existing text is kept and appended
    /// to.
    /// </summary>
    private void OnEnable() {
        _terminalDisplay = GetComponent<TMP_Text>();
        _currentChar = 0;
        _currentLine = 0;
        // With _antiBreak, a trailing <br> from an earlier run is removed so output continues on
        // that line. [..^4] drops exactly the four characters of "<br>".
        if (_antiBreak && _terminalDisplay.text.EndsWith("<br>")) {
            _terminalDisplay.text = _terminalDisplay.text[..^4];
        }
    }

    private void Update() {
        _waitRemaining -= Time.deltaTime;
        if (_waitRemaining > 0 && !PathSkipper.FastForward) {
            // Not enough time has passed, and we can't speed up to the next character
            return;
        }
        // The wait restarts instead of carrying leftover time, so normal speed adds at most one
        // character per frame.
        _waitRemaining = _waitTime;
        
        // Add next character
        AddNextCharacter();

        if (PathSkipper.FastForward) {
            // Skip multiple characters until out of time, new wait character ready
            for (float overstep = Time.deltaTime - FastTime; overstep > 0; overstep -= FastTime) {
                // enabled turns false once NextPath runs, which stops further characters.
                if (enabled) {
                    AddNextCharacter();
                }
            }
        }
    }

    private void AddNextCharacter() {
        // A break is appended after every line, including the last, before NextPath is reached.
        // An empty line adds only its break, and the next line goes on in the same call.
        while (_currentChar >= _shownLines[_currentLine].Length) {
            _currentChar = 0;
            _currentLine++;
            _terminalDisplay.text += "<br>";
            if (_currentLine >= _shownLines.Length) {
                NextPath();
                return;
            }
        }

        _terminalDisplay.text += _shownLines[_currentLine][_currentChar];
        _currentChar++;
    }
}
