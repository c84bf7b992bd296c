/*
 * Limits pelvis twist against the upper body and drives the leg connectors. The signed yaw of
 * _upperHalf relative to the pelvis is compared with a limit that depends on whether WalkLegs
 * reports standing time. Past that limit, the pelvis turns toward the upper half by _realignSpeed
 * degrees per physics step until they line up. Both connectors then aim at hip points _pelvisWidth
 * to either side of the torso.
 */
using UnityEngine;

/// <summary>
/// Manages pelvis and connecting legs includes
/// Locks pelvis torso to not twist too far
/// Sets feet proper distance
/// </summary>
[RequireComponent(typeof(WalkLegs))]
public class PelvisControl : MonoBehaviour
{
    private WalkLegs _legController;

    [SerializeField] private Transform _upperHalf;
    [SerializeField] private Transform _torso;
    [SerializeField] private Transform _leftConnector;
    [SerializeField] private Transform _rightConnector;
    [SerializeField] private float _pelvisWidth;
    [SerializeField] private float _maxAngle;
    [SerializeField] private float _walkingMaxAngle;
    [SerializeField] private float _realignSpeed;

    public bool Realigning { get; private set; }

    private void Start()
    {
        _legController = GetComponent<WalkLegs>();
    }

    private void FixedUpdate()
    {
        float relativeAngle = _upperHalf.localRotation.eulerAngles.y;
        // Converts 0..360 into -180..180, e.g. 350 becomes -10, so the sign gives the direction of
        // the twist.
        if (relativeAngle > 180)
        {
            relativeAngle -= 360.0f;
        }
        float angleLimit = _legController.StandTime > 0 ? _maxAngle : _walkingMaxAngle;
        if (Mathf.Abs(relativeAngle) > angleLimit)
        {
            Realigning = true;
            // The upper half's world rotation is saved before the pelvis snaps to within _maxAngle
            // of it, then written back, so only the pelvis moves.
            Quaternion upperHalfRotation = _upperHalf.rotation;
            if (Mathf.Abs(relativeAngle) > _maxAngle)
            {
                transform.rotation = Quaternion.Euler(0.0f, _upperHalf.rotation.eulerAngles.y + (relativeAngle < 0.0f ? _maxAngle : -_maxAngle), 0.0f);
            }
            _upperHalf.rotation = upperHalfRotation;
        }
        if (Realigning)
        {
            // Pelvis and upper half turn by equal and opposite amounts, keeping the upper body
            // still in the world. With an angle of 30 and a speed of 5, each step closes 5
            // degrees. The loop ends when the remaining angle is under 5, and both are then
            // snapped level.
            if (Mathf.Abs(relativeAngle) < _realignSpeed)
            {
                Realigning = false;
                transform.rotation = Quaternion.Euler(0.0f, _upperHalf.rotation.eulerAngles.y, 0.0f);
                _upperHalf.localRotation = Quaternion.identity;
            }
            else if (relativeAngle < 0)
            {
                transform.Rotate(Vector3.down * _realignSpeed);
                _upperHalf.Rotate(Vector3.up * _realignSpeed);
            }
            else
            {
                transform.Rotate(Vector3.up * _realignSpeed);
                _upperHalf.Rotate(Vector3.down * _realignSpeed);
            }
        }
        // The -torso.forward up vector, then a 90 degree X tilt, points each connector's long axis
        // toward its hip.
        _leftConnector.LookAt(_torso.TransformPoint(Vector3.left * _pelvisWidth), -_torso.forward);
        _rightConnector.LookAt(_torso.TransformPoint(Vector3.right * _pelvisWidth), -_torso.forward);
        _leftConnector.localRotation *= Quaternion.Euler(90f, 0f, 0f);
        _rightConnector.localRotation *= Quaternion.Euler(90f, 0f, 0f);
    }
}
