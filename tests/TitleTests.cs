/*
 * Checks the title flow: a Startup scene moves on to Title within one frame, and MainMenu starts
 * one chain of disabled steps on the first Title load and another chain on every later load.
 */
using TMPro;

using UnityEngine;
using UnityEngine.SceneManagement;

using Xunit;

public class TitleTests : StandInTest
{
    [Fact]
    public void StartupHandsOffToTitle()
    {
        MakeNetworkManager();
        Engine.RegisterScene("Startup", () => Engine.Build("Startup", g => g.AddComponent<Startup>()));
        SceneManager.LoadScene("Startup");

        Engine.Frame();

        Assert.Equal("Title", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void MainMenuRunsTheFirstLoadPathOnceThenTheLaterLoadPath()
    {
        // The flag is static, so it survives scene loads and other tests; clearing it makes this
        // test's first load count as the first.
        SetStatic(typeof(MainMenu), "_menuLoaded", false);
        MakeNetworkManager();
        TMP_Text label = null;
        GameObject banner = null;
        Engine.RegisterScene("Title", () =>
        {
            // The banner starts inactive, so the toggle step in the first-load chain shows up as
            // activeSelf turning true.
            banner = Engine.Build("Banner", g => g.SetActive(false));
            banner.SetActive(false);
            ShowText showLater = null, showFirst = null;
            ToggleObject toggle = null;
            Engine.Build("Label", g =>
            {
                label = g.AddComponent<TMP_Text>();
                showFirst = g.AddComponent<ShowText>();
                toggle = g.AddComponent<ToggleObject>();
                showLater = g.AddComponent<ShowText>();
                foreach (BehaviourPath step in new BehaviourPath[] { showFirst, toggle, showLater })
                {
                    step.enabled = false;
                }
                Engine.Set(showFirst, "_setTo", "Welcome");
                // Only showFirst hands on to the toggle; showLater gets no next step, so the later
                // path leaves the banner alone.
                Engine.Set(showFirst, "_pathNext", toggle);
                Engine.Set(toggle, "_toToggle", banner);
                Engine.Set(showLater, "_setTo", "Welcome back");
            });
            Engine.Build("Main Menu", g =>
            {
                MainMenu menu = g.AddComponent<MainMenu>();
                Engine.Set(menu, "_pathFirstLoad", showFirst);
                Engine.Set(menu, "_pathLaterLoads", showLater);
            });
        });

        SceneManager.LoadScene("Title");
        Engine.Frame();
        Assert.Equal("Welcome", label.text);
        Assert.True(banner.activeSelf);

        // Loading Title again reruns the registered builder, so label and banner now point at
        // fresh objects.
        SceneManager.LoadScene("Title");
        Engine.Frame();
        Assert.Equal("Welcome back", label.text);
        Assert.False(banner.activeSelf);
    }
}
