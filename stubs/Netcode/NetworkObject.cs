// Stand-in for the networking package's object types (Unity.Netcode): NetworkObject,
// NetworkBehaviour and the references to them that RPCs carry: spawn and ownership state, read
// against this peer's NetworkManager (a clone made by Instantiate starts unspawned).

namespace Unity.Netcode
{
    /// <summary>
    /// Marks an object the session knows: spawned or not, and which client owns it.
    /// </summary>
    public class NetworkObject : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField]
        private bool m_AllowOwnerToParent;

        [field: System.NonSerialized]
        public bool IsSpawned { get; internal set; }

        /// <summary>The owning client's id; the server (0) unless given away.</summary>
        [field: System.NonSerialized]
        public ulong OwnerClientId { get; internal set; } = NetworkManager.ServerClientId;

        /// <summary>Whether it was spawned as a client's player object.</summary>
        [field: System.NonSerialized]
        public bool IsPlayerObject { get; internal set; }

        /// <summary>Whether it goes when the scene it was spawned in is unloaded.</summary>
        [field: System.NonSerialized]
        internal bool DestroyWithScene { get; set; }

        /// <summary>Whether this peer owns it.</summary>
        public bool IsOwner
        {
            get
            {
                NetworkManager manager = NetworkManager.Singleton;
                return manager != null && OwnerClientId == manager.LocalClientId;
            }
        }

        /// <summary>Whether the server owns it.</summary>
        internal bool IsOwnedByServer => OwnerClientId == NetworkManager.ServerClientId;

        /// <summary>Whether its owner (not only the server) may parent it.</summary>
        public bool AllowOwnerToParent
        {
            get
            {
                return m_AllowOwnerToParent;
            }
            set
            {
                m_AllowOwnerToParent = value;
            }
        }

        /// <summary>Spawns it owned by the server.</summary>
        public void Spawn(bool destroyWithScene = false)
        {
            IsSpawned = true;
            OwnerClientId = NetworkManager.ServerClientId;
            DestroyWithScene = destroyWithScene;
        }

        /// <summary>Spawns it as clientId's player object, owned by that client.</summary>
        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false)
        {
            IsSpawned = true;
            IsPlayerObject = true;
            OwnerClientId = clientId;
            DestroyWithScene = destroyWithScene;
        }

        public void ChangeOwnership(ulong newOwnerClientId)
        {
            OwnerClientId = newOwnerClientId;
        }

        /// <summary>Gives ownership back to the server.</summary>
        public void RemoveOwnership()
        {
            OwnerClientId = NetworkManager.ServerClientId;
        }

        /// <summary>Destroying a spawned object despawns it.</summary>
        private void OnDestroy()
        {
            IsSpawned = false;
        }
    }

    /// <summary>
    /// Base of the game's networked behaviours: the session's roles and its NetworkObject's state.
    /// </summary>
    public class NetworkBehaviour : UnityEngine.MonoBehaviour
    {
        private RpcTarget m_RpcTarget;

        public NetworkManager NetworkManager => Unity.Netcode.NetworkManager.Singleton;

        /// <summary>The nearest NetworkObject on this object or above it.</summary>
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();

        /// <summary>Builds RPC targets for RpcParams.</summary>
        public RpcTarget RpcTarget
        {
            get
            {
                if (m_RpcTarget == null)
                {
                    m_RpcTarget = new RpcTarget();
                }
                return m_RpcTarget;
            }
        }

        public bool IsServer
        {
            get
            {
                NetworkManager manager = Unity.Netcode.NetworkManager.Singleton;
                return manager != null && manager.IsServer;
            }
        }

        public bool IsClient
        {
            get
            {
                NetworkManager manager = Unity.Netcode.NetworkManager.Singleton;
                return manager != null && manager.IsClient;
            }
        }

        public bool IsHost
        {
            get
            {
                NetworkManager manager = Unity.Netcode.NetworkManager.Singleton;
                return manager != null && manager.IsHost;
            }
        }

        public bool IsOwner
        {
            get
            {
                NetworkObject networkObject = NetworkObject;
                return networkObject != null && networkObject.IsOwner;
            }
        }

        public bool IsOwnedByServer
        {
            get
            {
                NetworkObject networkObject = NetworkObject;
                return networkObject != null && networkObject.IsOwnedByServer;
            }
        }

        /// <summary>Whether its NetworkObject is a player object owned by this peer.</summary>
        public bool IsLocalPlayer
        {
            get
            {
                NetworkObject networkObject = NetworkObject;
                return networkObject != null && networkObject.IsPlayerObject && networkObject.IsOwner;
            }
        }

        public bool IsSpawned
        {
            get
            {
                NetworkObject networkObject = NetworkObject;
                return networkObject != null && networkObject.IsSpawned;
            }
        }

        public virtual void OnDestroy()
        {
        }
    }

    /// <summary>
    /// A NetworkBehaviour as an RPC argument; in one process it holds the behaviour itself.
    /// </summary>
    public struct NetworkBehaviourReference
    {
        private NetworkBehaviour m_Behaviour;

        public static implicit operator NetworkBehaviourReference(NetworkBehaviour networkBehaviour)
        {
            return new NetworkBehaviourReference { m_Behaviour = networkBehaviour };
        }

        /// <summary>The behaviour, or null if it is gone.</summary>
        public static implicit operator NetworkBehaviour(NetworkBehaviourReference networkBehaviourRef)
        {
            return networkBehaviourRef.m_Behaviour != null ? networkBehaviourRef.m_Behaviour : null;
        }
    }

    /// <summary>
    /// A NetworkObject as an RPC argument; in one process it holds the object itself.
    /// </summary>
    public struct NetworkObjectReference
    {
        private NetworkObject m_Object;

        public static implicit operator NetworkObjectReference(NetworkObject networkObject)
        {
            return new NetworkObjectReference { m_Object = networkObject };
        }

        /// <summary>The object's GameObject, or null if it is gone.</summary>
        public static implicit operator UnityEngine.GameObject(NetworkObjectReference networkObjectRef)
        {
            return networkObjectRef.m_Object != null ? networkObjectRef.m_Object.gameObject : null;
        }
    }
}
