/*
 * Arms on the first player entry by subscribing to the local player's movement switches. At the
 * first switch that leaves the player swinging, it shows its indicators and unsubscribes. Later
 * trigger entries are ignored.
 */
using UnityEngine;

public class IndicatorSwinging : IndicatorChanger
{
    private void OnTriggerEnter(Collider entered)
    {
        if (enabled && entered.GetComponentInParent<PlayerComponents>() != null)
        {
            PlayerMovement playerMov = PlayerComponents.LocalComponents.Movement;
            playerMov.OnSwitched += OnSwitchMovement;
            enabled = false;
        }
    }

    private void OnSwitchMovement()
    {
        if (PlayerComponents.LocalComponents.Movement.IsSwinging)
        {
            ShowIndicators();

            PlayerMovement playerMov = PlayerComponents.LocalComponents.Movement;
            playerMov.OnSwitched -= OnSwitchMovement;
        }
    }
}
