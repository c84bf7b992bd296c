using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Something that breaks an obstacle when it touches it
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public abstract class ObstacleBreaker : NetworkBehaviour
{
    private ParticleSystem _particles;
    private Collider[] _nonAllocColliders;

    [SerializeField] private float _breakRadius;
    [SerializeField] private float _breakOffset;
    [SerializeField] private int _maxBreakIntersects;

    public abstract bool IsBreaking { get; }
    public abstract bool IsFist { get; }

    protected virtual void Start()
    {
        _particles = GetComponent<ParticleSystem>();
        _nonAllocColliders = new Collider[_maxBreakIntersects];
    }

    /// <summary>
    /// Only the owner detects hits and sends the RPC. Particles run on every peer because
    /// IsBreaking reads synced state.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        if (IsOwner)
        {
            // The sphere sits _breakOffset ahead along forward. Hits beyond _maxBreakIntersects
            // are dropped.
            int hitColliders = Physics.OverlapSphereNonAlloc(transform.position + transform.forward * _breakOffset, _breakRadius, _nonAllocColliders);

            if (hitColliders >= _maxBreakIntersects)
            {
                print("Breaking has hit its max amount of intersections!");
            }

            for (int i = 0; i < hitColliders; i++)
            {
                // The Obstacle must be on the same GameObject as the collider. One already broken,
                // through another of its colliders or an earlier step, is left alone.
                if (_nonAllocColliders[i].TryGetComponent<Obstacle>(out Obstacle foundObstacle) && !foundObstacle.IsBroken)
                {
                    // Any touch breaks; IsBreaking only decides whether the break counts as
                    // intended.
                    BreakObstacleRPC(foundObstacle);
                }
            }
        }

        if (IsBreaking && !_particles.isPlaying)
        {
            _particles.Play();
        }
        else if (!IsBreaking && _particles.isPlaying)
        {
            _particles.Stop();
        }
    }

    /// <summary>
    /// Only the owner may send, and it runs on the sender too.
    /// </summary>
    [Rpc(SendTo.Everyone, InvokePermission = RpcInvokePermission.Owner)]
    private void BreakObstacleRPC(NetworkBehaviourReference obstacleRef)
    {
        ((Obstacle)obstacleRef).Break(this);
    }
}
