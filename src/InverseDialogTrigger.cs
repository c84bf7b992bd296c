/*
 * Speaks its lines only if a player stays inside the trigger for _waitTime seconds. Entry starts a
 * timer that Update advances. Leaving first cancels the timer and disables the component for good.
 * Both outcomes disable it, so the lines play at most once, stacked onto the DialogSource queue.
 */
using UnityEngine;

public class InverseDialogTrigger : MonoBehaviour
{
    [SerializeField]
    private DialogSource _toSpeak;
    [SerializeField]
    private float _waitTime;
    [field: SerializeField]
    protected DialogSource.DialogLine[] TriggeredLines { get; private set; }

    private float _timeWaited;
    private bool _timerStarted;

    private void OnTriggerEnter(Collider entered)
    {
        if (enabled && entered.GetComponentInParent<PlayerComponents>() != null)
        {
            _timerStarted = true;
        }
    }

    private void OnTriggerExit(Collider exited)
    {
        if (enabled && exited.GetComponentInParent<PlayerComponents>() != null)
        {
            _timerStarted = false;
            enabled = false;
            _timeWaited = 0;
        }
    }

    private void Update()
    {
        if (_timerStarted)
        {
            _timeWaited += Time.deltaTime;
            if (_timeWaited >= _waitTime)
            {
                _toSpeak.SpeakLines(TriggeredLines);
                enabled = false;
            }
        }
    }
}
