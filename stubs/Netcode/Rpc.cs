// Stand-in for the networking package's RPC types (Unity.Netcode): the [Rpc] attribute, whom an
// RPC goes to and who may call it, and the parameters and targets an RPC method takes. For now
// they hold their values; deciding where an RPC runs comes later.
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
}
