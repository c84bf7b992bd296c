using UnityEngine;
using UnityEngine.InputSystem;

public class FullscreenToggler : MonoBehaviour
{
    [SerializeField] InputActionReference _toggleKey;

    void Start()
    {
        // Starts in fullscreen at the display's current resolution.
        Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);

        _toggleKey.action.Enable();
        // The handler is static, so it keeps working after this component destroys itself below.
        _toggleKey.action.performed += ToggleFullscreen;

        Destroy(this);
    }

    static void ToggleFullscreen(InputAction.CallbackContext _)
    {
        // The change applies at the end of the frame, so the new state is taken before it.
        bool toFullscreen = !Screen.fullScreen;
        Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, toFullscreen);
        if (toFullscreen)
        {
            // When fullscreen, uses the borderless fullscreen-window mode.
            Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
        }
    }
}
