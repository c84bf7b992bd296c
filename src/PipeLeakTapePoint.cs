/*
 * Shows a pipe leak that switches between flowing and dripping as pressure changes. After taping,
 * the server removes the leak once its particles have died out.
 */
using UnityEngine;

public class PipeLeakTapePoint : TapePoint
{
    // Private members

    [SerializeField] ParticleSystem     _flowParticles;
    [SerializeField] ParticleSystem     _dripParticles;



    // Public interface

    public void ChangePressureState(bool toLow)
    {
        // Once the leak is taped, pressure changes leave the particles and collider alone. Low
        // pressure enables the tape collider, falling back to this object's own Collider when none
        // is set, and normal pressure disables it.
        if (!HasBeenTaped)
        {
            if (toLow) // PSSST WOAH EEK
            { 
                _flowParticles.Stop();
                _dripParticles.Play(false);

                if (TapeCollider == null)
                {
                    GetComponent<Collider>().enabled = true;
                }
                else
                {
                    TapeCollider.enabled = true;
                }
            }
            else // Stoppen
            { 
                _flowParticles.Play(false); 
                _dripParticles.Stop(); 

                if (TapeCollider == null)
                {
                    GetComponent<Collider>().enabled = false;
                }
                else
                {
                    TapeCollider.enabled = false;
                }
            }
        }
    }



    protected override void OnTaped()
    {
        _dripParticles.Stop();
    }

    void Update()
    {
        // Waiting for zero particles lets the last drops fade before removal.
        if (HasBeenTaped && IsServer && _flowParticles.particleCount < 1 && _dripParticles.particleCount < 1)
        {
            Destroy(gameObject);
        }
    }
}
