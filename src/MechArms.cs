/*
 * Bundles both punch arms and the mech camera as one input cluster. Binding marks it as the
 * current cluster and binds each part, and unbinding releases each part.
 */
using Unity.Netcode;
using UnityEngine;

public class MechArms : NetworkBehaviour, IBindCluster
{
    [SerializeField] private PunchArm _leftArm, _rightArm;
    [SerializeField] private MechCamera _mechCamera;

    public void BindAll()
    {
        IBindCluster.CurrentBound = this;

        _leftArm.Bind();
        _rightArm.Bind();
        _mechCamera.Bind();
    }

    public void UnbindAll()
    {
        _leftArm.Unbind();
        _rightArm.Unbind();
        _mechCamera.Unbind();
    }
}
