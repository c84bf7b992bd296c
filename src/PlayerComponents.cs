/*
 * Gathers one player's subsystems, assigned in the inspector, so other code can reach them through
 * one object. On the local player, Start publishes this object as the static LocalComponents,
 * which PlayerMovement reads for the grapple hands, and binds input. Disabling it unbinds that
 * input.
 */
using Unity.Netcode;
using UnityEngine;
public class PlayerComponents : NetworkBehaviour, IBindCluster
{
    public static PlayerComponents LocalComponents;
    [field: SerializeField]
    public PlayerMovement Movement
    {
        get;
        private set;
    }
    [field: SerializeField]
    public PlayerCamera Camera
    {
        get;
        private set;
    }
    [field: SerializeField]
    public PlayerItems ItemSystem
    {
        get;
        private set;
    }
    [field: SerializeField]
    public FaceSystem FaceSystem
    {
        get;
        private set;
    }
    //Hands
    [field: SerializeField]
    public GrabHand LeftHand
    {
        get;
        private set;
    }
    [field: SerializeField]
    public GrabHand RightHand
    {
        get;
        private set;
    }
    [field: SerializeField]
    public GrappleHand LeftGrapple
    {
        get;
        private set;
    }
    [field: SerializeField]
    public GrappleHand RightGrapple
    {
        get;
        private set;
    }
    private void Start()
    {
        if (IsLocalPlayer)
        {
            LocalComponents = this;
            BindAll();
        }
    }
    private void OnDisable()
    {
        if (IsLocalPlayer)
            UnbindAll();
    }
    public void BindAll()
    {
        // This is recorded before the binds run. Only movement, the camera and the two grab hands
        // are bound, not the grapples or the item system.
        IBindCluster.CurrentBound = this;

        Movement.Bind();
        Camera.Bind();

        LeftHand.Bind();
        RightHand.Bind();
    }
    public void UnbindAll()
    {
        Movement.Unbind();
        Camera.Unbind();

        LeftHand.Unbind();
        RightHand.Unbind();
    }
}
