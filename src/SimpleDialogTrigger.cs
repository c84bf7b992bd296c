/*
 * Dialog trigger whose lines are set directly in the inspector.
 */
using UnityEngine;

public class SimpleDialogTrigger : DialogTrigger
{
    [SerializeField]
    protected DialogSource.DialogLine[] _triggeredLines;
    protected override DialogSource.DialogLine[] TriggeredLines
    {
        get => _triggeredLines;
    }
}
