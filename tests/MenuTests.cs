using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

using Xunit;

public class MenuTests : StandInTest
{
    [Fact]
    public void MenusHideAtStartTakeTurnsHoldingThePlayersControlsAndQuitQuits()
    {
        SetStatic(typeof(ActiveMenu), "_currentMenu", null);
        PlayerRig player = PlayerBuilder.SpawnLocal(Vector3.zero);
        InputActionReference settingsRef = UiKit.Key(out InputAction settingsKey, "Settings"), pauseRef = UiKit.Key(out InputAction pauseKey, "Pause");
        GameObject settings = UiKit.Make("Settings", setup: g => g.Add<ActiveMenu>("_toggleInput", settingsRef));
        GameObject pause = UiKit.Make("Pause Menu", setup: g => g.Add<PauseMenu>("_toggleInput", pauseRef));
        Button quit = UiKit.Make("Quit", pause.transform, g => g.AddComponent<Quitter>()).AddComponent<Button>();
        quit.onClick.AddListener(quit.GetComponent<Quitter>().Quit);

        Engine.Frame();
        Assert.False(settings.activeSelf);
        Assert.False(pause.activeSelf);

        pauseKey.Perform();
        Assert.True(pause.activeSelf);
        Assert.False(player.Move.enabled);

        settingsKey.Perform();
        Assert.False(pause.activeSelf);
        Assert.True(settings.activeSelf);
        Assert.False(player.Move.enabled);

        settingsKey.Perform();
        Assert.False(settings.activeSelf);
        Assert.True(player.Move.enabled);

        pauseKey.Perform();
        quit.OnPointerClick(new PointerEventData(EventSystem.current));
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void FullscreenTogglerStartsFullscreenAndKeepsTogglingAfterRemovingItself()
    {
        Screen.SetResolution(1280, 720, false);
        FullscreenToggler toggler = UiKit.Make("Fullscreen").Add<FullscreenToggler>("_toggleKey", UiKit.Key(out InputAction key, "Fullscreen"));

        Engine.Frame();
        Assert.True(toggler == null);
        Assert.True(Screen.fullScreen);
        Assert.Equal(1280, Screen.currentResolution.width);

        key.Perform();
        Assert.False(Screen.fullScreen);
        key.Perform();
        Assert.True(Screen.fullScreen);
        Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
        Assert.Equal(720, Screen.currentResolution.height);
    }
}
