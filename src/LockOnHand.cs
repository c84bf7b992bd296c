/*
 * Pins the hand to a grapple point on every peer and releases it. A lock RPC resolves its
 * reference to a local transform, stores a pose relative to that transform, or a world pose when
 * there is none, and re-applies it each physics step. While locked, the target's colliders ignore
 * the hand collider and HandReturn is paused. Unlocking undoes both.
 */
using UnityEngine;
using Unity.Netcode;

/// <summary>
/// To be attached to the hand/bigfinger pair
/// Manages the parenting to object and attaching/unlocking properly on all machines
/// </summary>
[RequireComponent(typeof(Collider), typeof(HandReturn))]
public class LockOnHand : DesyncNetworkTransform
{
    private Transform _lockTarget;
    private Vector3 _lockPosition;
    private Quaternion _lockRotation;
    private Collider[] _ignoring = { };

    private Collider _lockOnCollider;
    private BigFingers _fingers;
    private HandReturn _returner;

    public bool IsLocked { get; private set; }

    protected override bool OnIsServerAuthoritative()
    {
        // Returning false makes the owning client, not the server, authoritative over this
        // transform.
        return false;
    }

    private void Start()
    {
        _lockOnCollider = GetComponent<Collider>();
        _fingers = GetComponent<BigFingers>();
        _returner = GetComponent<HandReturn>();
    }

    private void FixedUpdate()
    {
        if (IsLocked)
        {
            RelockPosition();
        }
    }

    private void RelockPosition()
    {
        if (_lockTarget != null)
        {
            transform.SetPositionAndRotation(_lockTarget.TransformPoint(_lockPosition), _lockTarget.rotation * _lockRotation);
        }
        else
        {
            // Unity's overloaded == treats a destroyed object as null, but ?. tests the real
            // reference, so this branch runs when the target was destroyed; the hand then captures
            // and holds its current world pose.
            if (_lockTarget?.GetInstanceID() != null)
            {
                _lockPosition = transform.position;
                _lockRotation = transform.rotation;
            }
            transform.SetPositionAndRotation(_lockPosition, _lockRotation);
        }
    }

    [Rpc(SendTo.Everyone)]
    public void ObjectLockedRPC(NetworkBehaviourReference target, Vector3 sentPos, Quaternion sentRot)
    {
        // Each peer resolves the reference to its own copy of the object, so sentPos and sentRot
        // are applied in that object's local space.
        ObjectLockedLocal(((NetworkBehaviour)target).transform, sentPos, sentRot);
    }
    [Rpc(SendTo.Everyone)]
    public void ObjectLockedRPC(NetworkObjectReference target, Vector3 sentPos, Quaternion sentRot)
    {
        ObjectLockedLocal(((GameObject)target).transform, sentPos, sentRot);
    }
    [Rpc(SendTo.Everyone)]
    public void ObjectLockedRPC(Vector3 sentPos, Quaternion sentRot)
    {
        ObjectLockedLocal(null, sentPos, sentRot);
    }

    /// <summary>
    /// Parents position relative to the target and stops being controlled by network transform
    /// </summary>
    public void ObjectLockedLocal(Transform target, Vector3 localPos, Quaternion localRot, bool redoFingers = true)
    {
        IsLocked = true;
        _lockTarget = target;
        _lockPosition = localPos;
        _lockRotation = localRot;
        if (target != null)
        {
            // Every collider under the target is ignored, so the hand cannot push against what it
            // is pinned to. The list is kept for UnlockLocal to restore.
            _ignoring = target.GetComponentsInChildren<Collider>();
            foreach (var toIgnore in _ignoring)
            {
                Physics.IgnoreCollision(_lockOnCollider, toIgnore);
            }
        }
        _returner.enabled = false;
        // Only non-owners call AllowDesync, because the owner already has authority over the
        // transform.
        if (!IsOwner)
        {
            AllowDesync();
        }
        RelockPosition();
        if (redoFingers)
        {
            _fingers.ForceRotationViaContact();
        }
    }

    [Rpc(SendTo.Everyone)]
    public void UnlockRPC()
    {
        UnlockLocal();
    }

    /// <summary>
    /// Stops being parented to other transform and is controlled by NetworkTransforms again
    /// </summary>
    public void UnlockLocal(bool undoFingers = false)
    {
        IsLocked = false;
        foreach (var toIgnore in _ignoring)
        {
            Physics.IgnoreCollision(_lockOnCollider, toIgnore, false);
        }
        // The array is cleared so that a second unlock does not touch these colliders again.
        _ignoring = new Collider[] { };
        _returner.enabled = true;
        if (IsOwner)
        {
            Interpolate = false;
        }
        if (undoFingers)
        {
            _fingers.ResetForceRotation();
        }
    }
}
