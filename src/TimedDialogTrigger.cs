/*
 * Chooses dialog lines by how long this component has run. _timer adds up frame time, and
 * TriggeredLines picks the short, medium or long set by comparing it with _shortTime and
 * _longTime, then adds _defaultLines. For example, with 30 and 90, a timer of 45 gives the medium
 * lines.
 */
using System.Linq;

using UnityEngine;
using UnityEngine.InputSystem;

public class TimedDialogTrigger : DialogTrigger
{
    [SerializeField] DialogSource.DialogLine[] _shortLines;
    [SerializeField] float _shortTime;

    [SerializeField] DialogSource.DialogLine[] _mediumLines;
    [SerializeField] float _longTime;

    [SerializeField] DialogSource.DialogLine[] _longLines;
    [SerializeField][Space(6f)] DialogSource.DialogLine[] _defaultLines;

    float _timer;

    protected override DialogSource.DialogLine[] TriggeredLines
    {
        get
        {
            // The comparisons are strict, so a timer exactly equal to _longTime still gets the
            // medium lines.
            if (_timer > _longTime)
            {
                return _longLines.Concat(_defaultLines).ToArray();
            }
            else if (_timer > _shortTime)
            {
                return _mediumLines.Concat(_defaultLines).ToArray();
            }
            return _shortLines.Concat(_defaultLines).ToArray();
        }
    }

    void Update()
    {
        _timer += Time.deltaTime;
    }
}
