// Stand-in for the networking package's transport (Unity.Netcode.Transports.UTP): UnityTransport
// holding the address and port a client connects to and a host listens on.
using System;

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : UnityEngine.MonoBehaviour
    {
        /// <summary>Where to connect; a field so the game can assign Address in place.</summary>
        public ConnectionAddressData ConnectionData = new ConnectionAddressData();

        [Serializable]
        public struct ConnectionAddressData
        {
            public string Address = "127.0.0.1";

            public ushort Port = 7777;

            public ConnectionAddressData()
            {
            }
        }
    }
}
