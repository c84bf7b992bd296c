/*
 * Simulates one leg's thigh as an angle with a velocity. Step input swings the angle toward a
 * target between −55 and 0, the other leg's state constrains it, and a straight leg pushes the
 * mech root forward while its angle rises past the threshold. MechLegs calls VelocityUpdate and
 * then ApplyAngles each physics step on the owner. The angle is a network variable that only the
 * owner writes. Knee-bend and kicking flags change only through RPCs sent to every client.
 */
using Unity.Mathematics;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(LegOscillator))]
public class LegPhysics : NetworkBehaviour, IBindable
{
    private MechTasks _tasksInfluencing;

    [SerializeField] private InputActionReference _stepInput, _kneeInput;

    [Space(6)]
    private LegOscillator _oscillator;
    private Transform _root;

    [field: SerializeField] public float UngroundThreshold { get; private set; }
    [SerializeField] private bool _isLeft;
    [SerializeField] private LegPhysics _otherLeg;

    [Space(6)]
    [SerializeField] private float _legLength;

    /// <summary>
    /// While this leg is landed, its angle is held at −ratio times the other leg's angle.
    /// </summary>
    [SerializeField] private float _angularRatio;
    private float _previousAngle;

    /// <summary>
    /// Inside this band around the target, no swing acceleration is applied.
    /// </summary>
    [SerializeField] private float _targetLeniency;
    private float _thighTarget;

    public float Angle { get { return _thighAngle.Value; } }
    private bool _isLanded;

    [Space(6)]
    [SerializeField] private float _swingAcceleration;

    [SerializeField] private float _swingDamper, _forwardDragReduction, _forwardBonusNudge;
    private float _velocity;

    public bool KneeBent { get; private set; }
    public bool TryingToBend { get; private set; }

    [Space(6)]
    [SerializeField] private float _kickWindupFactor;

    private float _kickTime;
    public bool IsKicking { get; private set; }

    void Start()
    {
        _oscillator = GetComponent<LegOscillator>();
        _root = GetComponentInParent<MechLegs>().transform;
        _tasksInfluencing = GetComponentInParent<MechTasks>();
    }

    /// <summary>
    /// Runs after VelocityUpdate. It clamps the angle at ±threshold where the other leg forces
    /// ground contact, slaves a landed leg to the other leg, lets MechTasks filter the result, and
    /// then moves the root.
    /// </summary>
    public void ApplyAngles()
    {
        // The clamp at +threshold applies while the other leg has not passed −threshold and this
        // knee is straight. The oscillator resets only if the zeroed speed exceeded its magnitude.
        if (_thighAngle.Value > UngroundThreshold &&
            _otherLeg.Angle > -UngroundThreshold && !KneeBent)
        {
            _thighAngle.Value = UngroundThreshold;
            if (_velocity > _oscillator.OscillationMagnitude)
            {
                _oscillator.ResetOscillation();
            }
            _velocity = 0;
        }
        else if (_thighAngle.Value < -UngroundThreshold && 
            (_otherLeg.Angle < -UngroundThreshold && 
            _otherLeg.Angle <= _thighAngle.Value || _otherLeg.KneeBent))
        {
            // The clamp at −threshold applies when the other leg is at least as far past
            // −threshold, or when its knee is bent.
            _thighAngle.Value = -UngroundThreshold;
            if (_velocity < -_oscillator.OscillationMagnitude)
            {
                _oscillator.ResetOscillation();
            }
            _velocity = 0;
        }

        // With ratio 0.5, this leg at −20 and the other at −50, the quotient is 0.4, so the leg
        // lands and its knee straightens. If the other angle is 0, the quotient is infinity or
        // NaN, and both fail the test.
        if (_thighAngle.Value < -UngroundThreshold &&
            Mathf.Abs(_thighAngle.Value / _otherLeg.Angle) < _angularRatio)
        {
            _isLanded = true;
            SendBendRPC(false);
        }
        else if (_thighAngle.Value > -UngroundThreshold)
        {
            _isLanded = false;
        }

        if (_isLanded && _thighAngle.Value < -UngroundThreshold)
        {
            // For example, with ratio 0.5 and the other leg at 40, this leg is held at −20.
            _thighAngle.Value = -_otherLeg.Angle * _angularRatio;
        }

        // The task filter runs after every constraint of the leg's own, so its value stands.
        _thighAngle.Value = _tasksInfluencing.FilterLeg(_thighAngle.Value, _isLeft);

        if (!KneeBent && _velocity > 0 && _thighAngle.Value > UngroundThreshold)
        {
            // The root advances by leg length times the change in sine since the previous step;
            // for example, length 2 going from 10° to 20° gives 2 × (0.342 − 0.174) ≈ 0.34 units.
            _root.position += _root.forward * (_legLength * (Mathf.Sin(_thighAngle.Value * Mathf.Deg2Rad) - Mathf.Sin(_previousAngle * Mathf.Deg2Rad)));
        }
    }

