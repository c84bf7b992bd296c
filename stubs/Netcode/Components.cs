// Stand-in for the networking package's transform sync (Unity.Netcode.Components): NetworkTransform
// with its Sync flags, Interpolate and the virtual hooks the game overrides, and the state those
// hooks receive. Nothing is synchronised yet.
namespace Unity.Netcode.Components
{
    /// <summary>
    /// The state a NetworkTransform pushes and receives.
    /// </summary>
    public struct NetworkTransformState
    {
        public bool UseInterpolation { get; internal set; }
    }

    /// <summary>
    /// Which parts of the transform are synchronised, whether receivers interpolate, and the
    /// hooks around each state.
    /// </summary>
    public class NetworkTransform : NetworkBehaviour
    {
        public bool SyncPositionX = true;
        public bool SyncPositionY = true;
        public bool SyncPositionZ = true;
        public bool SyncRotAngleX = true;
        public bool SyncRotAngleY = true;
        public bool SyncRotAngleZ = true;
        public bool SyncScaleX = true;
        public bool SyncScaleY = true;
        public bool SyncScaleZ = true;
        public bool Interpolate = true;

        /// <summary>Whether the server (true) or the owner (false) drives the transform.</summary>
        protected virtual bool OnIsServerAuthoritative()
        {
            return true;
        }

        /// <summary>Called on a receiver when a new state arrives.</summary>
        protected virtual void OnNetworkTransformStateUpdated(ref NetworkTransformState oldState, ref NetworkTransformState newState)
        {
        }

        /// <summary>Called on the authority when it pushes a state.</summary>
        protected virtual void OnAuthorityPushTransformState(ref NetworkTransformState networkTransformState)
        {
        }

        /// <summary>Whether the server drives it, as the subclass says.</summary>
        internal bool IsServerAuthoritative()
        {
            return OnIsServerAuthoritative();
        }

        /// <summary>Runs the push hook with a state.</summary>
        internal void PushState(ref NetworkTransformState state)
        {
            OnAuthorityPushTransformState(ref state);
        }

        /// <summary>Runs the receive hook with the old and new state.</summary>
        internal void ReceiveState(ref NetworkTransformState oldState, ref NetworkTransformState newState)
        {
            OnNetworkTransformStateUpdated(ref oldState, ref newState);
        }
    }
}
