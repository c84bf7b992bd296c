using UnityEngine;
using Unity.Netcode;

/// <summary>
/// Debug object which destroys objects with the Removable tag, server-sided.
/// </summary>
public class DebugDeleter : PhysicsConfigGrabbable
{
    /// <summary>
    /// Mark the gesture as an aiming gesture.
    /// </summary>
    public override void OnUse()
    {
        GrabbedBy.GestureSystem.CurrentGesture = GestureTarget.Gesture.Aim;
    }

    /// <summary>
    /// Reset the player hand gesture and delete the pointed object from the scene.
    /// </summary>
    public override void OnStopUse()
    {
        GrabbedBy.GestureSystem.CurrentGesture = GestureTarget.Gesture.Hold;
        // Only the holder's client casts. Both player layers are excluded so the ray does not stop
        // on a player body.
        if (GrabbedBy.IsLocalPlayer && Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out RaycastHit hit, Mathf.Infinity, ~LayerMask.GetMask("Player", "OtherPlayer")))
        {
            // Only a NetworkObject on the hit transform itself is sent, not one on a parent.
            if (hit.transform.TryGetComponent(out NetworkObject shouldRemove))
            {
                RemoveObjectRPC(shouldRemove);
            }
        }
    }

    [Rpc(SendTo.Server)]
    private void RemoveObjectRPC(NetworkObjectReference netRef)
    {
        // Check to ensure there wasn't any variance in the networked flag.
        GameObject delete = netRef;
        // The tag is checked on the server, so a client's view of the tag cannot decide what gets
        // destroyed.
        if (delete.CompareTag("Removable") || delete.CompareTag("PlayerBuilt"))
        {
            Destroy(delete);
        }
    }
}
