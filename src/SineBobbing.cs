using UnityEngine;

public class SineBobbing : MonoBehaviour
{
    [SerializeField] private float _bobSpeed;
    [SerializeField] [Range(0, 1)] private float _cycleStart;
    [SerializeField] private Vector3 _bobOffset;
    private Vector3 _startPosition;

    private void Start()
    {
        _startPosition = transform.localPosition;
    }

    private void Update()
    {
        // The division applies to the sine only, so the offset swings between 0.5 and 1.5 of
        // _bobOffset. _cycleStart is a fraction of the cycle, so it turns into radians.
        transform.localPosition = _startPosition + (_bobOffset * (1 + Mathf.Sin(Time.timeSinceLevelLoad * _bobSpeed + _cycleStart * 2 * Mathf.PI) / 2));
    }
}
