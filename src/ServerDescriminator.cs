/*
 * On Start, activates one of two objects depending on whether this instance is the server, and
 * deactivates the other.
 */
using Unity.Netcode;
using UnityEngine;

public class ServerDescriminator: NetworkBehaviour {
    [SerializeField]
    private GameObject _whenServer;

    [SerializeField]
    private GameObject _whenClient;

    private void Start() {
        _whenServer.SetActive(IsServer);
        _whenClient.SetActive(!IsServer);
    }
}
