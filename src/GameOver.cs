/*
 * Drives the end-of-game screen from a shared timer: as remaining time drops below each threshold,
 * a full-screen image switches to a warning material, then a game-over material, and finally the
 * server destroys networked objects and loads the lobby scene for everyone.
 */
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class GameOver : MonoBehaviour
{
  [SerializeField]
  private Timer _gameTimer;
  [SerializeField]
  private Material _warnEffect;
  [SerializeField]
  private float _timeRemainingForWarn;
  [SerializeField]
  private Material _gameOverEffect;
  [SerializeField]
  private float _timeRemainingForGameover;
  [SerializeField]
  private float _timeRemainingForLobbyReturn;

  private Image _gameoverEffects;

  private void Start()
  {
    _gameoverEffects = GetComponent<Image>();
  }

  private void Update()
  {
    // Only the server takes this branch, and its early return skips the visual branches below.
    if (PlayerComponents.LocalComponents.IsServer && _gameTimer.TimeRemaining < _timeRemainingForLobbyReturn)
    {
      foreach (var networked in FindObjectsByType<NetworkObject>(FindObjectsSortMode.None))
      {
        Destroy(networked.gameObject);
      }
      NetworkManager.Singleton.SceneManager.LoadScene("Lobby", LoadSceneMode.Single);

      return;
    }

    // Game-over is tested before warn, so once both thresholds are crossed the game-over material
    // wins.
    if (_gameTimer.TimeRemaining < _timeRemainingForGameover)
    {
      _gameoverEffects.color = Color.white;
      _gameoverEffects.material = _gameOverEffect;
    }
    else if (_gameTimer.TimeRemaining < _timeRemainingForWarn)
    {
      _gameoverEffects.color = Color.white;
      _gameoverEffects.material = _warnEffect;
    }
  }
}
