/*
 * Moves a broken piece along a parabolic arc in a random horizontal direction from where it
 * spawned, turning it each frame to face a point one unit below its start.
 */
using UnityEngine;

public class BreakingArc : MonoBehaviour
{
    private Vector3 _originalPosition;
    private float _timeBroken;

    private float _breakRotation;
    [SerializeField] private float _horizontalSpeed, _verticalSpeed, _inertia;

    void Start()
    {
        _originalPosition = transform.position;
        _breakRotation = Random.Range(0f, 360f);
    }

    void Update()
    {
        _timeBroken += Time.deltaTime;
        // The height term expands to 2·t·v·i − (t·v)², which is zero at the start; for example,
        // with inertia 2 and vertical speed 1 the piece peaks 4 units up at t = 2 s and is back at
        // its start height at t = 4 s.
        transform.position = _originalPosition + 
            Quaternion.Euler(0, _breakRotation, 0) *
            new Vector3(_timeBroken * _horizontalSpeed, -Mathf.Pow(_timeBroken * _verticalSpeed - _inertia, 2) + _inertia * _inertia, 0);
        transform.rotation = Quaternion.LookRotation(_originalPosition + Vector3.down - transform.position) * Quaternion.Euler(-90, 0, 0);
    }
}
