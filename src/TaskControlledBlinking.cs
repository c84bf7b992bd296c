/*
 * Turns the BlinkingLight on while any watched RepairTask is problematic, and off once all are
 * resolved. It subscribes to their state events while enabled.
 */
using UnityEngine;

[RequireComponent(typeof(BlinkingLight))]
public class TaskControlledBlinking : MonoBehaviour
{
    [SerializeField] private RepairTask[] _controlledBy;
    private BlinkingLight _toControl;

    private void OnEnable()
    {
        _toControl = GetComponent<BlinkingLight>();
        foreach (var task in _controlledBy)
        {
            task.OnTaskStateChange += OnTaskStateChange;
        }
    }

    private void OnDisable()
    {
        foreach (var task in _controlledBy)
        {
            task.OnTaskStateChange -= OnTaskStateChange;
        }
    }

    private void OnTaskStateChange(RepairTask changing)
    {
        // A task becoming fine disables the light only if every watched task is fine. Any task
        // becoming problematic enables it directly.
        if(!changing.IsProblematic)
        {
            foreach (var task in _controlledBy)
            {
                if(task.IsProblematic) return;
            }
            _toControl.enabled = false;
        }
        else
        {
            _toControl.enabled = true;
        }
    }
}
