/*
 * Spins two winch wheels while the referenced elevator reports it is moving, and pins two points
 * of each rope line every frame. The right wheel copies the left wheel's rotation, so the two
 * always match.
 */
using UnityEngine;

public class ElevatorWinch : MonoBehaviour
{
    [SerializeField] private Elevator _elevator;
    
    [SerializeField] private Transform _leftWheel;
    
    [SerializeField] private Transform _rightWheel;

    [SerializeField] private float _rotateSpeed;
    
    [SerializeField] private LineRenderer _leftRope;
    
    [SerializeField] private LineRenderer _rightRope;

    [SerializeField] private float _wheelRadius;

    [SerializeField] private int _fixedRopeIndex;

    [SerializeField] private float _endHeight;

    private void Update()
    {
        if (_elevator.IsMoving)
        {
            // Turns by _rotateSpeed degrees around x once per frame; the step is not scaled by
            // deltaTime.
            _leftWheel.localRotation *= Quaternion.Euler(_rotateSpeed, 0, 0);
            _rightWheel.localRotation = _leftWheel.localRotation;
        }
        
        // Subtracting the rope object's world y keeps these points at height _endHeight as the
        // rope object moves, e.g. 10 minus 4 gives 6. The pair straddles the wheel at plus and
        // minus _wheelRadius along z.
        _leftRope.SetPosition(_fixedRopeIndex, Vector3.up * (_endHeight - _leftRope.transform.position.y) + Vector3.forward * _wheelRadius);
        _leftRope.SetPosition(_fixedRopeIndex + 1, Vector3.up * (_endHeight - _leftRope.transform.position.y) + Vector3.back * _wheelRadius);
        _rightRope.SetPosition(_fixedRopeIndex, Vector3.up * (_endHeight - _rightRope.transform.position.y) + Vector3.forward * _wheelRadius);
        _rightRope.SetPosition(_fixedRopeIndex + 1, Vector3.up * (_endHeight - _rightRope.transform.position.y) + Vector3.back * _wheelRadius);
    }
}
