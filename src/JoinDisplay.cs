/*
 * Fills in the text on the first Update and then disables itself. The server shows its host's IPv4
 * address as hex bytes joined by hyphens; a client shows the code it typed.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;

using TMPro;

using Unity.Netcode;

using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class JoinDisplay : MonoBehaviour
{
    TMP_Text _joinCodeText;

    public static string Joined;

    void Update()
    {
        _joinCodeText = GetComponent<TMP_Text>();

        if (NetworkManager.Singleton.IsServer)
        {
            foreach (IPAddress address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    // Each byte becomes two hex digits, so 255 becomes FF. Each IPv4 address
                    // overwrites the text, so the last one in the list is shown.
                    _joinCodeText.text = string.Join('-', address.GetAddressBytes().Select(ipByte => ipByte.ToString("X2")));
                }
            }
        }
        else
        {
            _joinCodeText.text = JoinInput.LastCode.Replace(' ', '-');
        }

        enabled = false;
    }
}
