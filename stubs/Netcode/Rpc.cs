// Stand-in for the networking package's RPC types (Unity.Netcode): the [Rpc] attribute, whom an
// RPC goes to and who may call it, and the parameters and targets an RPC method takes. After the
// game's build, stubs/Weaver puts at the start of each [Rpc] method a call to
// NetworkSession.ShouldRun, which says whether the body runs on this peer (the only peer there is).
using System;

namespace Unity.Netcode
{
    /// <summary>Which peers run an RPC.</summary>
    public enum SendTo
    {
        Everyone = 0,
        Server = 1,
        SpecifiedInParams = 2,
        NotServer = 3,
        NotOwner = 4,
        NotMe = 5,
    }

    /// <summary>Which peers may call an RPC.</summary>
    public enum RpcInvokePermission
    {
        Owner = 0,
        Server = 1,
        Everyone = 2,
    }

    /// <summary>Marks a method as an RPC sent to target; anyone may call it unless InvokePermission says otherwise.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public RpcAttribute(SendTo target)
        {
            Target = target;
        }

        /// <summary>Which peers run it.</summary>
        public SendTo Target { get; }

        public RpcInvokePermission InvokePermission { get; set; } = RpcInvokePermission.Everyone;
    }

    public enum RpcTargetUse
    {
        Temp = 0,
    }

    /// <summary>A set of peers an RPC is sent to.</summary>
    public abstract class BaseRpcTarget
    {
        internal BaseRpcTarget()
        {
        }
    }

    /// <summary>One client, by id.</summary>
    internal sealed class SingleRpcTarget : BaseRpcTarget
    {
        internal SingleRpcTarget(ulong clientId)
        {
            ClientId = clientId;
        }

        internal ulong ClientId { get; }
    }

    /// <summary>Makes targets for SendTo.SpecifiedInParams RPCs.</summary>
    public class RpcTarget
    {
        internal RpcTarget()
        {
        }

        public BaseRpcTarget Single(ulong clientId, RpcTargetUse use)
        {
            return new SingleRpcTarget(clientId);
        }
    }

    /// <summary>What an RPC sender gets to know.</summary>
    public struct RpcReceiveParams
    {
        public ulong SenderClientId;
    }

    /// <summary>An RPC method's optional last parameter: the target it was sent to and what the receiver learns.</summary>
    public struct RpcParams
    {
        public RpcReceiveParams Receive;

        /// <summary>The peers a SpecifiedInParams RPC goes to (null when not given).</summary>
        internal BaseRpcTarget Target;

        public static implicit operator RpcParams(BaseRpcTarget target)
        {
            return new RpcParams { Target = target };
        }
    }

    public static partial class NetworkSession
    {
        /// <summary>
        /// Whether an RPC body runs on this peer: this peer may call it (invokePermission, an
        /// RpcInvokePermission, or -1 when the attribute names none: anyone) and it is one of the
        /// peers sendTo (a SendTo) names. Called by the code the weaver inserts.
        /// </summary>
        public static bool ShouldRun(NetworkBehaviour behaviour, int sendTo, int invokePermission)
        {
            RpcParams rpcParams = default;
            return ShouldRun(behaviour, sendTo, invokePermission, ref rpcParams);
        }

        /// <summary>The same for an RPC with RpcParams, whose Receive.SenderClientId it sets to this peer's id.</summary>
        public static bool ShouldRun(NetworkBehaviour behaviour, int sendTo, int invokePermission, ref RpcParams rpcParams)
        {
            NetworkManager manager = NetworkManager.Singleton;
            bool isServer = manager != null && manager.IsServer;
            ulong localId = manager != null ? manager.LocalClientId : NetworkManager.ServerClientId;
            bool isOwner = behaviour.IsOwner;
            rpcParams.Receive.SenderClientId = localId;
            bool mayCall = invokePermission switch
            {
                (int)RpcInvokePermission.Owner => isOwner,
                (int)RpcInvokePermission.Server => isServer,
                _ => true,
            };
            bool runsHere = (SendTo)sendTo switch
            {
                SendTo.Everyone => true,
                SendTo.Server => isServer,
                SendTo.NotServer => !isServer,
                SendTo.NotOwner => !isOwner,
                SendTo.SpecifiedInParams => rpcParams.Target is SingleRpcTarget single && single.ClientId == localId,
                _ => false,
            };
            return mayCall && runsHere;
        }
    }
}
