/*
 * Turns off this object's collider the first time the local player's movement switches into
 * swinging, then unsubscribes so later switches are ignored.
 */
using UnityEngine;

public class SwingWall : MonoBehaviour
{
    private void Start()
    {
        var movement = PlayerComponents.LocalComponents.Movement;
        movement.OnSwitched += OnSwitchMovement;
    }

    private void OnSwitchMovement()
    {
        if (PlayerComponents.LocalComponents.Movement.IsSwinging)
        {
            GetComponent<Collider>().enabled = false;

            var movement = PlayerComponents.LocalComponents.Movement;
            movement.OnSwitched -= OnSwitchMovement;
        }
    }
}
