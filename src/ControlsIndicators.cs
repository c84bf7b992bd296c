/*
 * Drives three text indicators and a focus marker from Indicators sets, with two priority levels.
 * An important set locks the display until ClearImportant is called, and ordinary sets passed in
 * meanwhile are only remembered. ClearIndicators blanks the display only if it still shows exactly
 * the given set, so a late clear cannot erase newer hints.
 */
using System;
using UnityEngine;

public class ControlsIndicators : MonoBehaviour
{
    [SerializeField]
    private TextTransition _leftIndicator;
    [SerializeField]
    private TextTransition _rightIndicator;
    [SerializeField]
    private TextTransition _centerIndicator;
    [SerializeField]
    private FocusIndicator _focuser;

    [Serializable]
    public struct Indicators
    {
        [field: SerializeField]
        [field: TextArea]
        public string Left { get; private set; }
        [field: SerializeField]
        [field: TextArea]
        public string Right { get; private set; }
        [field: SerializeField]
        [field: TextArea]
        public string Center { get; private set; }
        [field: SerializeField]
        public Transform Focus { get; private set; }
    }

    /// <summary>
    /// Last non-important set passed in, which ClearImportant puts back on screen.
    /// </summary>
    private Indicators _unimportantIndicators;

    public void ShowNewIndicators(Indicators indicate, bool important = false)
    {
        // While an important set is up, the screen is left alone, but the call still records the
        // set below.
        if (!_showingImportant)
        {
            _leftIndicator.Transition(indicate.Left);
            _rightIndicator.Transition(indicate.Right);
            _centerIndicator.Transition(indicate.Center);
            _focuser.ToFocus = indicate.Focus;
        }

        if (important)
        {
            _showingImportant = true;
        }
        else
        {
            _unimportantIndicators = indicate;
        }
    }

    private bool _showingImportant;

    public void ClearImportant()
    {
        _showingImportant = false;
        // If no ordinary set was ever shown, this redisplays the default struct, whose texts and
        // focus are null.
        ShowNewIndicators(_unimportantIndicators, false);
    }

    public void ClearIndicators(Indicators clear)
    {
        // Texts are compared against each TextTransition's Current, and the focus is compared by
        // reference.
        if (_leftIndicator.Current == clear.Left
            && _rightIndicator.Current == clear.Right
            && _centerIndicator.Current == clear.Center
            && _focuser.ToFocus == clear.Focus)
        {
            _leftIndicator.Transition(null);
            _rightIndicator.Transition(null);
            _centerIndicator.Transition(null);
            _focuser.ToFocus = null;
        }
    }
}
