/*
 * On each connection event for a client other than the local one, instantiates the player prefab
 * here, spawns it as that client's player object and sends it a generated identity.
 */
using Unity.Netcode;
using UnityEngine;

public class LateJoiner : MonoBehaviour
{
  [SerializeField]
  private GameObject _playerPrefab;

  
  private void Start()
  {
    NetworkManager.Singleton.OnConnectionEvent += OnLateConnect;
  }

  private void OnDestroy()
  {
    // The manager may already be gone during shutdown, so it is checked before unsubscribing.
    if (NetworkManager.Singleton != null)
    {
      NetworkManager.Singleton.OnConnectionEvent -= OnLateConnect;
    }
  }

  private void OnLateConnect(NetworkManager manager, ConnectionEventData data)
  {
    if (data.EventType == ConnectionEvent.ClientConnected && data.ClientId != manager.LocalClientId)
    {
      GameObject player = Instantiate(_playerPrefab, transform.position, Quaternion.identity, transform.parent);
      player.GetComponent<NetworkObject>().SpawnAsPlayerObject(data.ClientId);

      // The assignment names the object and passes the same string, e.g. "Late472", as the
      // identity; integer Random.Range excludes 999, so suffixes run 100 to 998.
      player.GetComponent<PlayerIdentity>().SendIdentityRPC(player.name = "Late" + Random.Range(100, 999), 0, 0);
    }
  }
}
