// Stand-in for the networking package's session types (Unity.Netcode): NetworkManager, its scene
// manager, connection events and the session reset. One process is one peer: a host listens on
// 127.0.0.1 and a client connects to it over TCP, but only connections travel (each client's id
// and the network scene's name, one per line), never RPCs or variables. The sockets are polled
// from the NetworkManager's Update, so every event is raised on the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

using Unity.Netcode.Transports.UTP;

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

        /// <summary>How long StartClient waits for the host to accept.</summary>
        private const int ConnectTimeoutMilliseconds = 2000;

        private readonly List<ulong> m_ConnectedClientsIds = new List<ulong>();

        /// <summary>The host's accepted clients, or a client's one connection to its host.</summary>
        private readonly List<Connection> m_Connections = new List<Connection>();

        private TcpListener m_Listener;

        private ulong m_NextClientId;

        /// <summary>The scene a joining client is told to load.</summary>
        private string m_NetworkScene;

        private NetworkSceneManager m_SceneManager;

        /// <summary>Set when StartClient could not connect: the next poll reports it, as the package reports a failed connection after StartClient has returned.</summary>
        private bool m_ConnectFailed;

        public static NetworkManager Singleton { get; internal set; }

        public bool IsServer { get; internal set; }

        public bool IsClient { get; internal set; }

        public bool IsHost { get; internal set; }

        /// <summary>Whether it has been started as a host or client and not shut down.</summary>
        public bool IsListening { get; internal set; }

        public ulong LocalClientId { get; internal set; }

        /// <summary>The connected clients' ids: on the host every client and itself, on a client its own.</summary>
        public IReadOnlyList<ulong> ConnectedClientsIds => m_ConnectedClientsIds;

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
            CloseConnections();
            if (ReferenceEquals(Singleton, this))
            {
                Singleton = null;
            }
        }

        private void Update()
        {
            Poll();
        }

        /// <summary>
        /// Listens on 127.0.0.1 at the transport's port, then starts as server and client with id
        /// 0 and raises the connection events for itself. False if already started or the port
        /// cannot be had.
        /// </summary>
        public bool StartHost()
        {
            if (IsListening)
            {
                return false;
            }
            try
            {
                m_Listener = new TcpListener(IPAddress.Loopback, Transport().Port);
                m_Listener.Start();
            }
            catch (SocketException e)
            {
                Console.Error.WriteLine("StartHost: " + e.Message);
                m_Listener = null;
                return false;
            }
            NetworkSession.Running.Add(this);
            IsServer = true;
            IsClient = true;
            IsHost = true;
            IsListening = true;
            LocalClientId = ServerClientId;
            m_NextClientId = ServerClientId + 1;
            m_NetworkScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            m_ConnectedClientsIds.Clear();
            m_ConnectedClientsIds.Add(ServerClientId);
            RaiseClientConnected(ServerClientId);
            return true;
        }

        /// <summary>
        /// Connects to the transport's address and port. Once connected, the host's first lines
        /// give this client its id (raising its connection events) and the scene to load. If no
        /// host accepts, it still returns true, and the next poll of the frame loop raises
        /// OnClientStopped(false) and stops. False if already started.
        /// </summary>
        public bool StartClient()
        {
            if (IsListening)
            {
                return false;
            }
            IsClient = true;
            IsListening = true;
            NetworkSession.Running.Add(this);
            UnityTransport.ConnectionAddressData data = Transport();
            TcpClient client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(data.Address, data.Port).Wait(ConnectTimeoutMilliseconds))
                {
                    throw new TimeoutException("no answer from " + data.Address + ":" + data.Port);
                }
            }
            catch (Exception e) when (e is AggregateException || e is SocketException || e is TimeoutException)
            {
                Console.Error.WriteLine("StartClient: " + (e.InnerException ?? e).Message);
                client.Dispose();
                m_ConnectFailed = true;
                return true;
            }
            m_Connections.Add(new Connection(client, ServerClientId));
            return true;
        }

        /// <summary>
        /// Ends the session: closes every connection, clears the roles, then raises
        /// OnClientStopped if it was a client and OnServerStopped if it was a server, each with
        /// whether it was the host.
        /// </summary>
        public void Shutdown()
        {
            bool wasServer = IsServer;
            bool wasClient = IsClient;
            bool wasHost = IsHost;
            CloseConnections();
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

        /// <summary>Closes the listener and every connection without raising anything.</summary>
        internal void CloseConnections()
        {
            m_ConnectFailed = false;
            m_Listener?.Stop();
            m_Listener = null;
            foreach (Connection connection in m_Connections)
            {
                connection.Client.Dispose();
            }
            m_Connections.Clear();
            NetworkSession.Running.Remove(this);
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

        /// <summary>Loads a scene here as a network scene: once loaded, its NetworkObjects are spawned, owned by the server.</summary>
        internal void LoadNetworkScene(string sceneName)
        {
            m_NetworkScene = sceneName;
            Action<string> spawn = null;
            spawn = loaded =>
            {
                UnityEngine.Engine.SceneLoaded -= spawn;
                if (loaded == sceneName)
                {
                    foreach (NetworkObject networkObject in FindObjectsByType<NetworkObject>(UnityEngine.FindObjectsSortMode.None))
                    {
                        if (!networkObject.IsSpawned)
                        {
                            networkObject.Spawn(true);
                        }
                    }
                }
            };
            UnityEngine.Engine.SceneLoaded += spawn;
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
        }

        /// <summary>Sends a line to every connection (the host's clients).</summary>
        internal void SendToAll(string line)
        {
            foreach (Connection connection in m_Connections)
            {
                connection.Send(line);
            }
        }

        /// <summary>
        /// Accepts waiting connections (host), reads what arrived and notices closed connections.
        /// </summary>
        private void Poll()
        {
            if (m_ConnectFailed)
            {
                Shutdown(); // its CloseConnections clears the flag
            }
            while (m_Listener != null && m_Listener.Pending())
            {
                Connection accepted = new Connection(m_Listener.AcceptTcpClient(), m_NextClientId++);
                m_Connections.Add(accepted);
                m_ConnectedClientsIds.Add(accepted.ClientId);
                accepted.Send("id " + accepted.ClientId);
                accepted.Send("scene " + m_NetworkScene);
                RaiseClientConnected(accepted.ClientId);
            }
            foreach (Connection connection in m_Connections.ToArray())
            {
                if (!m_Connections.Contains(connection))
                {
                    continue;
                }
                List<string> lines = connection.Receive(out bool closed);
                if (!IsServer)
                {
                    lines.ForEach(FromHost);
                }
                if (closed)
                {
                    Closed(connection);
                }
            }
        }

        /// <summary>A client's handling of its host's lines: "id N" and "scene NAME".</summary>
        private void FromHost(string line)
        {
            if (!IsListening)
            {
                return;
            }
            if (line.StartsWith("id "))
            {
                LocalClientId = ulong.Parse(line.Substring(3));
                m_ConnectedClientsIds.Clear();
                m_ConnectedClientsIds.Add(LocalClientId);
                RaiseClientConnected(LocalClientId);
            }
            else if (line.StartsWith("scene "))
            {
                LoadNetworkScene(line.Substring(6));
            }
        }

        /// <summary>On the host a closed client is disconnected; a client whose host closed stops.</summary>
        private void Closed(Connection connection)
        {
            if (!IsServer)
            {
                Shutdown();
                return;
            }
            connection.Client.Dispose();
            m_Connections.Remove(connection);
            m_ConnectedClientsIds.Remove(connection.ClientId);
            OnConnectionEvent?.Invoke(this, new ConnectionEventData { EventType = ConnectionEvent.ClientDisconnected, ClientId = connection.ClientId });
        }

        /// <summary>
        /// Raises OnClientConnectedCallback, then OnConnectionEvent(ClientConnected), for a client,
        /// in the package's order.
        /// </summary>
        private void RaiseClientConnected(ulong clientId)
        {
            OnClientConnectedCallback?.Invoke(clientId);
            OnConnectionEvent?.Invoke(this, new ConnectionEventData { EventType = ConnectionEvent.ClientConnected, ClientId = clientId });
        }

        private UnityTransport.ConnectionAddressData Transport()
        {
            UnityTransport transport = GetComponent<UnityTransport>();
            return transport != null ? transport.ConnectionData : new UnityTransport.ConnectionAddressData();
        }

        /// <summary>One TCP connection and the part of a line read from it so far.</summary>
        private sealed class Connection
        {
            private readonly StringBuilder m_Pending = new StringBuilder();

            internal Connection(TcpClient client, ulong clientId)
            {
                Client = client;
                ClientId = clientId;
            }

            internal TcpClient Client { get; }

            /// <summary>The client's id (on a client: the server's).</summary>
            internal ulong ClientId { get; }

            internal void Send(string line)
            {
                try
                {
                    Client.GetStream().Write(Encoding.UTF8.GetBytes(line + "\n"));
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is InvalidOperationException)
                {
                    // A closed connection is noticed by the next poll.
                }
            }

            /// <summary>The whole lines that have arrived, and whether the other side has closed.</summary>
            internal List<string> Receive(out bool closed)
            {
                Socket socket = Client.Client;
                closed = false;
                try
                {
                    while (!closed && socket.Poll(0, SelectMode.SelectRead))
                    {
                        byte[] buffer = new byte[Math.Max(socket.Available, 1)];
                        int read = socket.Receive(buffer);
                        closed = read == 0;
                        m_Pending.Append(Encoding.UTF8.GetString(buffer, 0, read));
                    }
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    closed = true;
                }
                List<string> lines = new List<string>();
                string pending = m_Pending.ToString();
                int end;
                while ((end = pending.IndexOf('\n')) >= 0)
                {
                    lines.Add(pending.Substring(0, end));
                    pending = pending.Substring(end + 1);
                }
                m_Pending.Clear().Append(pending);
                return lines;
            }
        }
    }

    /// <summary>
    /// The session's scene loading: the server loads a scene and its clients are told to load it too.
    /// </summary>
    public class NetworkSceneManager
    {
        private readonly NetworkManager m_Manager;

        internal NetworkSceneManager(NetworkManager manager)
        {
            m_Manager = manager;
        }

        /// <summary>Server only: loads the scene here (at the end of the frame) and tells every connected client its name.</summary>
        public void LoadScene(string sceneName, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
        {
            if (!m_Manager.IsServer)
            {
                Console.Error.WriteLine("NetworkSceneManager.LoadScene: only the server loads network scenes.");
                return;
            }
            m_Manager.LoadNetworkScene(sceneName);
            m_Manager.SendToAll("scene " + sceneName);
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
    /// The session-wide state: the started NetworkManagers, which the host's reset closes.
    /// </summary>
    public static partial class NetworkSession
    {
        internal static readonly List<NetworkManager> Running = new List<NetworkManager>();

        internal static void ResetState()
        {
            foreach (NetworkManager manager in Running.ToArray())
            {
                manager.CloseConnections();
                manager.ClearRoles();
            }
            Running.Clear();
            NetworkManager.Singleton = null;
        }
    }
}
