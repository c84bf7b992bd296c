/*
 * Runs the title menu: it picks which BehaviourPath to enable on first or later loads, starts
 * hosting into the Lobby scene, and reacts to network shutdowns. The static OnShutDown handler is
 * registered once per run and returns any peer to Title when its client or server stops. The
 * per-instance OnClientStop handler, registered on enable, enables the connect-fail path if a
 * client stops while Title is already active.
 */
using Unity.Netcode;

using UnityEngine;
using UnityEngine.SceneManagement;
using static UnityEngine.Rendering.VirtualTexturing.Debugging;

public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Static, so it survives scene reloads and OnShutDown is not subscribed twice.
    /// </summary>
    private static bool _menuLoaded;

    [SerializeField]
    private BehaviourPath _pathFirstLoad;
    [SerializeField]
    private BehaviourPath _pathLaterLoads;
    [SerializeField]
    private BehaviourPath _pathConnectFail;

    // Enable the path for the first load or for later loads
    private void Start()
    {
        if (_menuLoaded == false)
        {
            _menuLoaded = true;
            if (_pathFirstLoad != null)
            {
                _pathFirstLoad.enabled = true;
            }
            NetworkManager.Singleton.OnClientStopped += OnShutDown;
            NetworkManager.Singleton.OnServerStopped += OnShutDown;
        }
        else if (_pathLaterLoads != null)
        {
            _pathLaterLoads.enabled = true;
        }
    }

    private void OnEnable()
    {
        NetworkManager.Singleton.OnClientStopped += OnClientStop;
    }

    public void OnStartHosting()
    {
        NetworkManager.Singleton.StartHost();
        NetworkManager.Singleton.SceneManager.LoadScene("Lobby", LoadSceneMode.Single);
    }

    private void OnClientStop(bool wasHost)
    {
        if (SceneManager.GetActiveScene().name == "Title")
        {
            _pathConnectFail.enabled = true;
        }
    }

    /// <summary>
    /// Static, so its subscription does not depend on any menu instance still existing.
    /// </summary>
    public static void OnShutDown(bool wasHost)
    {
        if (SceneManager.GetActiveScene().name != "Title")
        {
            SceneManager.LoadScene("Title");
        }
    }

    private void OnDisable()
    {
        NetworkManager.Singleton.OnClientStopped -= OnClientStop;
    }
}
