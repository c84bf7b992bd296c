/*
 * Holds a player's face and palette IDs. They stay -1 until the server's RPC reaches this copy and
 * sets them, along with the object's name and its default face.
 */
using Unity.Netcode;
using UnityEngine.InputSystem.Utilities;
using UnityEngine;
public class PlayerIdentity : NetworkBehaviour, IPaletteSource
{
    private PlayerComponents _componentSet;
    private void Awake()
    {
        _componentSet = GetComponent<PlayerComponents>();
    }
    public int FaceID
    {
        get;
        private set;
    } = -1;
    public int PaletteID
    {
        get;
        private set;
    } = -1;

    [Rpc(SendTo.Everyone, InvokePermission = RpcInvokePermission.Server)]
    public void SendIdentityRPC(string name, int face, int palette)
    {
        gameObject.name = name;
        FaceID = face;
        PaletteID = palette;

        // face must be a valid index into IdentityManager.Faces.
        _componentSet.FaceSystem.SetDefaultFace(IdentityManager.Faces[FaceID]);
    }
}
