/*
 * Plays a random drip clip every _dripInterval seconds while the inherited Particle system emits.
 * It restarts the count whenever emission stops.
 */
using UnityEngine;

public class DripSound : ParticleSound
{
    [SerializeField] private float _dripInterval;
    private float _dripTime;

    [SerializeField] private AudioClip[] _dripClips;

    protected override void Update()
    {
        base.Update();

        if (Particle.isEmitting)
        {
            _dripTime += Time.deltaTime;

            if (_dripTime >= _dripInterval)
            {
                // Subtracting keeps any overshoot, so drips stay on the interval instead of
                // drifting late.
                _dripTime -= _dripInterval;

                Source.clip = _dripClips.PickRandom();
                Source.Play();
            }
        }
        else
        {
            _dripTime = 0f;
        }
    }
}
