/*
 * Drives a networked grapple: Grapple arms a per-physics-step camera cast, and the first hit locks
 * the LockOnHand onto the surface and switches on the SpringJoint through everyone-targeted RPCs.
 * The component starts disabled, and while disabled the joint's spring and damper stay at zero.
 * Ungrapple broadcasts the release, which unlocks the hand, resets the fingers and zeroes the
 * joint again. The Inspector spring and damper values are cached once and copied back each time a
 * grapple lands. The gesture system shows the reach pose while firing and is switched off while
 * grappled.
 */
using UnityEngine;
using Unity.Netcode;

/// <summary>
/// Where most of the grappling function is called by Character Components initially
/// </summary>
[RequireComponent(typeof(Rigidbody), typeof(SpringJoint), typeof(LockOnHand))]
public class GrappleHand : NetworkBehaviour
{
    private LockOnHand _lockOn;

    [SerializeField] private GestureTarget _gestureSystem; // Fun gestures

    // Configuration
    [SerializeField] private float _grappleLength;
    [SerializeField] private float _grappleRadius;
    [SerializeField] private float _grappleSurfaceSpacing;

    private SpringJoint _grappleJoint;
    private float _grappleSpring;
    private float _grappleDamper;

    public bool IsGrappled { get; private set; }

    private bool _isGrappling;

    private void Awake()
    {
        _lockOn = GetComponent<LockOnHand>();
        _grappleJoint = GetComponent<SpringJoint>();
        // The Inspector spring and damper are saved here because the joint itself is zeroed
        // whenever no grapple is active, and SyncGrappleRPC restores these saved values.
        _grappleSpring = _grappleJoint.spring;
        _grappleDamper = _grappleJoint.damper;
        enabled = false;
    }
    private void OnEnable()
    {
        _lockOn.UnlockLocal();
        _gestureSystem.enabled = true;
        _gestureSystem.CurrentGesture = GestureTarget.Gesture.Grapple;
    }
    private void OnDisable()
    {
        // With spring and damper at zero, the joint still exists but pulls with no force, so
        // turning the component off acts as a release.
        _grappleJoint.spring = 0;
        _grappleJoint.damper = 0;
        _isGrappling = false;
        IsGrappled = false;
    }

    /// <summary>
    /// Called when player fires a grapple
    /// </summary>
    public void Grapple()
    {
        // The flag is set only on the caller's machine, so only that machine runs the casts in
        // FixedUpdate, while the reach gesture goes to every peer.
        _isGrappling = true;
        ReachHandRPC();
    }
    /// <summary>
    /// Called when player unclenches the grip
    /// </summary>
    public void Ungrapple()
    {
        _isGrappling = false;
        SyncGrappleRPC(false);
    }

    private void FixedUpdate()
    {
        // The cast repeats every physics step until something is hit, so holding the grapple keeps
        // searching along the current view.
        if (_isGrappling)
        {
            // The thin ray is tried first for exact aim. The sphere cast runs only if the ray
            // misses, and it overwrites hit. The Player layer is excluded so the cast cannot
            // hit the shooter.
            if (Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out RaycastHit hit, _grappleLength, ~LayerMask.GetMask("Player")) || Physics.SphereCast(Camera.main.transform.position, _grappleRadius, Camera.main.transform.forward, out hit, _grappleLength, ~LayerMask.GetMask("Player")))
            {
                // GrappleRelative is checked before NetworkObject, so a marked child wins over its
                // networked root. The anchor point sits _grappleSurfaceSpacing out along the
                // normal, and the rotation faces into the surface, e.g. normal (0,1,0) gives a
                // forward of (0,-1,0).
                GrappleRelative lockedGrappleRelative = hit.transform.GetComponentInParent<GrappleRelative>();
                if (lockedGrappleRelative != null)
                {
                    _lockOn.ObjectLockedRPC(lockedGrappleRelative, lockedGrappleRelative.transform.InverseTransformPoint(hit.point + hit.normal * _grappleSurfaceSpacing), Quaternion.LookRotation(lockedGrappleRelative.transform.InverseTransformDirection(-hit.normal), Vector3.up));
                }
                else
                {
                    NetworkObject lockedGrappleNetObject = hit.transform.GetComponentInParent<NetworkObject>();
                    if (lockedGrappleNetObject != null)
                    {
                        _lockOn.ObjectLockedRPC(lockedGrappleNetObject, lockedGrappleNetObject.transform.InverseTransformPoint(hit.point + hit.normal * _grappleSurfaceSpacing), Quaternion.LookRotation(lockedGrappleNetObject.transform.InverseTransformDirection(-hit.normal), Vector3.up));
                    }
                    else
                    {
                        // With no networked parent, the world-space point and rotation are sent as
                        // they are and stay fixed in the world.
                        _lockOn.ObjectLockedRPC(hit.point + hit.normal * _grappleSurfaceSpacing, Quaternion.LookRotation(-hit.normal));
                    }
                }

                // The flag is cleared before the sync so that the next physics step does not lock
                // again.
                _isGrappling = false;
                SyncGrappleRPC(true);
            }
        }
    }

    [Rpc(SendTo.Everyone)]
    private void ReachHandRPC()
    {
        _gestureSystem.CurrentGesture = GestureTarget.Gesture.GrappleReach;
    }

    [Rpc(SendTo.Everyone)]
    private void SyncGrappleRPC(bool nowGrappled)
    {
        IsGrappled = nowGrappled;
        // Gestures are off while attached and back on after release, and in both cases the gesture
        // returns to Grapple from GrappleReach.
        _gestureSystem.enabled = !nowGrappled;
        _gestureSystem.CurrentGesture = GestureTarget.Gesture.Grapple;
        if (nowGrappled)
        {
            _grappleJoint.spring = _grappleSpring;
            _grappleJoint.damper = _grappleDamper;
        }
        else
        {
            _lockOn.UnlockLocal(true);
            _grappleJoint.spring = 0;
            _grappleJoint.damper = 0;
        }
    }
}
