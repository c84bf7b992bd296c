/*
 * Leaving shuts down the network session; returning destroys every NetworkObject in the scene and
 * then has the network scene manager load the Lobby scene.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class PauseMenu: ActiveMenu {
    public void OnLeave() {
        NetworkManager.Singleton.Shutdown();
    }

    public void OnReturn() {
        foreach (NetworkObject networkObject in FindObjectsByType<NetworkObject>(FindObjectsSortMode.None)) {
            GameObject.Destroy(networkObject.gameObject);
        }
        NetworkManager.Singleton.SceneManager.LoadScene("Lobby", UnityEngine.SceneManagement.LoadSceneMode.Single);
    }
}
