/*
 * Poses four finger transforms. FixedUpdate eases them toward angles derived from TargetRotation
 * until a forced pose is applied. ForceRotation sets explicit angles. ForceRotationViaContact
 * curls each finger that a short raycast finds touching something. Both forced paths freeze the
 * easing until ResetForceRotation clears the flag.
 */
using UnityEngine;

public class BigFingers : MonoBehaviour
{
    [SerializeField] private float _fingerLength; // Check for collisions

    [SerializeField] private Transform _northFinger;
    [SerializeField] private Transform _southFinger;
    [SerializeField] private Transform _eastFinger;
    [SerializeField] private Transform _westFinger;
    [SerializeField] private float _rotateSpeed; // Lower is faster
    public float TargetRotation { get; set; } // Used for gestures
    private bool _forcedRotation; // Overrides rotation. Should only be set to true via a manual ForceRotation call. For coupling

    private void FixedUpdate()
    {
        if (_forcedRotation) return;
        // Frame-rate independent smoothing, where the remaining gap after t seconds is
        // (1/_rotateSpeed)^t. With _rotateSpeed 10 and a 0.02 s step, lerp is about 0.045, and
        // about 90% of the gap closes per second.
        var lerp = 1 - Mathf.Pow(1 / _rotateSpeed, Time.fixedDeltaTime);
        // North and east rotate opposite to south and west, so a positive TargetRotation bends
        // opposing fingers symmetrically. East and west keep a -90 base about z.
        _northFinger.localRotation = Quaternion.Lerp(_northFinger.localRotation,
            Quaternion.Euler(0, 90, -TargetRotation), lerp);
        _southFinger.localRotation =
            Quaternion.Lerp(_southFinger.localRotation, Quaternion.Euler(0, 90, TargetRotation), lerp);
        _eastFinger.localRotation = Quaternion.Lerp(_eastFinger.localRotation,
            Quaternion.Euler(90, 0, -90 - TargetRotation), lerp);
        _westFinger.localRotation = Quaternion.Lerp(_westFinger.localRotation,
            Quaternion.Euler(90, 0, -90 + TargetRotation), lerp);
    }

    /// <summary>
    /// Vector4 components map x to north, y to south, z to east and w to west, with the same signs
    /// as FixedUpdate.
    /// </summary>
    public void ForceRotation(Vector4 rotations)
    {
        _northFinger.localRotation = Quaternion.Euler(0, 90, -rotations[0]);
        _southFinger.localRotation = Quaternion.Euler(0, 90, rotations[1]);
        _eastFinger.localRotation = Quaternion.Euler(90, 0, -90 - rotations[2]);
        _westFinger.localRotation = Quaternion.Euler(90, 0, -90 + rotations[3]);
        // Without this flag, the next FixedUpdate would ease the fingers away from the pose just
        // set.
        _forcedRotation = true;
    }

    public void ForceRotationViaContact()
    {
        // The ray starts behind the finger, by its local z plus 0.1 along the hand's forward, and
        // runs _fingerLength forward. A hit curls this finger 90 degrees; no hit leaves it
        // straight. The other three fingers repeat this with their own angles.
        if (Physics.Raycast(_northFinger.position - transform.forward * (_northFinger.localPosition.z + .1f),
                transform.forward,
                _fingerLength))
        {
            _northFinger.localRotation = Quaternion.Euler(0, 90, -90);
        }
        else
        {
            _northFinger.localRotation = Quaternion.Euler(0, 90, 0);
        }
        
        if (Physics.Raycast(_southFinger.position - transform.forward * (_southFinger.localPosition.z + .1f),
                transform.forward,
                _fingerLength))
        {
            _southFinger.localRotation = Quaternion.Euler(0, 90, 90);
        }
        else
        {
            _southFinger.localRotation = Quaternion.Euler(0, 90, 0);
        }
        
        if (Physics.Raycast(_eastFinger.position - transform.forward * (_eastFinger.localPosition.z + .1f),
                transform.forward,
                _fingerLength))
        {
            _eastFinger.localRotation = Quaternion.Euler(90, 0, -180);
        }
        else
        {
            _eastFinger.localRotation = Quaternion.Euler(90, 0, -90);
        }
        
        if (Physics.Raycast(_westFinger.position - transform.forward * (_westFinger.localPosition.z + .1f),
                transform.forward,
                _fingerLength))
        {
            _westFinger.localRotation = Quaternion.Euler(90, 0, 0);
        }
        else
        {
            _westFinger.localRotation = Quaternion.Euler(90, 0, -90);
        }

        // The contact pose stays until ResetForceRotation, since nothing else clears the flag.
        _forcedRotation = true;
    }

    public void ResetForceRotation()
    {
        // FixedUpdate then eases from the forced pose back toward TargetRotation, without jumping.
        _forcedRotation = false;
    }
}
