/*
 * Fades the elevator's winch and clack loops in while it moves and out when it stops. It also
 * rings a ding once when it comes to rest.
 */
using UnityEngine;

/// <summary>
/// Contains the logic of physical audio sources the elevator contains, and when to play them.
/// </summary>
[RequireComponent(typeof(Elevator))]
public class ElevatorSounds : MonoBehaviour
{
    [SerializeField] private AudioSource _winchLoopSource;
    [SerializeField] private AudioSource _clackLoopSource;
    [SerializeField] private float _loopPickupSpeed;
    [SerializeField] private float _winchStartPitch;

    [SerializeField] private AudioSource _dingSource;
    private Elevator _elevator;
    private bool _wasMoving;

    private void Start()
    {
        _elevator = GetComponent<Elevator>();
    }

    private void Update()
    {
        // Gives a frame-rate independent blend factor: after one second only 1/_loopPickupSpeed of
        // the gap remains. For example, a speed of 4 leaves a quarter.
        float lerpAmount = 1 - Mathf.Pow(1 / _loopPickupSpeed, Time.deltaTime);
        if (_elevator.IsMoving)
        {
            _winchLoopSource.pitch = Mathf.Lerp(_winchLoopSource.pitch, 1, lerpAmount);
            _winchLoopSource.volume = Mathf.Lerp(_winchLoopSource.volume, 1, lerpAmount);
            // The clack loop copies the winch volume, so both fade together.
            _clackLoopSource.volume = _winchLoopSource.volume;
        }
        else
        {
            _winchLoopSource.pitch = Mathf.Lerp(_winchLoopSource.pitch, _winchStartPitch, lerpAmount);
            _winchLoopSource.volume = Mathf.Lerp(_winchLoopSource.volume, 0, lerpAmount);
            _clackLoopSource.volume = _winchLoopSource.volume;

            if(_wasMoving)
            {
                _dingSource.Play();
            }
        }

        // This is recorded after the checks, so the ding fires only on the first frame after
        // IsMoving turns false.
        _wasMoving = _elevator.IsMoving;
    }
}
