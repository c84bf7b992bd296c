/*
 * Keeps the local player's movement forced into bracing on every switch until a player enters this
 * trigger, which removes that handler from the entering player's movement and re-enables the mode
 * display.
 */
using UnityEngine;

public class AllowSwingTrigger : MonoBehaviour
{
    [SerializeField]
    private ModeDisplay _reenableModes;

    private void Start()
    {
        PlayerComponents.LocalComponents.Movement.OnSwitched += PlayerComponents.LocalComponents.Movement.ForceBracing;
    }

    private void OnTriggerEnter(Collider entered)
    {
        var components = entered.GetComponentInParent<PlayerComponents>();
        if (components != null)
        {
            components.Movement.OnSwitched -= components.Movement.ForceBracing;

            _reenableModes.enabled = true;
        }
    }
}
