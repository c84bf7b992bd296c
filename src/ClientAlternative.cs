/*
 * On start, a client that is not the server hides this object and shows _whenClient in its place,
 * if one is set.
 */
using Unity.Netcode;

using UnityEngine;

public class ClientAlternative : MonoBehaviour
{
    [SerializeField] GameObject _whenClient;

    void Start()
    {
        if (!NetworkManager.Singleton.IsServer)
        {
            gameObject.SetActive(false);
            if (_whenClient != null)
            {
                _whenClient.SetActive(true);
            }
        }
    }
}
