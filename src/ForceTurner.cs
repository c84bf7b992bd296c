/*
 * A grabbable part that, while in use, spins its yaw at _turnSpeed degrees per second, reversed
 * when a left hand holds it. On release it sends the final yaw to the owner of the root network
 * object, which applies it to the root.
 */
using Unity.Netcode;
using UnityEngine;

public class ForceTurner : ConfigGrabbable
{
    [Space(8)] 
    [SerializeField] private float _turnSpeed;

    private bool _isTurning;

    void Update()
    {
        if (_isTurning)
        {
            transform.localRotation *= Quaternion.Euler(0, _turnSpeed * Time.deltaTime * (GrabbedBy.IsLeft ? -1 : 1), 0);
        }
    }

    public override void OnUse()
    {
        _isTurning = true;
    }

    public override void OnStopUse()
    {
        _isTurning = false;
        // Targets only the owner client of the root NetworkObject.
        ForceTurnRPC(transform.localRotation.eulerAngles.y, RpcTarget.Single(transform.root.GetComponent<NetworkObject>().OwnerClientId, RpcTargetUse.Temp));
    }
    
    [Rpc(SendTo.SpecifiedInParams)]
    private void ForceTurnRPC(float rotation, RpcParams parameters)
    {
        transform.localRotation = Quaternion.Euler(0, rotation, 0);
        transform.root.rotation = transform.localRotation;
    }
}
