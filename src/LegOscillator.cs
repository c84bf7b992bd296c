/*
 * Adds a decaying sine wobble around x to one transform; ResetOscillation restarts it, and an
 * outside call to OrderedUpdate advances it.
 */
using UnityEngine;

public class LegOscillator : MonoBehaviour
{
    [SerializeField] private Transform _toOscillate;

    [SerializeField] private float _oscillationSpeed;
    [SerializeField] private float _oscillationFalloff;
    [field: SerializeField] public float OscillationMagnitude { get; private set; }
    
    /// <summary>
    /// Starts large so the amplitude stays near zero until the first reset.
    /// </summary>
    private float _oscillationTime = 10000;

    public void ResetOscillation()
    {
        _oscillationTime = 0;
    }

    public void OrderedUpdate()
    {
        _oscillationTime += Time.deltaTime;
            
        // The amplitude is the magnitude divided by (t × falloff + 1), e.g. a falloff of 2 halves
        // it at 0.5 s.
        _toOscillate.localRotation *= Quaternion.Euler(
            Mathf.Sin(_oscillationTime * _oscillationSpeed)
            * OscillationMagnitude    
            / ((_oscillationTime * _oscillationFalloff) + 1), 0, 0
        );
    }
}
