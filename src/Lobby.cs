/*
 * Keeps the lobby's rows for other players in step with the netcode session and relays each
 * player's chosen name, face and palette. Connection events add or remove rows for remote clients;
 * when a client joins, the server sends it every row it knows, plus its own entry if it is also a
 * client, and each peer broadcasts its own edits through SendNewInfoRPC. The local player lives
 * only in _localEntry. StartLobby copies all of this into SpawnPoint's static lists before loading
 * HostScene.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using Unity.Collections;
using Unity.Netcode;

using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using static UnityEngine.Rendering.VirtualTexturing.Debugging;

using Random = UnityEngine.Random;

public partial class Lobby : NetworkBehaviour
{
    /// <summary>
    /// Static, so LobbySwitcher can change it without a reference to this object.
    /// </summary>
    public static string HostScene = "Sandbox";
    /// <summary>
    /// Rows for remote players, in creation order; a row's index at creation sets its vertical
    /// offset.
    /// </summary>
    private List<LobbyEntry> _playerEntries = new List<LobbyEntry>();

    /// <summary>
    /// Network form of one player's lobby data, built from a row or defaulted for the local player.
    /// </summary>
    private struct UnbuiltEntry : INetworkSerializable
    {
        public ulong ID;
        public string SentName;
        public Int32 SentFace;
        public Int32 SentPalette;

        public UnbuiltEntry(LobbyEntry entry)
        {
            this.ID = entry.PlayerID;
            this.SentName = entry.Name;
            this.SentFace = entry.Face;
            this.SentPalette = entry.Palette;
        }

        public UnbuiltEntry(ulong id)
        {
            this.ID = id;
            this.SentName = "Unnamed";
            this.SentFace = 0;
            this.SentPalette = 0;
        }

        /// <summary>
        /// Both branches use the same field order; changing one side alone would put values into
        /// the wrong fields.
        /// </summary>
        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            if (serializer.IsWriter)
            {
                var writer = serializer.GetFastBufferWriter();
                writer.WriteValueSafe(ref ID);
                writer = serializer.GetFastBufferWriter();
                writer.WriteValueSafe(SentName);
                writer = serializer.GetFastBufferWriter();
                writer.WriteValueSafe(ref SentFace);
                writer = serializer.GetFastBufferWriter();
                writer.WriteValueSafe(ref SentPalette);
            }
            else
            {
                var reader = serializer.GetFastBufferReader();
                reader.ReadValueSafe(out ID);
                reader = serializer.GetFastBufferReader();
                reader.ReadValueSafe(out SentName);
                reader = serializer.GetFastBufferReader();
                reader.ReadValueSafe(out SentFace);
                reader = serializer.GetFastBufferReader();
                reader.ReadValueSafe(out SentPalette);
            }
        }
    }

    /// <summary>
    /// This player's own data; each SendNew* call changes one field and then resends the whole
    /// struct.
    /// </summary>
    private UnbuiltEntry _localEntry;

    [SerializeField]
    private Transform _othersList;

    [SerializeField]
    private GameObject _othersPrefab;

    // Handle network event and sending all existing information to joining players
    private void OnEnable()
    {
        // OnConnectionEvent drives rows on every peer, while OnClientConnectedCallback lets the
        // server push the roster to a joining client.
        NetworkManager.Singleton.OnConnectionEvent += OnConnect;
        NetworkManager.Singleton.OnClientConnectedCallback += OnClientConnect;
        _localEntry = new UnbuiltEntry(NetworkManager.Singleton.LocalClientId);

        // Clients connected before this subscription raise no event here, so each is replayed as a
        // ClientConnected event; OnConnect skips the local ID.
        foreach (ulong player in NetworkManager.Singleton.ConnectedClientsIds)
        {
            OnConnect(NetworkManager.Singleton, new ConnectionEventData() { EventType = ConnectionEvent.ClientConnected, ClientId = player });
        }
    }

    private void OnConnect(NetworkManager netManager, ConnectionEventData connectInfo)
    {
        // The local player never gets a row.
        if (connectInfo.ClientId != netManager.LocalClientId)
        {
            LobbyEntry entry = _playerEntries.Find((LobbyEntry entry) => { return entry.PlayerID == connectInfo.ClientId; });
            // A known ID is only removed on disconnect and an unknown one only added on connect,
            // so repeated events create no duplicate row.
            if (entry == null)
            {
                if (connectInfo.EventType == ConnectionEvent.ClientConnected || connectInfo.EventType == ConnectionEvent.PeerConnected)
                {
                    LobbyEntry newEntry = Instantiate(_othersPrefab, _othersList).GetComponent<LobbyEntry>();
                    newEntry.PlayerID = connectInfo.ClientId;
                    RectTransform entryRect = newEntry.GetComponent<RectTransform>();
                    // Rows stack downward by count: with 30-unit-tall rows, the third row (count
                    // 2) moves 60 below the prefab's anchored position.
                    entryRect.anchoredPosition += _playerEntries.Count * entryRect.sizeDelta.y * Vector2.down;
                    _playerEntries.Add(newEntry);
                }
            }
            else
            {
                if (connectInfo.EventType == ConnectionEvent.ClientDisconnected || connectInfo.EventType == ConnectionEvent.PeerDisconnected)
                {
                    Destroy(entry.gameObject);
                    _playerEntries.Remove(entry);
                }
            }
        }
    }
    private void OnClientConnect(ulong clientId)
    {
        // Only the server sends the roster; on other peers this callback does nothing.
        if (IsServer)
        {
            UnbuiltEntry[] sentInfo = _playerEntries.Select((LobbyEntry entry) => { return new UnbuiltEntry(entry); } ).ToArray();
            // A host is both server and client and has no row for itself, so its own entry is
            // appended.
            if (IsClient)
            {
                sentInfo = sentInfo.Concat(new UnbuiltEntry[] { _localEntry }).ToArray();
            }
            // The Temp target sends this call to the joining client only.
            ShowPeersRPC(sentInfo, RpcTarget.Single(clientId, RpcTargetUse.Temp));
        }
    }
    /// <summary>
    /// Only the server may invoke it; the receiver is chosen per call.
    /// </summary>
    [Rpc(SendTo.SpecifiedInParams, InvokePermission = RpcInvokePermission.Server)]
    private void ShowPeersRPC(UnbuiltEntry[] entries, RpcParams sendTo = new RpcParams())
    {
        for (int i = 0; i < entries.Length; i++)
        {
            UnbuiltEntry sentInfo = entries[i];
            // Matching by ID fills in a row already made by OnConnect instead of creating a second
            // one.
            LobbyEntry entry = _playerEntries.Find((LobbyEntry entry) => { return entry.PlayerID == sentInfo.ID; });
            if (entry == null)
            {
                entry = Instantiate(_othersPrefab, _othersList).GetComponent<LobbyEntry>();
                RectTransform entryRect = entry.GetComponent<RectTransform>();
                entryRect.anchoredPosition += _playerEntries.Count * entryRect.sizeDelta.y * Vector2.down;
                _playerEntries.Add(entry);
            }
            // Found or created, the row takes the sent ID, name, face and palette.
            {
                entry.PlayerID = sentInfo.ID;
                entry.Name = sentInfo.SentName;
                entry.Face = sentInfo.SentFace;
                entry.Palette = sentInfo.SentPalette;
            }
        }
    }

    /// <summary>
    /// Peers always receive all three fields, not just the one that changed.
    /// </summary>
    public void SendNewName(string newName)
    {
        _localEntry.SentName = newName;
        SendNewInfoRPC(_localEntry);
    }
    public void SendNewFace(int newFace)
    {
        _localEntry.SentFace = newFace;
        SendNewInfoRPC(_localEntry);
    }
    public void SendNewPalette(int newPalette)
    {
        _localEntry.SentPalette = newPalette;
        SendNewInfoRPC(_localEntry);
    }

    /// <summary>
    /// Sets the name, face and palette on the other peers' row for this player.
    /// </summary>
    [Rpc(SendTo.NotMe)]
    private void SendNewInfoRPC(UnbuiltEntry sentInfo)
    {
        // Info for a player with no row yet is dropped, not kept for later.
        LobbyEntry entry = _playerEntries.Find((LobbyEntry entry) => { return entry.PlayerID == sentInfo.ID; });
        if (entry != null)
        {
            entry.Name = sentInfo.SentName;
            entry.Face = sentInfo.SentFace;
            entry.Palette = sentInfo.SentPalette;
        }
    }

    public void LeaveLobby()
    {
        // MainMenu registers handlers on the stop events that load the Title scene.
        NetworkManager.Shutdown();
    }

    /// <summary>
    /// All four static lists are appended together, so index i in each describes the same player.
    /// </summary>
    public void StartLobby()
    {
        foreach (LobbyEntry entry in _playerEntries)
        {
            SpawnPoint.PlayerIds.Add(entry.PlayerID);
            SpawnPoint.PlayerNames.Add(entry.Name);
            SpawnPoint.PlayerFaces.Add(entry.Face);
            SpawnPoint.PlayerPalettes.Add(entry.Palette);
        }
        // The host has no row for itself, so its entry goes last.
        if (IsHost)
        {
            SpawnPoint.PlayerIds.Add(_localEntry.ID);
            SpawnPoint.PlayerNames.Add(_localEntry.SentName);
            SpawnPoint.PlayerFaces.Add(_localEntry.SentFace);
            SpawnPoint.PlayerPalettes.Add(_localEntry.SentPalette);
        }
        // SpawnPoint in the loaded scene reads the lists in Awake.
        NetworkManager.SceneManager.LoadScene(HostScene, LoadSceneMode.Single);
    }

    // Stop handling network events
    private void OnDisable()
    {
        // Without unsubscribing, the NetworkManager singleton would keep calling into this object
        // after it is disabled or destroyed.
        NetworkManager.Singleton.OnConnectionEvent -= OnConnect;
        NetworkManager.Singleton.OnClientConnectedCallback -= OnClientConnect;
    }
}
