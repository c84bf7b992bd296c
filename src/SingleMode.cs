/*
 * Active only in one movement mode: each time the local player's movement switches, it shows
 * exactly when IsSwinging equals _activeWhenSwinging. The handler is removed only in OnDestroy, so
 * it keeps working while the object is hidden.
 */
using UnityEngine;

public class SingleMode : MonoBehaviour
{
    [SerializeField] bool _activeWhenSwinging;

    void Start()
    {
        PlayerMovement movement = PlayerComponents.LocalComponents.Movement;
        movement.OnSwitched += OnSwitchMovement;
    }

    void OnSwitchMovement()
    {
        gameObject.SetActive(_activeWhenSwinging == PlayerComponents.LocalComponents.Movement.IsSwinging);
    }

    void OnDestroy()
    {
        PlayerMovement movement = PlayerComponents.LocalComponents.Movement;
        movement.OnSwitched -= OnSwitchMovement;
    }
}
