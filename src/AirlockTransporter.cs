/*
 * Each physics step, moves every Player-tagged object inside this side's sphere to the same local
 * offset at the paired transporter, whenever this side is shut and not the default side, or the
 * far door is open.
 */
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
public class AirlockTransporter : MonoBehaviour
{
    [SerializeField] private DoorOpener _thisDoor;
    [SerializeField] private DoorOpener _otherDoor;
    [SerializeField] private AirlockTransporter _otherTransport;
    [SerializeField] private bool _isDefault; // This side is the default for enter / exiting
    private SphereCollider _transportSphere;

    private void Start()
    {
        _transportSphere = GetComponent<SphereCollider>();
    }

    private void FixedUpdate()
    {
        // Parsed as (this door shut and not default) or far door open, so the default side
        // transports only while the far door is open.
        if (!_thisDoor.IsOpen.Value && !_isDefault || _otherDoor.IsOpen.Value)
        {
            var players = GameObject.FindGameObjectsWithTag("Player");
            foreach (var player in players)
            {
                if (!(Vector3.Distance(player.transform.position,
                        transform.TransformPoint(_transportSphere.center)) <= _transportSphere.radius)) continue;
                // Converting through this side's local space and back out of the paired
                // transporter's space keeps the player's offset, including rotation and scale.
                player.transform.position = _otherTransport.transform.TransformPoint(
                    transform.InverseTransformPoint(player.transform.position));
            }
        }
    }
}
