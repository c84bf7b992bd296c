/*
 * Gives the arm a damped wobble about its local x axis each time the parent PunchArm stops
 * punching. Each frame it rotates by the change in sin(t·speed)·magnitude/(t·falloff+1) since the
 * last frame, so the total tilt follows that curve without storing a base rotation.
 */
using UnityEngine;

public class ArmOscillator : MonoBehaviour
{
    private PunchArm _oscillating;

    /// <summary>
    /// Starts large so no wobble plays before the first punch ends; 10000 is past the cutoff unless
    /// magnitude/falloff exceeds 500.
    /// </summary>
    private float _oscillationTime = 10000f;

    [SerializeField]
    private float _oscillationMagnitude;
    [SerializeField]
    private float _oscillationSpeed;
    [SerializeField]
    private float _oscillationFalloff;

    private bool _wasPunching;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        _oscillating = GetComponentInParent<PunchArm>();
    }

    // Update is called once per frame
    void Update()
    {
        // Only the falling edge of IsPunching restarts the wobble at time zero.
        if (_wasPunching && !_oscillating.IsPunching)
        {
            _oscillationTime = 0;
        }
        _wasPunching = _oscillating.IsPunching;

        float last = Mathf.Sin(_oscillationTime * _oscillationSpeed) * _oscillationMagnitude / (_oscillationTime * _oscillationFalloff + 1);
        _oscillationTime += Time.deltaTime;
        // Cutoff is 20·magnitude/falloff seconds, e.g. magnitude 5 and falloff 2 give 50 seconds.
        if (_oscillationTime < 20 * _oscillationMagnitude/_oscillationFalloff)
        {
            transform.localRotation *= Quaternion.Euler(Mathf.Sin(_oscillationTime * _oscillationSpeed) * _oscillationMagnitude / (_oscillationTime * _oscillationFalloff + 1) - last, 0, 0);
        }
    }
}
