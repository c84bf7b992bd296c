/*
 * Drives a hand toward a pose for the chosen gesture. Setting CurrentGesture reparents this target
 * and moves it to the gesture's stored local pose. It also hands the finger angle to BigFingers.
 * The SpringJoint pulls the connected body to this target, and FixedUpdate adds torque to match
 * its orientation. Disabling the component zeroes the spring.
 */
using UnityEngine;

[RequireComponent(typeof(SpringJoint))]
public class GestureTarget : MonoBehaviour
{
    /// <summary>
    /// Each value's integer indexes _gestures, so the serialized array must list entries in this
    /// order and cover every value used.
    /// </summary>
    public enum Gesture
    {
        Default,
        Reach,
        Grapple,
        GrappleReach,
        Hold,
        Aim
    }

    private PlayerComponents _componentSet;

    [SerializeField] private BigFingers _gestureFingers;
    [SerializeField] private float _gestureTorque; // How strong the rotation is relative to position
    [SerializeField] private GestureData[] _gestures;

    private Gesture _currentGesture;

    public Gesture CurrentGesture
    {
        get => _currentGesture;
        set
        {
            _currentGesture = value;
            GestureData currentGesture = _gestures[(int)_currentGesture];
            transform.SetParent(currentGesture.Relative);
            transform.SetLocalPositionAndRotation(currentGesture.Pos, _gestures[(int)_currentGesture].Rot);
            _gestureFingers.TargetRotation = _gestures[(int)_currentGesture].FingerRot;
        }
    }

    private SpringJoint _gestureJoint;
    private float _gestureSpring; // Set in Awake()
    private float _gestureDamper; // Set in Awake()

    /// <summary>
    /// Spring and damper are cached before anything can zero them, so OnEnable has the configured
    /// values to restore.
    /// </summary>
    private void Awake()
    {
        _gestureJoint = GetComponent<SpringJoint>();
        _gestureSpring = _gestureJoint.spring;
        _gestureDamper = _gestureJoint.damper;
        CurrentGesture = Gesture.Default;
    }

    private void OnEnable()
    {
        _gestureJoint.spring = _gestureSpring;
        _gestureJoint.damper = _gestureDamper;
    }

    private void OnDisable()
    {
        // With spring and damper at zero, the joint stops pulling the connected body.
        _gestureJoint.spring = 0;
        _gestureJoint.damper = 0;
    }

    private void FixedUpdate()
    {
        Vector3 forwardToTarget = Quaternion.FromToRotation(_gestureJoint.connectedBody.transform.forward,
            transform.forward).eulerAngles;
        // Euler angles come back as 0 to 360. Mapping values above 180 to negative gives signed
        // error, so 350 becomes -10 and the torque turns the short way.
        forwardToTarget = new Vector3(forwardToTarget.x > 180 ? forwardToTarget.x - 360 : forwardToTarget.x,
            forwardToTarget.y > 180 ? forwardToTarget.y - 360 : forwardToTarget.y,
            forwardToTarget.z > 180 ? forwardToTarget.z - 360 : forwardToTarget.z);
        Vector3 upToTarget = Quaternion.FromToRotation(_gestureJoint.connectedBody.transform.up, transform.up)
            .eulerAngles;
        upToTarget = new Vector3(upToTarget.x > 180 ? upToTarget.x - 360 : upToTarget.x,
            upToTarget.y > 180 ? upToTarget.y - 360 : upToTarget.y,
            upToTarget.z > 180 ? upToTarget.z - 360 : upToTarget.z);

        // Only the larger of the forward and up errors drives torque this step, scaled by
        // _gestureTorque.
        var target = forwardToTarget.sqrMagnitude > upToTarget.sqrMagnitude ? forwardToTarget : upToTarget;
        _gestureJoint.connectedBody.AddTorque(target * _gestureTorque);
    }

    // Data about how the player should behave with that gesture.
    [System.Serializable]
    private struct GestureData
    {
        [field: SerializeField] public Vector3 Pos { get; private set; }
        [field: SerializeField] public Quaternion Rot { get; private set; }
        [field: SerializeField] public Transform Relative { get; private set; }
        /// <summary>
        /// Copied to BigFingers.TargetRotation when this gesture is selected.
        /// </summary>
        [field: SerializeField] public float FingerRot { get; private set; }
    }
}
