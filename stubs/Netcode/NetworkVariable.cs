// Stand-in for the networking package's NetworkVariable<T> and its permissions (Unity.Netcode):
// a value that raises OnValueChanged when it changes. Permissions are held, not enforced.
using System.Collections.Generic;

namespace Unity.Netcode
{
    public enum NetworkVariableReadPermission
    {
        Everyone = 0,
        Owner = 1,
    }

    public enum NetworkVariableWritePermission
    {
        Owner = 0,
        Server = 1,
    }

    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        /// <summary>Raised with the old and new value whenever Value changes.</summary>
        public OnValueChangedDelegate OnValueChanged;

        private T m_Value;

        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Owner)
        {
            m_Value = value;
            ReadPerm = readPerm;
            WritePerm = writePerm;
        }

        public NetworkVariableReadPermission ReadPerm { get; }

        public NetworkVariableWritePermission WritePerm { get; }

        public T Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                if (EqualityComparer<T>.Default.Equals(m_Value, value))
                {
                    return;
                }
                T previous = m_Value;
                m_Value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }
}
