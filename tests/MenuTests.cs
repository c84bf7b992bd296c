/*
 * Checks in one run that the settings and pause menus start hidden, open on their own keys and
 * hold the player's Move action while open. It also checks that opening settings hides pause, that
 * the fullscreen key takes effect a frame later, and that Quitter requests a quit.
 */
using UnityEngine;
using UnityEngine.InputSystem;

using Xunit;

public class MenuTests : StandInTest
{
    [Fact]
    public void MenusTakeTurnsHoldingThePlayersControlsTheTogglerFlipsFullscreenAndQuitQuits()
    {
        // Clears the static current menu so that the first toggle starts with no menu open.
        SetStatic(typeof(ActiveMenu), "_currentMenu", null);
        PlayerRig player = PlayerBuilder.SpawnLocal(Vector3.zero);
        InputAction settingsKey = new(), pauseKey = new(), fullscreenKey = new();
        GameObject settings = UiKit.Make<ActiveMenu>("_toggleInput", InputActionReference.Create(settingsKey)).gameObject;
        GameObject pause = UiKit.Make<PauseMenu>("_toggleInput", InputActionReference.Create(pauseKey)).gameObject;
        FullscreenToggler toggler = UiKit.Make<FullscreenToggler>("_toggleKey", InputActionReference.Create(fullscreenKey));

        Engine.Frame();
        // After one frame the toggler compares equal to null, yet its key still flips fullscreen
        // below.
        Assert.Equal((false, false, true, true), (settings.activeSelf, pause.activeSelf, toggler == null, Screen.fullScreen));
        pauseKey.Perform();
        Assert.Equal((true, false), (pause.activeSelf, player.Move.enabled));
        settingsKey.Perform();
        Assert.Equal((false, true, false), (pause.activeSelf, settings.activeSelf, player.Move.enabled));
        settingsKey.Perform();
        Assert.Equal((false, true), (settings.activeSelf, player.Move.enabled));
        fullscreenKey.Perform();
        Engine.Frame(); // the change applies at the end of the frame
        Assert.False(Screen.fullScreen);
        fullscreenKey.Perform();
        Engine.Frame();
        // Returning to fullscreen also reports a 1920-wide resolution.
        Assert.Equal((true, 1920), (Screen.fullScreen, Screen.currentResolution.width));
        UiKit.Make<Quitter>().Quit();
        Assert.True(Engine.QuitRequested);
    }
}
