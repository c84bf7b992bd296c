/*
 * Simulates one mech arm's wind-up and punch from a 2D input on the owner, then poses the bones
 * from synced state on every client. Bound input sets _punchTarget. Each physics step eases
 * _punchAxis toward a wind-up direction, starts a punch once the axis passes MinimumCharge while
 * forward is held, drives _punchDistance out and back, and then filters the axis through
 * MechTasks. The three NetworkVariables are owner-written and readable by all, so other peers read
 * the same values.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Netcode;

/// <summary>
/// A punching mechanical arm
/// </summary>
public class PunchArm : NetworkBehaviour, IBindable
{
    private MechTasks _tasksInfluencing;
    /// <summary>
    /// Punch extension runs from 0 (retracted) to 1.
    /// </summary>
    private NetworkVariable<float> _punchDistance = new NetworkVariable<float>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    private NetworkVariable<bool> _isPunching = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    private NetworkVariable<Vector2> _punchAxis = new NetworkVariable<Vector2>(Vector2.zero, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    /// <summary>
    /// Raw input stays local to the owning client and is never synced.
    /// </summary>
    private Vector2 _punchTarget;

    [SerializeField] private InputActionReference _punchInput;

    private void Start()
    {
        _tasksInfluencing = GetComponentInParent<MechTasks>();
    }

    #region INPUT
    /// <summary>
    /// Bind and Unbind must be paired, or handlers get added twice.
    /// </summary>
    public void Bind()
    {
        _punchInput.action.Enable();
        _punchInput.action.performed += OnMoveArm;
        _punchInput.action.canceled += OnReturnArm;
    }

    public void Unbind()
    {
        _punchInput.action.Disable();
        _punchInput.action.performed -= OnMoveArm;
        _punchInput.action.canceled -= OnReturnArm;
    }

    private void OnMoveArm(InputAction.CallbackContext moveState)
    {
        _punchTarget = moveState.ReadValue<Vector2>();
    }

    private void OnReturnArm(InputAction.CallbackContext _)
    {
        // Releasing sets the target to zero, which counts as not pushing forward and starts
        // retraction.
        _punchTarget = Vector2.zero;
    }
    #endregion

    [Space(6)]
    [SerializeField] private Transform _upper;
    [SerializeField] private Transform _lower;
    [SerializeField] private bool _isLeft;

    //Set in euler offsets to the respective bones
    [Space(6)]
    [SerializeField] private float _maxAngle;
    [SerializeField] private float _woundUpperAngle;
    [SerializeField] private float _woundLowerAngle;
    [SerializeField] private float _limpUpperAngle;

    //How close to a charge must be made to hit the next stage. Zero is instantly, 1 is never.
    [Space(6)]
    [SerializeField][Range(0, 1)] private float _windupSpeed;
    [SerializeField][Range(0, 1)] private float _rotateSpeed;
    [SerializeField] private float _limpPushback;
    [field: SerializeField][field: Range(0, 1)] public float MinimumCharge { get; private set; }

    //How fast the arm must move forwards until it retracts.
    [Space(6)]
    [SerializeField][Range(0, 1)] private float _punchSpeed;
    [SerializeField] private float _punchInertia;
    [SerializeField][Range(0, 1)] private float _retractSpeed;
    [SerializeField] private float _retractTime;

    public float PunchDistance => _punchDistance.Value;
    public bool IsPunching => _isPunching.Value;
    public Vector2 PunchAxis => _punchAxis.Value;

    private void FixedUpdate()
    {
        // Only the owner simulates; other clients skip straight to posing with the replicated
        // values.
        if (IsOwner)
        {
            //Forward punching
            if (_punchDistance.Value <= 0 && _punchTarget.y > 0 && _punchAxis.Value.y < -MinimumCharge)
            {
                // A punch starts only when the arm is fully retracted, forward is held, and the
                // arm is wound past the threshold.
                _isPunching.Value = true;
            }

            if (_punchDistance.Value > 0 || _isPunching.Value)
            {
                //We move forward with speed, while we are depressing forward.
                if (_punchTarget.y > 0)
                {
                    //We still want to go forwards
                    if (_isPunching.Value)
                    {
                        //If we have any inertia left over, we want to start easing our way up to the punch
                        _punchDistance.Value = Mathf.Lerp(_punchDistance.Value, (_punchInertia), 1 - Mathf.Pow(_punchSpeed * _punchTarget.y, Time.fixedDeltaTime));

                        // The distance is clamped to 1 and the forward stroke ends. Afterwards the
                        // distance holds only while forward stays fully pushed.
                        if (_punchDistance.Value >= 1)
                        {
                            _punchDistance.Value = 1f;
                            _isPunching.Value = false;
                        }
                    }
                    //We don't want to go forwards,
                    else
                    {
                        //Move our axis back with the retraction motion
                        _isPunching.Value = false;
                        // Retraction rate grows as less forward is held. Full forward gives 0
                        // (hold), half forward gives 0.25, and neutral or back caps at 0.5.
                        float retractionCap = Mathf.Min(-_punchTarget.y * 0.5f + 0.5f, 0.5f);

                        // With a cap of 0.5 and _retractTime 0.25, distance falls 2 per second, so
                        // a full retraction takes 0.5 s.
                        _punchDistance.Value -= retractionCap * Time.fixedDeltaTime / _retractTime;
                        if (_punchDistance.Value < 0)
                        {
                            _punchDistance.Value = 0;
                        }

                        // The exponent scales with the cap, so a zero cap leaves the axis
                        // unchanged.
                        _punchAxis.Value = new Vector2(_punchAxis.Value.x, Mathf.Lerp(_punchAxis.Value.y, 0, 1 - Mathf.Pow(_retractSpeed, Time.fixedDeltaTime * retractionCap)));
                    }
                }
                else
                {
                    _isPunching.Value = false;
                    // Here y is zero or negative, so the cap is always 0.5.
                    float retractionCap = Mathf.Min(-_punchTarget.y * 0.5f + 0.5f, 0.5f);

                    _punchDistance.Value -= retractionCap * Time.fixedDeltaTime / _retractTime;
                    if (_punchDistance.Value < 0)
                    {
                        _punchDistance.Value = 0;
                    }

                    _punchAxis.Value = new Vector2(_punchAxis.Value.x, Mathf.Lerp(_punchAxis.Value.y, 0, 1 - Mathf.Pow(_retractSpeed, Time.fixedDeltaTime * retractionCap)));
                }
            }
            //Otherwise, we charge the arm to the punch angle we are pulling
            else
            {
                // Both axes ease at a frame-rate independent rate. The y target is magnitude times
                // max(-1, 2cos(angle from up) - 1): straight up gives +1, 60° gives 0, and
                // sideways or down clamps to -1. Halving the vector leaves the angle unchanged.
                _punchAxis.Value = new Vector2(Mathf.Lerp(_punchAxis.Value.x, _punchTarget.x, 1 - Mathf.Pow(_rotateSpeed, Time.fixedDeltaTime))
                    , Mathf.Lerp(_punchAxis.Value.y, _punchTarget.magnitude * Mathf.Max(-1, 2 * Mathf.Cos(Vector2.Angle(_punchTarget / 2, Vector2.up) * Mathf.Deg2Rad) - 1), 1 - Mathf.Pow(_windupSpeed, Time.fixedDeltaTime)));

                //Decrease the magnitude when we are working against yourself
                if (_punchAxis.Value.y > 0)
                {
                    // Dividing by _limpPushback^dt shrinks a positive y each step when
                    // _limpPushback exceeds 1.
                    _punchAxis.Value = new Vector2(_punchAxis.Value.x, _punchAxis.Value.y / Mathf.Pow(_limpPushback, Time.fixedDeltaTime));
                }
            }

            // This is applied after every owner change, so its result is the value that gets
            // synced.
            _punchAxis.Value = _tasksInfluencing.FilterArm(_punchAxis.Value, _isLeft);
        }

        //We are punching!
        if (_punchDistance.Value > 0)
        {
            // The upper arm swings from the wound pose at distance 0 to -2×_woundUpperAngle at
            // full extension.
            _upper.localRotation = Quaternion.Euler(Mathf.Lerp(_woundUpperAngle * -_punchAxis.Value.y, -_woundUpperAngle * 2, _punchDistance.Value), 0, 0);
            // The lower target (d-1)·-2·_woundLowerAngle reaches 0 at d=1, which straightens the
            // arm.
            _lower.localRotation = Quaternion.Euler(Mathf.Lerp(_woundLowerAngle * -_punchAxis.Value.y, (_punchDistance.Value - 1) * -_woundLowerAngle * 2, _punchDistance.Value), 0, 0);
        }
        //We are winding up
        else if (_punchAxis.Value.y < 0)
        {
            // The wound pose scales linearly with how far y is below zero.
            _upper.localRotation = Quaternion.Euler(_woundUpperAngle * -_punchAxis.Value.y, 0, 0);
            _lower.localRotation = Quaternion.Euler(_woundLowerAngle * -_punchAxis.Value.y, 0, 0);
        }
        //We are at rest
        else
        {
            // Rest covers y ≥ 0: the upper arm tilts by _limpUpperAngle·y and the lower arm
            // straightens.
            _upper.localRotation = Quaternion.Euler(_limpUpperAngle * _punchAxis.Value.y, 0, 0);
            _lower.localRotation = Quaternion.identity;
        }

        // Yaw is x times _maxAngle; the right arm adds 180° to mirror the left.
        transform.localRotation = Quaternion.Euler(0, _maxAngle * _punchAxis.Value.x + (_isLeft ? 0 : 180), 0);
    }
}
