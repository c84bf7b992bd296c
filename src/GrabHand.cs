/*
 * Handles one player hand's grabbing, using, pocketing and retrieving of items over Netcode for
 * GameObjects. Input callbacks run on the owning client: a grab is applied locally at once, then
 * the server rechecks it in VerifySyncGrabRPC and broadcasts SyncGrabRPC, which confirms the grab
 * on the owner and, on other peers, takes the item from any hand that held it. Drops, use,
 * pocketing and gestures go out as owner RPCs that run on every peer, so each peer's copy of this
 * hand tracks the same held item. Switching movement to swinging gives grab input to the grapple
 * and drops or pockets the held item; switching back poses it in the hand again.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Netcode;

/// <summary>
/// The three required siblings are fetched in Start and drive locking, finger poses and grappling
/// while an item is held or the player swings.
/// </summary>
[RequireComponent(typeof(GrappleHand), typeof(LockOnHand), typeof(BigFingers))]
public class GrabHand : NetworkBehaviour, IBindable
{
    /// <summary>
    /// Found on a parent in Start; it gives the movement state, whose OnSwitched event this hand
    /// listens to, and the item system used for pocketing.
    /// </summary>
    private PlayerComponents _componentSet;
    private LockOnHand _lockOn;
    private BigFingers _fingers;
    private GrappleHand _grapple;

    [SerializeField] private InputActionReference _grabInput;
    [SerializeField] private InputActionReference _useInput;
    [SerializeField] private InputActionReference _pocketInput;

    /// <summary>
    /// Chooses which pocket slot this hand uses when passed to ItemSystem.TryPocketItem and
    /// TryRetrieveItem.
    /// </summary>
    [field: SerializeField] public bool IsLeft { get; private set; }
    /// <summary>
    /// Maximum distance of the grab raycast from the main camera.
    /// </summary>
    [SerializeField] private float _grabRange;

    [field: SerializeField] public GestureTarget GestureSystem { get; private set; }

    /// <summary>
    /// This peer's view of what the hand holds; null when empty. Every RPC below reads or changes
    /// it locally on each peer.
    /// </summary>
    private Grabbable _grabbedItem;

    public bool IsGrabbed => _grabbedItem != null;

    /// <summary>
    /// Set when a use starts so that releasing the use button sends StopUseItemRPC only after a
    /// matching UseItemRPC; cleared when the item is dropped by retracting.
    /// </summary>
    private bool _wasUsing = false;

    private void Start()
    {
        _componentSet = GetComponentInParent<PlayerComponents>();
        _componentSet.Movement.OnSwitched += OnSwitchMovement;

        _lockOn = GetComponent<LockOnHand>();
        _fingers = GetComponent<BigFingers>();
        _grapple = GetComponent<GrappleHand>();
    }

    private void OnEnable()
    {
        // Start subscribes the first time; a later enable undoes OnDisable.
        if (_componentSet != null)
            _componentSet.Movement.OnSwitched += OnSwitchMovement;
    }

    private void OnDisable()
    {
        _componentSet.Movement.OnSwitched -= OnSwitchMovement;
    }

    /// <summary>
    /// Enables the three actions and hooks their handlers; Unbind reverses every step. Each call
    /// adds the handlers again, so calls must alternate.
    /// </summary>
    public void Bind()
    {
        _grabInput.action.Enable();
        _grabInput.action.performed += OnGrabInput;
        _grabInput.action.canceled += OnRetractInput;

        _useInput.action.Enable();
        _useInput.action.performed +=  OnUseItem;
        _useInput.action.canceled += OnStopUseItem;

        _pocketInput.action.Enable();
        _pocketInput.action.performed += OnPocketItem;
    }

    public void Unbind()
    {
        _grabInput.action.Disable();
        _grabInput.action.performed -= OnGrabInput;
        _grabInput.action.canceled -= OnRetractInput;

        _useInput.action.Disable();
        _useInput.action.performed -= OnUseItem;
        _useInput.action.canceled -= OnStopUseItem;

        _pocketInput.action.Disable();
        _pocketInput.action.performed -= OnPocketItem;
    }

    /// <summary>
    /// Grab press: while swinging it fires the grapple; with an item already held it only sends the
    /// Reach gesture, which sets up the drop on release; otherwise it tries to pick up what the
    /// camera points at.
    /// </summary>
    public void OnGrabInput(InputAction.CallbackContext _)
    {
        if (_componentSet.Movement.IsSwinging)
            _grapple.Grapple();
        else
        {
            if (_grabbedItem != null)
                ReachHandRPC();
            else
            {
                // The mask leaves out the Player layer, so this player's body and any item it
                // already holds, which is moved to that layer below, cannot block or be hit by the
                // ray.
                if (Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out RaycastHit hit, _grabRange, ~LayerMask.GetMask("Player")))
                {
                    Grabbable newItem = hit.collider.GetComponentInParent<Grabbable>();
                    if (newItem != null && newItem.CanBeGrabbed)
                    {
                        // Moving every child, inactive ones included, to the Player layer keeps
                        // the held item out of later grab raycasts.
                        foreach (Transform trans in newItem.GetComponentsInChildren<Transform>(true))
                            trans.gameObject.layer = LayerMask.NameToLayer("Player");

                        _grabbedItem = newItem;
                        // The grab is optimistic: it is shown now and marked unverified until the
                        // server's SyncGrabRPC comes back for this same item.
                        _grabVerified = false;
                        newItem.GrabbedBy = this;
                        newItem.OnGrabLocal();
                        ShowInHand(newItem);
                        VerifySyncGrabRPC(newItem);
                    }
                    else
                        ReachHandRPC();
                }
                else
                    ReachHandRPC();
            }
        }
    }
    /// <summary>
    /// Grab release: while swinging it ends the grapple; otherwise it acts only in the Reach
    /// gesture, which the press set when it found nothing grabbable or the hand already held
    /// something, so the press that picks an item up does not drop it on release.
    /// </summary>
    public void OnRetractInput(InputAction.CallbackContext _)
    {
        if (_componentSet.Movement.IsSwinging)
            _grapple.Ungrapple();
        else
        {
            if (GestureSystem.CurrentGesture == GestureTarget.Gesture.Reach)
            {
                RetractHandRPC();

                if (_grabbedItem != null)
                {
                    _wasUsing = false;
                    SyncDropRPC();
                }
            }
        }
    }

    /// <summary>
    /// called from owner of gun. double checks to make sure gun is still available before finalizing grab. this is mostly because client and server may not always agree on positions of objects
    /// </summary>
    /// <param name="grabbedRef"></param>
    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Owner)]
    private void VerifySyncGrabRPC(NetworkBehaviourReference grabbedRef)
    {
        // On the server the hand's owner decides: a server-owned hand is relayed without checking
        // CanBeGrabbed, any other hand only if the server's copy of the item is still grabbable.
        Grabbable grab = (Grabbable)grabbedRef;

        //if this was mine and grabbable or was mine
        if (IsOwnedByServer || grab.CanBeGrabbed)
            SyncGrabRPC(grab);
    }

    /// <summary>
    /// called from server when gun has been grabbed
    /// </summary>
    /// <param name="grabbedRef"></param>
    [Rpc(SendTo.Everyone, InvokePermission = RpcInvokePermission.Server)]
    private void SyncGrabRPC(NetworkBehaviourReference grabbedRef)
    {
        // On the owning client _grabbedItem already equals grab from the optimistic grab, so only
        // the confirm branch runs; other peers take the else branch.
        Grabbable grab = (Grabbable)grabbedRef;

        //if item is verified, it has already been grabbed
        if (_grabbedItem == grab)
        {
            grab.OnGrab();

            _grabVerified = true; //let owner know that server and client agree about owner having it
        }
        else
        {
            //if grabbed by other
            if (grab.GrabbedBy != null)
            {
                //other drop item
                grab.OnDrop(false);
                // The previous holder is cleared directly on its own GrabHand on this peer,
                // returning its hand lock, gesture and fingers to their free state.
                grab.GrabbedBy._grabbedItem = null;
                grab.GrabbedBy._lockOn.UnlockLocal(false);
                grab.GrabbedBy.GestureSystem.enabled = true;
                grab.GrabbedBy.GestureSystem.CurrentGesture = GestureTarget.Gesture.Default;
                grab.GrabbedBy._fingers.ResetForceRotation();
                grab.GrabbedBy = null;
            }

            _grabbedItem = grab;
            grab.GrabbedBy = this;
            grab.OnGrabLocal();
            grab.OnGrab();

            //show object as if it were in this hand
            foreach (Transform trans in grab.GetComponentsInChildren<Transform>(true))
                trans.gameObject.layer = LayerMask.NameToLayer("OtherPlayer");

            // Remote copies are put on the OtherPlayer layer instead of Player and then posed the
            // same way as on the owner.
            ShowInHand(grab);
        }
    }

    /// <summary>
    /// False only between an optimistic grab and its confirmation; use and pocket input are ignored
    /// while it is false, and drops pass it to OnDrop.
    /// </summary>
    private bool _grabVerified = true;

    /// <summary>
    /// places the grabbed item in this hand and poses the hand around it
    /// </summary>
    /// <param name="inHand"></param>
    private void ShowInHand(Grabbable inHand)
    {
        // Physics items are parented to the hand, with the hand moved so the item keeps its world
        // pose; others lock the hand onto the item instead.
        if (inHand is PhysicsGrabbable)
        {
            // Hand rotation is item rotation times the inverse grip rotation, and hand position is
            // the item position minus that rotation applied to GrabAnchor. With identity
            // rotations, item at (1,0,0) and anchor (0,0,0.1), the hand goes to (1,0,-0.1) and the
            // reparented item stays at (1,0,0).
            transform.SetPositionAndRotation(inHand.transform.position - inHand.transform.rotation * Quaternion.Inverse(inHand.GrabRotation) * inHand.GrabAnchor, inHand.transform.rotation * Quaternion.Inverse(inHand.GrabRotation));
            inHand.transform.SetParent(transform);
            inHand.transform.SetLocalPositionAndRotation(inHand.GrabAnchor, inHand.GrabRotation);

            GestureSystem.CurrentGesture = GestureTarget.Gesture.Hold;
        }
        else
        {
            //lock hand
            _lockOn.ObjectLockedLocal(inHand.transform, -inHand.GrabAnchor, Quaternion.Inverse(inHand.GrabRotation), false);
            //lock gesture
            GestureSystem.enabled = false;
        }

        _fingers.ForceRotation(inHand.FingerRotations);
    }

    [Rpc(SendTo.Everyone, InvokePermission = RpcInvokePermission.Owner)]
    private void SyncDropRPC()
    {
        if (_grabbedItem != null)
        {
            // Layer 0 puts the item back in the default layer, so grab raycasts can hit it again.
            foreach (Transform trans in _grabbedItem.GetComponentsInChildren<Transform>(true))
                trans.gameObject.layer = 0;

            // Tells the item whether the server ever confirmed this grab. An empty hand has no
            // grab left to confirm.
            _grabbedItem.OnDrop(_grabVerified);
            // Reset after passing it on, so the next grab starts from the verified state.
            _grabVerified = true;

            if (_grabbedItem is PhysicsGrabbable)
                _grabbedItem.transform.SetParent(null); //if item has rigidbody, detach it

            _grabbedItem.GrabbedBy = null;
            _grabbedItem = null;

            _lockOn.UnlockLocal(false);
            GestureSystem.enabled = true;
            GestureSystem.CurrentGesture = GestureTarget.Gesture.Default;

            _fingers.ResetForceRotation();
        }
    }

    [Rpc(SendTo.Everyone, InvokePermission = RpcInvokePermission.Owner)]
    private void ReachHandRPC()
    {
        GestureSystem.CurrentGesture = GestureTarget.Gesture.Reach;
    }

    [Rpc(SendTo.Everyone, InvokePermission = RpcInvokePermission.Owner)]
    private void RetractHandRPC()
    {
        GestureSystem.CurrentGesture = GestureTarget.Gesture.Default;
    }

    /// <summary>
    /// Runs on the movement OnSwitched event. Entering swinging frees the hand; leaving it restores
    /// a free gesture and re-poses any item still held.
    /// </summary>
    private void OnSwitchMovement()
    {
        if (_componentSet.Movement.IsSwinging)
        {
            if (_grabbedItem != null)
            {
                // A physics item is first offered to the pocket with the last argument true; a
                // non-physics item, or one the pocket refuses, is dropped on this peer without an
                // RPC.
                if (_grabbedItem is not PhysicsGrabbable || !_componentSet.ItemSystem.TryPocketItem(IsLeft, _grabbedItem as PhysicsGrabbable, true))
                {
                    foreach (Transform trans in _grabbedItem.GetComponentsInChildren<Transform>(true))
                        trans.gameObject.layer = 0;

                    _grabbedItem.OnDrop(_grabVerified);
                    _grabVerified = true;

                    if (_grabbedItem is PhysicsGrabbable)
                        _grabbedItem.transform.SetParent(null); //if item has rigidbody, detach it

                    _grabbedItem.GrabbedBy = null;
                    _grabbedItem = null;
                }
                else
                    transform.SetPositionAndRotation(_grabbedItem.transform.position - _grabbedItem.transform.rotation * Quaternion.Inverse(_grabbedItem.GrabRotation) * _grabbedItem.GrabAnchor, _grabbedItem.transform.rotation * Quaternion.Inverse(_grabbedItem.GrabRotation));

                
                _fingers.ResetForceRotation();
            }
        }
        else
        {
            _lockOn.UnlockLocal(true);
            GestureSystem.enabled = true;
            GestureSystem.CurrentGesture = GestureTarget.Gesture.Default;

            if (_grabbedItem != null)
            {
                // Same pose and reparenting as the physics branch of ShowInHand, applied to
                // whatever item the hand still references.
                transform.SetPositionAndRotation(_grabbedItem.transform.position - _grabbedItem.transform.rotation * Quaternion.Inverse(_grabbedItem.GrabRotation) * _grabbedItem.GrabAnchor, _grabbedItem.transform.rotation * Quaternion.Inverse(_grabbedItem.GrabRotation));
                _grabbedItem.transform.SetParent(transform);
                _grabbedItem.transform.SetLocalPositionAndRotation(_grabbedItem.GrabAnchor, _grabbedItem.GrabRotation);

                GestureSystem.CurrentGesture = GestureTarget.Gesture.Hold;

                _fingers.ForceRotation(_grabbedItem.FingerRotations);
            }
        }

        // The grapple component is active only while swinging, matching the grab input routing
        // above.
        _grapple.enabled = _componentSet.Movement.IsSwinging;
    }

    /// <summary>
    /// Use is blocked while swinging or until the server confirms the grab; the RPC then calls
    /// OnUse on every peer's copy of the held item.
    /// </summary>
    private void OnUseItem(InputAction.CallbackContext _)
    {
        if (!_componentSet.Movement.IsSwinging && _grabVerified /*server/client disagreement*/)
        {
            if (_grabbedItem != null)
            {
                _wasUsing = true;
                UseItemRPC();
            }
        }
    }

    private void OnStopUseItem(InputAction.CallbackContext _)
    {
        if (!_componentSet.Movement.IsSwinging && _grabVerified /*server/client disagreement*/)
        {
            if (_grabbedItem != null && _wasUsing)
            {
                StopUseItemRPC();
            }
        }
    }

    [Rpc(SendTo.Everyone, InvokePermission = RpcInvokePermission.Owner)]
    private void UseItemRPC()
    {
        _grabbedItem.OnUse();
    }

    [Rpc(SendTo.Everyone, InvokePermission = RpcInvokePermission.Owner)]
    private void StopUseItemRPC()
    {
        _grabbedItem.OnStopUse();
    }

    /// <summary>
    /// Only physics items can be pocketed; an empty hand instead asks for the item stored in this
    /// hand's pocket slot.
    /// </summary>
    private void OnPocketItem(InputAction.CallbackContext _)
    {
        if (!_componentSet.Movement.IsSwinging && _grabVerified /*server/client disagreement*/)
        {
            if (_grabbedItem != null)
            {
                if (_grabbedItem is PhysicsGrabbable)
                    PocketItemRPC();
            }
            else
                RetrieveItemRPC();
        }
    }

    [Rpc(SendTo.Everyone, InvokePermission = RpcInvokePermission.Owner)]
    private void PocketItemRPC()
    {
        // The last argument is false here, unlike the movement-switch path; if the pocket refuses,
        // the hand keeps the item unchanged.
        if (_componentSet.ItemSystem.TryPocketItem(IsLeft, (PhysicsGrabbable)_grabbedItem, false))
        {
            _grabbedItem.GrabbedBy = null;
            _grabbedItem = null;
            _lockOn.UnlockLocal(false);
            GestureSystem.enabled = true;
            GestureSystem.CurrentGesture = GestureTarget.Gesture.Default;
            _fingers.ResetForceRotation();
        }
    }

    [Rpc(SendTo.Everyone, InvokePermission = RpcInvokePermission.Owner)]
    private void RetrieveItemRPC()
    {
        // A retrieved item gets OnGrab, then the same grip pose, reparenting, Hold gesture and
        // finger pose as a physics grab, without the layer change or server check of a fresh grab.
        if (_componentSet.ItemSystem.TryRetrieveItem(IsLeft, out PhysicsGrabbable pocketed))
        {
            _grabbedItem = pocketed;
            pocketed.GrabbedBy = this;
            pocketed.OnGrab();

            transform.SetPositionAndRotation(pocketed.transform.position - pocketed.transform.rotation * Quaternion.Inverse(pocketed.GrabRotation) * pocketed.GrabAnchor, pocketed.transform.rotation * Quaternion.Inverse(pocketed.GrabRotation));
            pocketed.transform.SetParent(transform);
            pocketed.transform.SetLocalPositionAndRotation(pocketed.GrabAnchor, pocketed.GrabRotation);

            GestureSystem.CurrentGesture = GestureTarget.Gesture.Hold;

            _fingers.ForceRotation(pocketed.FingerRotations);
        }
    }
}
