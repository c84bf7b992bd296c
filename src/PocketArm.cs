/*
 * Animates one arm that swings to a retracted pose and can hold a single pocketed item in its
 * hand. _retractionPercent rises by _retractionSpeed per second up to a cap of 1. The arm pitches
 * by _armMaxAngle times that value, while the hand counter-pitches by the sum of both maxima. With
 * 60, 30 and 0.5, the arm is at 30 and the hand at -45.
 */
using Unity.Netcode;
using UnityEngine;
public class PocketArm : NetworkBehaviour
{
    private Transform _hand;
    [SerializeField]
    private Transform _pinkyFinger;
    [SerializeField]
    private Transform _pointerFinger;
    [SerializeField]
    private Transform _thumb;
    [SerializeField]
    [Space(7)]
    private float _armMaxAngle;
    [SerializeField]
    private float _handMaxAngle;
    private float _retractionPercent;
    [SerializeField]
    private float _retractionSpeed;
    private PhysicsGrabbable _pocketed;
    public bool HasPocketed => _pocketed != null;
    private void Start()
    {
        // The hand must be the first child of the arm.
        _hand = transform.GetChild(0);
    }
    private void FixedUpdate()
    {
        _retractionPercent += _retractionSpeed * Time.fixedDeltaTime;

        ApplyRetraction();
    }
    private void ApplyRetraction()
    {
        if (_retractionPercent > 1) _retractionPercent = 1;

        transform.localRotation = Quaternion.Euler(_armMaxAngle * _retractionPercent, 0, 0);
        _hand.localRotation = Quaternion.Euler((_armMaxAngle + _handMaxAngle) * -_retractionPercent, 0, 0);
    }
    public void PocketItem(PhysicsGrabbable pocketing)
    {
        _pocketed = pocketing;
        pocketing.IsPocketed = true;
        pocketing.transform.SetParent(_hand);
        pocketing.transform.SetLocalPositionAndRotation(pocketing.PocketAnchor, pocketing.PocketRotation);
        // PocketFingers needs at least three angles, for the pinky, pointer and thumb; the thumb
        // is mirrored and rolled 180.
        _pinkyFinger.localRotation = Quaternion.Euler(0, pocketing.PocketFingers[0], 0);
        _pointerFinger.localRotation = Quaternion.Euler(0, pocketing.PocketFingers[1], 0);
        _thumb.localRotation = Quaternion.Euler(0, -pocketing.PocketFingers[2], 180);
        _retractionPercent = 0;

        ApplyRetraction();
    }
    public PhysicsGrabbable RetrieveItem()
    {
        PhysicsGrabbable retrieved = _pocketed;
        _pocketed.IsPocketed = false;
        _pocketed = null;
        // Starting at 0.8 leaves a short retraction. At speed 2 it reaches 1 in 0.1 s, against 0.5
        // s from the 0 that pocketing sets.
        _retractionPercent = 0.8f;

        _pinkyFinger.localRotation = Quaternion.identity;
        _pointerFinger.localRotation = Quaternion.identity;
        _thumb.localRotation = Quaternion.Euler(0, 0, 180);

        ApplyRetraction();
        return retrieved;
    }
}
