/*
 * On the server, spawns a single player at this point as the local client's player object, with
 * fixed identity values and no lobby data.
 */
using Unity.Netcode;

using UnityEngine;

public class TutorialSpawn : NetworkBehaviour
{
    [SerializeField]
    private GameObject _playerPrefab;

    private void Awake()
    {
        if (NetworkManager.IsServer)
        {
            GameObject player = Instantiate(_playerPrefab, transform.position, Quaternion.identity);
            player.GetComponent<NetworkObject>().SpawnAsPlayerObject(NetworkManager.LocalClientId);
            player.GetComponent<PlayerIdentity>().SendIdentityRPC("Toppo", 0, 0);
        }
    }
}
