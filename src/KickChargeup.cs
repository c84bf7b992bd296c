/*
 * Shows a charged-kick effect for one leg. The owning client checks the leg's physics every fixed
 * step and, whenever the charged condition changes, calls an RPC that runs on every client to
 * start or stop the particles and sounds. While the leg is charged, every client scales the shine
 * volume, pitch and particle size by the leg angle.
 */
using Unity.Netcode;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem), typeof(AudioSource))]
public class KickChargeup : NetworkBehaviour
{
    private LegPhysics _physics;
    
    [SerializeField] private ParticleSystem _chargeParticles;
    [SerializeField] private AudioSource _chargeSound;

    [SerializeField] private ParticleSystem _shineParticles;
    private float _shineMaxSize;
    [SerializeField] private AudioSource _shineSound;
    [SerializeField] private float _basePitch;
    [SerializeField] private float _fullPullbackPitch;

    private bool _charged;

    void Start()
    {
        _physics = GetComponentInParent<LegPhysics>();

        // Full shine size, which pullback later scales down.
        _shineMaxSize = _shineParticles.main.startSizeY.constantMax;
    }

    void FixedUpdate()
    {
        if(IsOwner)
        {
            // The leg counts as charged when it is pulled back past the unground threshold with
            // the knee bent and no longer being bent.
            if(_physics.Angle > _physics.UngroundThreshold && _physics.KneeBent && !_physics.TryingToBend)
            {
                if (!_charged)
                {
                    ShowChargedRPC(true);
                }
            }
            else
            {
                if (_charged)
                {
                    ShowChargedRPC(false);
                }
            }
        }

        if(_charged)
        {
            // Pullback is 1 at 45 degrees, e.g. an angle of 30 gives about 0.67; nothing clamps
            // it, so larger angles exceed 1.
            float pullback = _physics.Angle / 45;
            // Taking the max means volume and pitch only rise while charged; they are reset when
            // the charge ends.
            _shineSound.volume = Mathf.Max(_shineSound.volume, pullback);
            _shineSound.pitch = Mathf.Max(_shineSound.pitch, _basePitch + pullback * (_fullPullbackPitch - _basePitch));
            
            // MinMaxCurve is a struct, so the edited copy has to be written back through the main
            // module.
            ParticleSystem.MinMaxCurve curve = _shineParticles.main.startSizeY;
            curve.constantMax = _shineMaxSize * pullback;
            ParticleSystem.MainModule main = _shineParticles.main;
            main.startSizeY = curve;
        }
    }

    [Rpc(SendTo.Everyone, InvokePermission = RpcInvokePermission.Owner)]
    private void ShowChargedRPC(bool charged)
    {
        if(charged)
        {
            _chargeParticles.Play(false);
            _chargeSound.Play();
            _shineParticles.Play();
            _shineSound.Play();
        }
        else
        {
            _shineParticles.Stop();
            _shineSound.Stop();
            // Clears the raised volume and pitch so the next charge starts from zero and
            // _basePitch.
            _shineSound.volume = 0;
            _shineSound.pitch = _basePitch;
        }

        _charged = charged;
    }
}
