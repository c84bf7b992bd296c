/*
 * Shows its indicators when a player first enters this trigger, and ignores later entries.
 */
using UnityEngine;

public class IndicatorTrigger : IndicatorChanger
{
    private void OnTriggerEnter(Collider entered)
    {
        if (enabled && entered.GetComponentInParent<PlayerComponents>() != null)
        {
            ShowIndicators();
            enabled = false;
        }
    }
}