    /// <summary>
    /// Integrates one fixed step. Outside the leniency band it accelerates toward the target,
    /// including the ½·a·dt² position term. It then damps, undoes steps past +threshold that
    /// conflict with the other leg's landing, and finally handles the knee, kicking and the −55 to
    /// 45 limits.
    /// </summary>
    public void VelocityUpdate()
    {
        _previousAngle = _thighAngle.Value;

        _thighAngle.Value += _velocity * Time.fixedDeltaTime;
        if (_thighTarget - _thighAngle.Value > _targetLeniency)
        {
            _velocity += _swingAcceleration * Time.fixedDeltaTime;
            _thighAngle.Value += _swingAcceleration / 2 * Time.fixedDeltaTime * Time.fixedDeltaTime;
        }
        else if (_thighTarget - _thighAngle.Value < -_targetLeniency)
        {
            _velocity -= _swingAcceleration * Time.fixedDeltaTime;
            _thighAngle.Value -= _swingAcceleration / 2 * Time.fixedDeltaTime * Time.fixedDeltaTime;
            if (_thighAngle.Value < UngroundThreshold)
            {
                // Raising the factor to the power dt makes it a per-second rate, independent of
                // step size.
                _velocity *= Mathf.Pow(_forwardDragReduction, Time.fixedDeltaTime);
            }
        }

        // For example, a damper of 2 halves the velocity each second.
        _velocity /= Mathf.Pow(_swingDamper, Time.fixedDeltaTime);

        // This one-off nudge applies on the step the angle first crosses −threshold, and is
        // skipped while kicking.
        if (_previousAngle >= -UngroundThreshold && _thighAngle.Value < -UngroundThreshold && !IsKicking)
        {
            _thighAngle.Value -= _forwardBonusNudge;
        }

        if (_thighAngle.Value > UngroundThreshold && !KneeBent)
        {
            // The step is undone if the angle rises while the other leg is landed, or falls while
            // it is not.
            if ((_otherLeg._isLanded && _thighAngle.Value - _previousAngle > 0) || 
                (!_otherLeg._isLanded && _thighAngle.Value - _previousAngle < 0))
            {
                if (Mathf.Abs(_velocity) > _oscillator.OscillationMagnitude)
                {
                    _oscillator.ResetOscillation();
                }
                _velocity = 0;
                _thighAngle.Value = _previousAngle;
            }
        }

        if (TryingToBend)
        {
            // The knee bends only if this leg is not landed and is below +threshold, and the other
            // leg is straight and not past −threshold.
            if (!_isLanded && 
                _thighAngle.Value < UngroundThreshold && 
                !_otherLeg.KneeBent && 
                _otherLeg.Angle > -UngroundThreshold)
            {
                SendBendRPC(true);
            }
        }
        else if (_thighAngle.Value < UngroundThreshold)
        {
            SendBendRPC(false);
        }

        if (KneeBent && _thighAngle.Value > UngroundThreshold)
        {
            // Wind-up keeps the largest value reached; for example, a factor of 0.01 at 30° stores
            // 0.3 s.
            _kickTime = Mathf.Max(_kickTime, _thighAngle.Value * _kickWindupFactor);
        }
        else
        {
            // Any positive velocity cancels the stored kick. Otherwise the stored time counts
            // down, and the RPC is sent only when the kicking state changes.
            if (_velocity > 0)
            {
                _kickTime = 0;
            }

            _kickTime -= Time.fixedDeltaTime;

            bool kicking = _kickTime > 0 && _thighAngle.Value < -UngroundThreshold && !KneeBent;
            if (kicking != IsKicking)
            {
                SendKickingRPC(kicking);
            }
        }

        // Reaching the −55 limit also ends any kick in progress.
        if (_thighAngle.Value < -55)
        {
            _thighAngle.Value = -55;
            if (_velocity < -_oscillator.OscillationMagnitude)
            {
                _oscillator.ResetOscillation();
            }
            _velocity = 0;
            _kickTime = 0;
            SendKickingRPC(false);
        }
        else if (_thighAngle.Value > 45)
        {
            _thighAngle.Value = 45;
            if (_velocity > _oscillator.OscillationMagnitude)
            {
                _oscillator.ResetOscillation();
            }
            _velocity = 0;
        }
    }

    /// <summary>
    /// Everyone can read this value, but only the owner can write it.
    /// </summary>
    private NetworkVariable<float> _thighAngle = new(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

    /// <summary>
    /// Unbind disables the same two actions and removes the same four handlers.
    /// </summary>
    public void Bind()
    {
        _stepInput.action.Enable();
        _stepInput.action.performed += OnMoveLeg;
        _stepInput.action.canceled += OnReturnLeg;

        _kneeInput.action.Enable();
        _kneeInput.action.performed += OnBendKnee;
        _kneeInput.action.canceled += OnStraightKnee;
    }

    public void Unbind()
    {
        _stepInput.action.Disable();
        _stepInput.action.performed -= OnMoveLeg;
        _stepInput.action.canceled -= OnReturnLeg;

        _kneeInput.action.Disable();
        _kneeInput.action.performed -= OnBendKnee;
        _kneeInput.action.canceled -= OnStraightKnee;
    }

    private void OnMoveLeg(InputAction.CallbackContext moveState)
    {
        // A full press, value 1, gives −55, which matches the lower hard limit.
        _thighTarget = moveState.ReadValue<float>() * -55;
        SendAngleRPC(_thighTarget);
    }

    private void OnReturnLeg(InputAction.CallbackContext _)
    {
        _thighTarget = 0;
        SendAngleRPC(_thighTarget);
    }

    /// <summary>
    /// Runs on the server only, where it updates that instance's target.
    /// </summary>
    [Rpc(SendTo.Server)]
    private void SendAngleRPC(float newAngle)
    {
        _thighTarget = newAngle;
    }

    private void OnBendKnee(InputAction.CallbackContext _)
    {
        TryingToBend = true;
    }

    private void OnStraightKnee(InputAction.CallbackContext _)
    {
        TryingToBend = false;
    }

    /// <summary>
    /// Sent to every client, including the sender, so each copy reads the same flags.
    /// </summary>
    [Rpc(SendTo.Everyone)]
    private void SendBendRPC(bool isBent)
    {
        KneeBent = isBent;
    }

    [Rpc(SendTo.Everyone)]
    private void SendKickingRPC(bool isKicking)
    {
        IsKicking = isKicking;
    }
}
