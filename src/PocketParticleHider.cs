/*
 * Each frame stops the particle system while the grabbable is pocketed by the local player, and
 * plays it again in every other case.
 */
using UnityEngine;

/// <summary>
/// Stops a grabbable's particles while it sits in the local player's pocket.
/// </summary>
[RequireComponent(typeof(ParticleSystem), typeof(PhysicsGrabbable))]
public class PocketParticleHider: MonoBehaviour {
    private PhysicsGrabbable _toPocket;
    private ParticleSystem _toHide;
    /// <summary>
    /// Holds whether the most recent grabber was the local player, so that answer still applies on
    /// frames where GrabbedBy is null.
    /// </summary>
    private bool _wasLastLocal;

    private void Start() {
        _toPocket = GetComponent<PhysicsGrabbable>();
        _toHide = GetComponent<ParticleSystem>();
    }

    private void Update() {
        if (_toPocket.GrabbedBy != null) {
            _wasLastLocal = _toPocket.GrabbedBy.IsLocalPlayer;
        }
        bool shouldHide = _toPocket.IsPocketed && _wasLastLocal;
        if (_toHide.isPlaying && shouldHide) {
            _toHide.Stop();
        } else if (!_toHide.isPlaying && !shouldHide) {
            _toHide.Play();
        }
    }
}
