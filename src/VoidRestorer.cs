/*
 * Each physics step, moves any PlayerMovement object below _voidHeight back to this object's
 * position and logs it, scanning the whole scene every step.
 */
using UnityEngine;

public class VoidRestorer : MonoBehaviour
{
    [SerializeField]
    private float _voidHeight;

    private void FixedUpdate()
    {
        foreach (PlayerMovement player in FindObjectsByType<PlayerMovement>(FindObjectsSortMode.InstanceID))
        {
            if (player.transform.position.y < _voidHeight)
            {
                player.transform.position = transform.position;
                print("Player fell into void, restoring them to set position");
            }
        }
    }
}
