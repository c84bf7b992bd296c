/*
 * Local-player only: each physics step, if the player has a parent that moved since the last step
 * and the player is not swinging, the CharacterController is turned off and on so it adopts the
 * position the parent carried it to.
 */
using UnityEngine;

/// <summary>
/// Prevents player from hitting surface they grappled while walking.
/// </summary>
[RequireComponent(typeof(CharacterController), typeof(PlayerMovement))]
public class ParentFollower : MonoBehaviour
{
    private CharacterController _followingControl;
    private PlayerMovement _movement;

    private Vector3 _previousParental;

    private void Start()
    {
        _followingControl = GetComponent<CharacterController>();
        _movement = GetComponent<PlayerMovement>();
        if (!_movement.IsLocalPlayer)
        {
            enabled = false;
        }
    }

    private void FixedUpdate()
    {
        if (transform.parent != null)
        {
            if (!_movement.IsSwinging && _previousParental != transform.parent.position)
            {
                _followingControl.enabled = false;
                _followingControl.enabled = true;
            }
            // The position is recorded even while swinging, so a stop after swinging compares
            // against the latest step.
            _previousParental = transform.parent.position;
        }
    }
}
