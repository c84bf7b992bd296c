/*
 * Base for one-shot dialog triggers. The first player to enter hands the subclass's TriggeredLines
 * to the DialogSource, stacking or replacing depending on _replace, and then disables itself. The
 * enabled check makes this one-shot, because Unity still sends trigger events to disabled
 * components.
 */
using UnityEngine;

public abstract class DialogTrigger : MonoBehaviour
{
    [SerializeField]
    private DialogSource _toSpeak;
    [SerializeField]
    private bool _replace;

    protected abstract DialogSource.DialogLine[] TriggeredLines { get; }

    private void OnTriggerEnter(Collider entered)
    {
        if (enabled && entered.GetComponentInParent<PlayerComponents>() != null)
        {
            if (!_replace)
            {
                _toSpeak.SpeakLines(TriggeredLines);
            }
            else
            {
                _toSpeak.ReplaceLines(TriggeredLines);
            }

            enabled = false;
        }
    }
}
