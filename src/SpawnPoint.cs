/*
 * Spawns one player object per entry in the static lists that Lobby.StartLobby fills, then empties
 * them. The four lists are parallel: index i holds one player's ID, name, face and palette. On the
 * server, Awake places the players evenly on a circle of radius _positionVariance around this
 * point, or at the point itself for a single player. Each is spawned as that client's player
 * object and sent its identity.
 */
using System;
using System.Collections.Generic;

using Unity.Netcode;

using UnityEngine;
using UnityEngine.SceneManagement;

public class SpawnPoint : NetworkBehaviour
{
    public static List<ulong> PlayerIds { get; private set; } = new List<ulong>();
    public static List<string> PlayerNames { get; private set; } = new List<string>();
    public static List<Int32> PlayerFaces { get; private set; } = new List<Int32>();
    public static List<Int32> PlayerPalettes { get; private set; } = new List<Int32>();

    [SerializeField]
    private GameObject _playerPrefab;

    [SerializeField]
    private float _positionVariance;

    private void Awake()
    {
        if (NetworkManager.IsServer)
        {
            for (int i = 0; i < PlayerIds.Count; i++)
            {
                // The angle is i·2π/count, with sin on x and cos on z, so four players sit at 0°,
                // 90°, 180° and 270° around the point.
                GameObject player = Instantiate(_playerPrefab, PlayerIds.Count == 1 ? 
                                                               transform.position : 
                                                               transform.position + new Vector3(Mathf.Sin(i * 2 * Mathf.PI / PlayerIds.Count) * _positionVariance, 0, Mathf.Cos(i * 2 * Mathf.PI / PlayerIds.Count) * _positionVariance), 
                                                               Quaternion.identity, 
                                                               transform.parent);
                player.GetComponent<NetworkObject>().SpawnAsPlayerObject(PlayerIds[i]);
                player.GetComponent<PlayerIdentity>().SendIdentityRPC(PlayerNames[i], PlayerFaces[i], PlayerPalettes[i]);
            }
            // Replaced with empty lists so that a later StartLobby does not append to this round's
            // players.
            PlayerIds = new List<ulong>();
            PlayerNames = new List<string>();
            PlayerFaces = new List<Int32>();
            PlayerPalettes = new List<Int32>();
        }
    }
}
