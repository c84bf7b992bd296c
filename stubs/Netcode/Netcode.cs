// Stand-in for the networking package's session types (Unity.Netcode): NetworkManager, its scene
// manager, connection events and the session reset. One process is one peer; for now this holds
// the roles and ids the game reads and raises this peer's own events, without any connection.
using System;
using System.Collections.Generic;

namespace Unity.Netcode
{
    /// <summary>
    /// The network session's component. It lives on an object kept across scene loads; Singleton
    /// is the enabled one.
    /// </summary>
    public class NetworkManager : UnityEngine.MonoBehaviour
    {
        /// <summary>The server's client id.</summary>
        internal const ulong ServerClientId = 0;

        private readonly List<ulong> m_ConnectedClientsIds = new List<ulong>();

        private NetworkSceneManager m_SceneManager;

        public static NetworkManager Singleton { get; internal set; }

        public bool IsServer { get; internal set; }

        public bool IsClient { get; internal set; }

        public bool IsHost { get; internal set; }

        /// <summary>Whether it has been started as a host or client and not shut down.</summary>
        public bool IsListening { get; internal set; }

        public ulong LocalClientId { get; internal set; }

        /// <summary>The connected clients' ids (the server's list; the host included).</summary>
        public IReadOnlyList<ulong> ConnectedClientsIds => m_ConnectedClientsIds;

        /// <summary>The same list, for the session to change.</summary>
        internal List<ulong> ConnectedClientsIdsList => m_ConnectedClientsIds;

        public NetworkSceneManager SceneManager
        {
            get
            {
                if (m_SceneManager == null)
                {
                    m_SceneManager = new NetworkSceneManager(this);
                }
                return m_SceneManager;
            }
        }

        public event Action<NetworkManager, ConnectionEventData> OnConnectionEvent;

        public event Action<ulong> OnClientConnectedCallback;

        /// <summary>Raised on Shutdown of a client (or host); the argument is whether it was the host.</summary>
        public event Action<bool> OnClientStopped;

        /// <summary>Raised on Shutdown of a server (or host); the argument is whether it was the host.</summary>
        public event Action<bool> OnServerStopped;

        private void Awake()
        {
            gameObject.keepAcrossLoads = true;
            if (enabled)
            {
                Singleton = this;
            }
        }

        private void OnEnable()
        {
            Singleton = this;
        }

        private void OnDisable()
        {
            if (ReferenceEquals(Singleton, this))
            {
                Singleton = null;
            }
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(Singleton, this))
            {
                Singleton = null;
            }
        }

        /// <summary>
        /// Starts as server and client with id 0, the only connected client, and raises the
        /// connection events for itself. False if already started.
        /// </summary>
        public bool StartHost()
        {
            if (IsListening)
            {
                return false;
            }
            IsServer = true;
            IsClient = true;
            IsHost = true;
            IsListening = true;
            LocalClientId = ServerClientId;
            m_ConnectedClientsIds.Clear();
            m_ConnectedClientsIds.Add(ServerClientId);
            RaiseClientConnected(ServerClientId);
            return true;
        }

        /// <summary>
        /// Starts as a client. No connection is made yet. False if already started.
        /// </summary>
        public bool StartClient()
        {
            if (IsListening)
            {
                return false;
            }
            IsClient = true;
            IsListening = true;
            return true;
        }

        /// <summary>
        /// Ends the session: clears the roles, then raises OnClientStopped if it was a client and
        /// OnServerStopped if it was a server, each with whether it was the host.
        /// </summary>
        public void Shutdown()
        {
            bool wasServer = IsServer;
            bool wasClient = IsClient;
            bool wasHost = IsHost;
            ClearRoles();
            if (wasClient)
            {
                OnClientStopped?.Invoke(wasHost);
            }
            if (wasServer)
            {
                OnServerStopped?.Invoke(wasHost);
            }
        }

        /// <summary>
        /// Forgets the roles and connected clients without raising anything.
        /// </summary>
        internal void ClearRoles()
        {
            IsServer = false;
            IsClient = false;
            IsHost = false;
            IsListening = false;
            LocalClientId = ServerClientId;
            m_ConnectedClientsIds.Clear();
        }

        /// <summary>
        /// Raises OnConnectionEvent(ClientConnected) and OnClientConnectedCallback for a client.
        /// </summary>
        internal void RaiseClientConnected(ulong clientId)
        {
            OnConnectionEvent?.Invoke(this, new ConnectionEventData { EventType = ConnectionEvent.ClientConnected, ClientId = clientId });
            OnClientConnectedCallback?.Invoke(clientId);
        }

        /// <summary>
        /// Raises OnConnectionEvent with any event.
        /// </summary>
        internal void RaiseConnectionEvent(ConnectionEventData data)
        {
            OnConnectionEvent?.Invoke(this, data);
        }
    }

    /// <summary>
    /// The session's scene loading. For now it loads the scene locally.
    /// </summary>
    public class NetworkSceneManager
    {
        internal NetworkSceneManager(NetworkManager manager)
        {
            Manager = manager;
        }

        internal NetworkManager Manager { get; }

        public void LoadScene(string sceneName, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
        }
    }

    public enum ConnectionEvent
    {
        ClientConnected = 0,
        PeerConnected = 1,
        ClientDisconnected = 2,
        PeerDisconnected = 3,
    }

    public struct ConnectionEventData
    {
        public ConnectionEvent EventType;

        public ulong ClientId;
    }

    /// <summary>
    /// The session-wide state the host's reset clears.
    /// </summary>
    internal static class NetworkSession
    {
        internal static void ResetState()
        {
            NetworkManager manager = NetworkManager.Singleton;
            if (!ReferenceEquals(manager, null))
            {
                manager.ClearRoles();
            }
            NetworkManager.Singleton = null;
        }
    }
}
