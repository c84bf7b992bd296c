/*
 * Shows its indicators the first time the RepairTask reports a non-problematic state, then
 * disables itself, which also unsubscribes.
 */
using UnityEngine;

public class IndicatorTaskFixed : IndicatorChanger
{
    [SerializeField]
    private RepairTask _needsFixing;

    private void Start()
    {
        _needsFixing.OnTaskStateChange += OnTaskStateChange;
    }

    private void OnDisable()
    {
        _needsFixing.OnTaskStateChange -= OnTaskStateChange;
    }

    private void OnTaskStateChange(RepairTask changing)
    {
        if (!changing.IsProblematic)
        {
            ShowIndicators();
            enabled = false;
        }
    }
}
