/*
 * On the owning, spawned instance, steps both legs each physics tick and then sets the body
 * height. Both legs finish VelocityUpdate before either runs ApplyAngles, so each clamp reads the
 * other leg's updated angle.
 */
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public class MechLegs : NetworkBehaviour, IBindCluster
{
    [SerializeField] private LegPhysics _leftLeg, _rightLeg;
    [SerializeField] private MechCamera _mechCamera;
    [SerializeField] private float _legLength;

    public float RootHeight { get; set; }

    void Start()
    {
        RootHeight = transform.position.y;
    }

    void FixedUpdate()
    {
        if (IsOwner && IsSpawned)
        {
            _leftLeg.VelocityUpdate();
            _rightLeg.VelocityUpdate();

            _leftLeg.ApplyAngles();
            _rightLeg.ApplyAngles();

            // The left leg sets the height when the right knee is bent, or when the left knee is
            // straight and the left angle is larger. Height is RootHeight − L·(1 − cos θ), so 60°
            // puts the root half a leg length below RootHeight.
            transform.position = new
                (transform.position.x,
                RootHeight + _legLength * (Mathf.Cos((
                _rightLeg.KneeBent || (_leftLeg.Angle > _rightLeg.Angle && !_leftLeg.KneeBent) ?
                _leftLeg.Angle : _rightLeg.Angle) * Mathf.Deg2Rad) - 1),
                transform.position.z);
        }
    }

    public void BindAll()
    {
        IBindCluster.CurrentBound = this;

        _leftLeg.Bind();
        _rightLeg.Bind();
        _mechCamera.Bind();
    }

    public void UnbindAll()
    {
        _leftLeg.Unbind();
        _rightLeg.Unbind();
        _mechCamera.Unbind();
    }
}
