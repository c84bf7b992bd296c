/*
 * Poses the finger and thumb joints from how far the parent PunchArm is wound up. Obstacles count
 * as broken on purpose only while that arm is punching.
 */
using UnityEngine;

/// <summary>
/// A fist that transforms to break obstacles
/// </summary>
public class MechFist : ObstacleBreaker
{
    private PunchArm _chargingFist;

    [SerializeField] private Transform[] _fingerBases = new Transform[4], _fingerTips = new Transform[4];
    [SerializeField] private Transform _thumbTip;

    [SerializeField] private float _baseFistBonus;
    [SerializeField] private float _perFingerBonus;

    public override bool IsBreaking => _chargingFist.IsPunching;
    public override bool IsFist => true;

    protected override void Start()
    {
        base.Start();

        _chargingFist = GetComponentInParent<PunchArm>();
    }

    private void Update()
    {
        // Wind-up drives PunchAxis.y negative, so this is 0 at rest and 1 at MinimumCharge.
        float percentCharged = -_chargingFist.PunchAxis.y / _chargingFist.MinimumCharge;
        // The sine adds most at half charge and nothing at zero or full charge.
        float fistOpenBonus = Mathf.Sin(percentCharged * Mathf.PI);

        for (int i = 0; i < _fingerBases.Length; i++)
        {
            // Mathf.Lerp clamps t. For example, charge 0.5 with bonus 1, base 0.1, per-finger 0.05
            // and i=2 gives t 0.7, so the base turns 21° and the tip 63°.
            _fingerBases[i].localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(0, 30, percentCharged + fistOpenBonus * (_baseFistBonus + i * _perFingerBonus)));
            _fingerTips[i].localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(0, 90, percentCharged + fistOpenBonus * (_baseFistBonus + i * _perFingerBonus)));
        }

        _thumbTip.localRotation = Quaternion.Euler(Mathf.Lerp(0, 90, percentCharged + fistOpenBonus * (_baseFistBonus + 4 * _perFingerBonus)), 0, 0);
    }
}
