using UnityEngine;

/// <summary>
/// An obstacle breaker thats initiated by the legs
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class LegKick : ObstacleBreaker
{
    private LegPhysics _physics;

    /// <summary>
    /// Breaks only while the parent leg reports a kick; a leg never counts as a fist.
    /// </summary>
    public override bool IsBreaking => _physics.IsKicking;
    public override bool IsFist => false;

    protected override void Start()
    {
        base.Start();
        _physics = GetComponentInParent<LegPhysics>();
    }
}
