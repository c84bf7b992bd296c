/*
 * Raises the resume hints as important whenever the RepairTask becomes problematic, and releases
 * them through ClearImportant when it stops being problematic.
 */
using UnityEngine;

public class TaskResumeIndicators : MonoBehaviour
{
    [SerializeField]
    private RepairTask _needsFixing;
    [SerializeField]
    private ControlsIndicators _toIndicate;
    [SerializeField]
    private ControlsIndicators.Indicators _resumeIndication;

    private bool _causedBefore;

    private void OnEnable()
    {
        _needsFixing.OnTaskStateChange += OnTaskStateChange;
    }

    private void OnDisable()
    {
        _needsFixing.OnTaskStateChange -= OnTaskStateChange;
    }

    private void OnTaskStateChange(RepairTask changing)
    {
        // The first state change this component ever receives is skipped, because _causedBefore is
        // never reset, even across re-enables.
        if (!_causedBefore)
        {
            _causedBefore = true;
            return;
        }
        if (changing.IsProblematic)
        {
            _toIndicate.ShowNewIndicators(_resumeIndication, true);
        }
        else
        {
            _toIndicate.ClearImportant();
        }
    }
}
