/*
 * Moves the local player in one of two modes: walking through a CharacterController, or swinging
 * as a dynamic Rigidbody with capsule and sphere colliders. SwitchSwinging flips the mode locally
 * and enables one set of components while disabling the other. It then tells the other copies
 * through an RPC and raises OnSwitched. Walking turns into swinging after too long in the air, and
 * bracing while swinging turns back into walking once ground is found below.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(Rigidbody), typeof(CapsuleCollider), typeof(SphereCollider))]
public class PlayerMovement : NetworkBehaviour, IBindable
{
    [SerializeField]
    private InputActionReference _moveInput;
    private Vector2 _lastMove;
    [SerializeField]
    private InputActionReference _switchInput;
    private CharacterController _walkControl;
    [SerializeField]
    private float _walkSpeed;
    [SerializeField]
    private float _walkGravity;
    private float _walkAirtime;
    [SerializeField]
    private float _walkMaxAirtime;
    private Rigidbody _swingControl;
    private CapsuleCollider _swingCollision;
    private SphereCollider _swingFeetCollision;
    public bool IsBracing
    {
        get;
        private set;
    }
    public bool IsSwinging
    {
        get;
        private set;
    }
    [SerializeField]
    private float _swingSpeed;
    public System.Action OnSwitched
    {
        get;
        set;
    }
    private void Start()
    {
        _swingControl = GetComponent<Rigidbody>();
        _walkControl = GetComponent<CharacterController>();
        _swingCollision = GetComponent<CapsuleCollider>();
        _swingFeetCollision = GetComponent<SphereCollider>();

        // Only the local player is put into walking mode here; other copies keep the component
        // states they start with.
        if (IsLocalPlayer)
        {
            _swingControl.isKinematic = true;
            _swingCollision.enabled = false;
            _swingFeetCollision.enabled = false;

            _walkControl.enabled = true;
        }
    }
    private void OnDisable()
    {
        if (IsLocalPlayer)
            Unbind();
    }

    public void Bind()
    {
        _moveInput.action.Enable();
        _moveInput.action.performed += OnMove;
        _moveInput.action.canceled += OnStopMove;

        _switchInput.action.Enable();
        _switchInput.action.performed += OnSwitch;
        _switchInput.action.canceled += OnStopSwitch;
    }
    public void Unbind()
    {
        _moveInput.action.Disable();
        _moveInput.action.performed -= OnMove;
        _moveInput.action.canceled -= OnStopMove;

        _switchInput.action.Disable();
        _switchInput.action.performed -= OnSwitch;
        _switchInput.action.canceled -= OnStopSwitch;
    }
    /// <summary>
    /// Makes the next swinging FixedUpdate that finds ground below switch back to walking.
    /// </summary>
    public void ForceBracing() => IsBracing = true;
    private void FixedUpdate()
    {
        if (IsLocalPlayer)
        {
            //Direction the front of the player is pointing to broken down in a quaternion
            Quaternion lookAngle = Quaternion.Euler(0, Camera.main.transform.rotation.eulerAngles.y, 0);

            if (IsSwinging)
            {
                //Bracing
                if (IsBracing && Physics.SphereCast(transform.position, _walkControl.radius * 0.5f, Vector3.down, out _, _walkControl.height / 2, ~LayerMask.GetMask("Player")))
                {
                    // The ground check casts a sphere of half the controller's radius down half
                    // its height. It skips the Player layer so the player's own colliders don't
                    // count.
                    SwitchSwinging();
                    IsBracing = false;
                }
                //Finding target
                Vector3 target;

                // The swing pivots around the midpoint of both grapples, or around the single
                // grappled one; left at (0,10,0) and right at (4,10,0) give (2,10,0). The push
                // then runs along -Cross(toTarget, cameraRight). With the target straight above,
                // Cross(up, right) points back, so forward input pushes forward around the pivot.
                if (PlayerComponents.LocalComponents.LeftGrapple.IsGrappled)
                {
                    if (PlayerComponents.LocalComponents.RightGrapple.IsGrappled)
                    {
                        target = (PlayerComponents.LocalComponents.LeftGrapple.transform.position + PlayerComponents.LocalComponents.RightGrapple.transform.position) / 2;
                    }
                    else
                    {
                        target = PlayerComponents.LocalComponents.LeftGrapple.transform.position;
                    }
                }
                else if (PlayerComponents.LocalComponents.RightGrapple.IsGrappled)
                {
                    target = PlayerComponents.LocalComponents.RightGrapple.transform.position;
                }
                else // Default movement
                {
                    // With no grapple, forward input only pushes along the camera's heading, and
                    // the return skips the pivot force. Inside FixedUpdate, Time.deltaTime is the
                    // fixed step.
                    _swingControl.AddForce(_lastMove.y * _swingSpeed * Time.deltaTime * (lookAngle * Vector3.forward));
                    return;
                }
                //Moving
                _swingControl.AddForce(_lastMove.y * _swingSpeed * Time.deltaTime * -Vector3.Cross(target - transform.position, lookAngle * Vector3.right).normalized);
            }
            else
            {
                //Move in a direction based on the horizontal facing of the camera
                _walkControl.Move((((lookAngle * Vector3.forward * _lastMove.y) + (lookAngle * Vector3.right * _lastMove.x)) * _walkSpeed + (Vector3.down * _walkGravity)) * Time.deltaTime);

                //Resetting time spent in the air if grounded
                if (_walkControl.isGrounded)
                {
                    // Gravity here is a constant downward speed, not an accelerating fall, so it
                    // is air time that triggers swinging.
                    _walkAirtime = 0;
                }
                //Switching into swing mode if air timer is exceeded
                else if (_walkAirtime > _walkMaxAirtime)
                {
                    // The switch reads the air time for its downward push before it is reset.
                    SwitchSwinging();
                    _walkAirtime = 0;
                }
                //Incrementing air timer
                else
                {
                    // Air time is counted only while airborne in walking mode. With a maximum of
                    // 1, just over one second without ground switches to swinging.
                    _walkAirtime += Time.deltaTime;
                }
            }
        }
    }
    private void OnMove(InputAction.CallbackContext moveState)
    {
        _lastMove = moveState.ReadValue<Vector2>();
    }
    private void OnStopMove(InputAction.CallbackContext _)
    {
        _lastMove = Vector2.zero;
    }

    private void OnSwitch(InputAction.CallbackContext _)
    {
        // With no ground below, the press sets bracing, and if the player is already swinging it
        // stops there, so the return to walking waits for ground. Otherwise it switches now,
        // including for a walking player in midair. A held button keeps bracing set, so landing
        // switches back.
        if (!Physics.SphereCast(transform.position, _walkControl.radius * 0.5f, Vector3.down, out RaycastHit _, _walkControl.height / 2, ~LayerMask.GetMask("Player")))
        {
            IsBracing = true;
            if (IsSwinging) return;
        }
        SwitchSwinging();
    }
    private void SwitchSwinging()
    {
        //Switching movement mode
        IsSwinging = !IsSwinging;

        _swingControl.isKinematic = !IsSwinging;

        _swingCollision.enabled = IsSwinging;
        _swingFeetCollision.enabled = IsSwinging;

        _walkControl.enabled = !IsSwinging;

        //Adding a downward push if the air timer is more than a fifth of its maximum
        if (_walkAirtime > _walkMaxAirtime / 5)
        {
            // With a maximum air time of 2, a switch after more than 0.4 s in the air adds a
            // downward impulse of _walkGravity.
            _swingControl.AddForce(Vector3.down * _walkGravity, ForceMode.Impulse);
        }

        // The other copies only receive the flag and raise OnSwitched; that RPC does not toggle
        // their colliders or controller.
        SyncSwingingRPC(IsSwinging);
        OnSwitched();
    }
    private void OnStopSwitch(InputAction.CallbackContext _)
    {
        IsBracing = false;
    }

    /// <summary>
    /// Runs on every copy but the sender, and only the owner may send it.
    /// </summary>
    [Rpc(SendTo.NotMe, InvokePermission = RpcInvokePermission.Owner)]
    private void SyncSwingingRPC(bool state)
    {
        IsSwinging = state;
        OnSwitched();
    }
}
