/*
 * Sets which scene the lobby will load, resetting it to _default at Start, and can instead start a
 * host and load a scene directly without the lobby.
 */
using UnityEngine;
using Unity.Netcode;

public class LobbySwitcher : MonoBehaviour
{
    [SerializeField]
    private string _default;

    private void Start()
    {
        Lobby.HostScene = _default;
    }

    public void ChangeLobbyType(string newHosted)
    {
        Lobby.HostScene = newHosted;
    }
    public void LoadWithoutLobby(string sceme)
    {
        NetworkManager.Singleton.StartHost();
        NetworkManager.Singleton.SceneManager.LoadScene(sceme, UnityEngine.SceneManagement.LoadSceneMode.Single);
    }
}
