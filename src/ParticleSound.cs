using UnityEngine;

/// <summary>
/// RequireComponent guarantees that both GetComponent calls in Start find a component.
/// </summary>
[RequireComponent(typeof(AudioSource), typeof(ParticleSystem))]
public class ParticleSound : MonoBehaviour
{
    // Properties

    protected AudioSource Source { get; private set; }
    protected ParticleSystem Particle { get; private set; }



    // Monobehaviour

    void Start()
    {
        // Get components we need
        Source = GetComponent<AudioSource>();
        Particle = GetComponent<ParticleSystem>();
    }

    /// <summary>
    /// This runs every frame, so the sound also follows emission that is started or stopped from
    /// elsewhere.
    /// </summary>
    protected virtual void Update()
    {
        // Automatically mute and unmute audio when the emitter is emitting particles.
        Source.enabled = Particle.isEmitting;
    }
}
