using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Netcode;

/// <summary>
/// Permits two players to control the same object over the network together.
/// </summary>
public class ControlGrip : ConfigGrabbable
{
    /// <summary>
    /// The object under control by this grip.
    /// </summary>
    [SerializeField] [ForceBindCluster] private MonoBehaviour _toControl;

    /// <summary>
    /// The other grip which manipulates the grabbed object.
    /// </summary>
    [SerializeField] private ControlGrip _otherGrip;

    /// <summary>
    /// The action which allows the user to modify the controlled object.
    /// </summary>
    [SerializeField] private InputActionReference _manipulate;

    /// <summary>
    /// If the manipulation action has (x,y) swizzle.
    /// </summary>
    [SerializeField] private bool _manipulate2D;

    /// <summary>
    /// The target manipulation of a controlled object.
    /// </summary>
    private Quaternion _manipulationTarget;

    /// <summary>
    /// The lerp speed of the controlled object.
    /// </summary>
    [SerializeField] private float _manipulationSpeed;

    /// <summary>
    /// The max amount an object can be offset in manipulation.
    /// </summary>
    [SerializeField] private float _manipulationExtent;

    /// <summary>
    /// The action which allows the user to stop manipulating the controlled object.
    /// </summary>
    [SerializeField] private InputActionReference _return;

    /// <summary>
    /// Called when an object is grabbed. Handles changing object ownership and
    /// manipulation locking.
    /// </summary>
    public override void OnGrab()
    {
        // Setup manipulation.
        _manipulationTarget = Quaternion.identity;

        // If the other grip is grabbed by someone and it's us, then we may manipulate this control object.
        if (_otherGrip.GrabbedBy != null && _otherGrip.GrabbedBy.IsLocalPlayer && GrabbedBy.NetworkObject == _otherGrip.GrabbedBy.NetworkObject)
        {
            // Only reached when the same local player now holds both grips, so the current
            // bindings are released before the manipulate actions take over.
            IBindCluster.CurrentBound.UnbindAll();

            // Start manipulating.
            _manipulate.action.Enable();
            _manipulate.action.performed += OnManipulate;
            // Canceled is routed too, so releasing the stick sends a zero rotation and the object
            // returns to identity.
            _manipulate.action.canceled += OnManipulate;

            // Start manipulating here too.
            _otherGrip._manipulate.action.Enable();
            // Both grips' actions are wired from here because only the grip that completes the
            // pair runs this branch.
            _otherGrip._manipulate.action.performed += _otherGrip.OnManipulate;
            _otherGrip._manipulate.action.canceled += _otherGrip.OnManipulate;

            // Only this grip listens for return; OnReturn unwires both grips.
            _return.action.Enable();
            _return.action.performed += OnReturn;

            // Sent after local input is wired; the server replies with ControlConfirmedRPC to this
            // client only.
            AskToControlRPC();
        }
    }

    private void OnManipulate(InputAction.CallbackContext manipulateState)
    {
        if (_manipulate2D)
        {
            Vector2 stick = manipulateState.ReadValue<Vector2>();
            // Stick y tilts about X (inverted) and stick x about Z, each up to
            // ±_manipulationExtent degrees. With extent 30 and stick (0.5, 1), this gives
            // Euler(-30, 0, 15).
            ShowManipulatedRPC(Quaternion.Euler(-stick.y * _manipulationExtent, 0, stick.x * _manipulationExtent));
        }
        else
        {
            float stick = manipulateState.ReadValue<float>();
            ShowManipulatedRPC(Quaternion.Euler(-stick * _manipulationExtent, 0, 0));
        }
    }

    [Rpc(SendTo.Everyone)]
    private void ShowManipulatedRPC(Quaternion newRotation)
    {
        _manipulationTarget = newRotation;
        // Runs on every client, so all of them animate toward the same target.
        enabled = true;
    }

    void Update()
    {
        // Frame-rate independent smoothing: each second the remaining gap shrinks by a factor of
        // _manipulationSpeed. With speed 10 and dt 0.1, the factor is 1 - 0.1^0.1 ≈ 0.21. Speed
        // must exceed 1 for any movement.
        transform.localRotation = Quaternion.Lerp(transform.localRotation, _manipulationTarget, 1 - Mathf.Pow(1f / _manipulationSpeed, Time.deltaTime));
        // Update switches itself off once close enough; ShowManipulatedRPC switches it back on for
        // the next target.
        if (Quaternion.Dot(transform.localRotation, _manipulationTarget) > 0.99f)
        {
            enabled = false;
        }
    }

    private void OnReturn(InputAction.CallbackContext _)
    {
        // Undoes OnGrab in the same order, then restores the player's own bindings before
        // releasing ownership.
        IBindCluster.CurrentBound.UnbindAll();

        // Stop manipulating.
        _manipulate.action.Disable();
        _manipulate.action.performed -= OnManipulate;
        _manipulate.action.canceled -= OnManipulate;

        // Stop manipulating here too.
        _otherGrip._manipulate.action.Disable();
        _otherGrip._manipulate.action.performed -= _otherGrip.OnManipulate;
        _otherGrip._manipulate.action.canceled -= _otherGrip.OnManipulate;

        _return.action.Disable();
        _return.action.performed -= OnReturn;

        // Bind everything else.
        PlayerComponents.LocalComponents.BindAll();

        StopControllingRPC();
    }

    /// <summary>
    /// Removing a handler that was never added has no effect, so this runs whether or not OnGrab
    /// subscribed. Only this grip's actions are touched here.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        _manipulate.action.Disable();
        _manipulate.action.performed -= OnManipulate;
        _manipulate.action.canceled -= OnManipulate;
        _return.action.Disable();
        _return.action.performed -= OnReturn;
    }

    /// <summary>
    /// Ask the server to let this client control the wheel exclusively.
    /// </summary>
    [Rpc(SendTo.Server)]
    private void AskToControlRPC(RpcParams parameters = default)
    {
        // A NetworkBehaviour uses its own NetworkObject. Anything else needs a NetworkObject on
        // itself or a parent.
        switch (_toControl)
        {
            case NetworkBehaviour controlled:
                controlled.NetworkObject.ChangeOwnership(parameters.Receive.SenderClientId);
                break;

            default:
                _toControl.GetComponentInParent<NetworkObject>().ChangeOwnership(parameters.Receive.SenderClientId);
                break;
        }

        // The confirmation goes only to the client that asked.
        ControlConfirmedRPC(RpcTarget.Single(parameters.Receive.SenderClientId, RpcTargetUse.Temp));
    }

    /// <summary>
    /// Lets a specific client temporarily control an object.
    /// </summary>
    [Rpc(SendTo.SpecifiedInParams, InvokePermission = RpcInvokePermission.Server)]
    private void ControlConfirmedRPC(RpcParams parameters)
    {
        // Lock other bindings to prevent double player input.
        ((IBindCluster)_toControl).BindAll();
    }


    /// <summary>
    /// Ask the server to release exclusive client ownership of the wheel.
    /// </summary>
    [Rpc(SendTo.Server)]
    private void StopControllingRPC(RpcParams parameters = default)
    {
        switch (_toControl)
        {
            case NetworkBehaviour controlled:
                // Ownership goes back to the server.
                controlled.NetworkObject.RemoveOwnership();
                break;

            default:
                _toControl.GetComponentInParent<NetworkObject>().RemoveOwnership();
                break;
        }
    }
}
