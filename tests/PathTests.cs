/*
 * Builds a chain of BehaviourPath steps on a terminal text, each naming the next through
 * _pathNext, so that enabling the first step runs them in turn: a colour change, typed lines, a
 * long pause, showing a menu and enabling a button presser. While its input is held, a PathSkipper
 * fast-forwards the steps. Once the menu is shown, its ZoomOut, the ShrinkFade panel and the
 * ForceSelect button run in engine time.
 */
using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

using Xunit;

public class PathTests : StandInTest
{
    /// <summary>
    /// FastForward is a static auto-property; clearing its backing field stops a skip held in one
    /// test from carrying into the next.
    /// </summary>
    public PathTests() => SetStatic(typeof(PathSkipper), "<FastForward>k__BackingField", false);

    [Fact]
    public void EnablingTheFirstStepRunsTheChainSkippingWhileHeldToAMenuThatEasesIn()
    {
        InputAction skip = new();
        UiKit.Make<PathSkipper>("_skipInput", InputActionReference.Create(skip));
        EventSystem events = UiKit.Make<EventSystem>();
        GameObject menu = UiKit.Make("Menu", setup: g => g.Add<ZoomOut>("_zoomFrom", Vector3.back * 10, "_zoomTime", 4f));
        GameObject play = UiKit.Make("Play", menu.transform, g => g.AddComponent<ForceSelect>());
        RectTransform panel = UiKit.Make("Panel", menu.transform, g =>
        {
            g.GetComponent<RectTransform>().anchoredPosition = new Vector2(300, 90);
            UiKit.Make("Label", g.transform).AddComponent<TMP_Text>();
            g.Add<ShrinkFade>("_shrinkMultiple", 2f, "_waitTime", 0.5f, "_transitionTime", 1f, "_startColor", Color.white, "_fadeColor", Color.clear);
        }).GetComponent<RectTransform>();
        menu.SetActive(false);
        ScrollMover credits = UiKit.Make<ScrollMover>("_incrementPercent", 0.25f);
        ScrollRect scroll = credits.GetComponent<ScrollRect>();
        ButtonPresser presser = UiKit.Make("Credits Button", setup: g => g.Step<ButtonPresser>()).GetComponent<ButtonPresser>();
        presser.GetComponent<Button>().onClick.AddListener(credits.Increment);
        TMP_Text text = UiKit.Make<TMP_Text>("text", "> <br>");
        GameObject terminal = text.gameObject;
        terminal.Step<ChangeColor>("_changeTo", Color.green, "_pathNext",
            terminal.Step<TerminalText>("_antiBreak", true, "_shownLines", new[] { "boot", "", "ok" }, "_waitTime", 0.05f, "_pathNext",
            terminal.Step<PausePath>("_pauseTime", 100f, "_pathNext",
            terminal.Step<ToggleObject>("_toToggle", menu, "_pathNext",
            terminal.Step<ToggleComponent>("_toToggle", presser))))).enabled = true;

        Assert.Equal(Color.green, text.color);
        Engine.Run(0.3f);
        // By 0.3 s the terminal has typed boot, the empty line and part of ok.
        Assert.Equal("> boot<br><br>o", text.text);
        skip.Perform();
        Engine.Frame();
        // Holding skip finishes the typing at once.
        Assert.Equal("> boot<br><br>ok<br>", text.text);
        skip.Cancel();
        Engine.Frame();
        // Once skip is released, the 100 s pause runs at normal speed, so the menu has not
        // appeared yet.
        Assert.False(menu.activeSelf);
        skip.Perform();
        Engine.Frame();
        Engine.Run(1f, 0.25f);
        Assert.All(terminal.GetComponents<BehaviourPath>(), step => Assert.False(step.enabled));
        // ForceSelect has selected Play, and once enabled the presser clicked the credits button a
        // single time, which moved the scroll by 0.25.
        Assert.Equal((play, 0.25f), (events.currentSelectedGameObject, scroll.verticalNormalizedPosition));
        Assert.Equal((new Vector2(225, 67.5f), 0.5f, 0.5f), (panel.anchoredPosition, panel.localScale.x, panel.GetComponentInChildren<TMP_Text>().color.a));
        // One second of a four-second zoom from z -10 leaves the menu at -8.4375, only 1.5625
        // units along, short of the 2.5 a linear move would cover.
        Assert.Equal(new Vector3(0, 0, -8.4375f), menu.transform.localPosition);
        presser.enabled = true;
        // Enabling the presser again clicks once more, which adds another 0.25.
        Assert.Equal(0.5f, scroll.verticalNormalizedPosition);
    }
}
