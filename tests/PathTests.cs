using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

using Xunit;

public class PathTests : StandInTest
{
    public PathTests()
    {
        SetStatic(typeof(PathSkipper), "<FastForward>k__BackingField", false);
    }

    [Fact]
    public void EnablingTheFirstStepRunsTheChainThroughTheTerminalToTheMenu()
    {
        EventSystem events = Engine.Build("EventSystem", g => g.AddComponent<EventSystem>()).GetComponent<EventSystem>();
        GameObject menu = UiKit.Make("Menu");
        GameObject play = UiKit.Make("Play", menu.transform, g => { g.AddComponent<Button>(); g.AddComponent<ForceSelect>(); });
        menu.SetActive(false);
        ScrollMover scroller = UiKit.Make("Credits").Add<ScrollMover>("_incrementPercent", 0.25f);
        Button credits = UiKit.Make("Credits Button", setup: g => g.Step<ButtonPresser>()).GetComponent<Button>();
        credits.onClick.AddListener(scroller.Increment);
        ChangeColor first = null;
        TMP_Text label = UiKit.Make("Terminal", setup: g =>
        {
            ToggleComponent press = g.Step<ToggleComponent>("_toToggle", credits.GetComponent<ButtonPresser>());
            ToggleObject show = g.Step<ToggleObject>("_toToggle", menu, "_pathNext", press);
            PausePath pause = g.Step<PausePath>("_pauseTime", 0.5f, "_pathNext", show);
            TerminalText type = g.Step<TerminalText>("_shownLines", new[] { "boot", "ok" }, "_waitTime", 0.05f, "_pathNext", pause);
            first = g.Step<ChangeColor>("_changeTo", Color.green, "_pathNext", type);
        }).GetComponent<TMP_Text>();
        Engine.Frame();

        first.enabled = true;
        Assert.Equal(Color.green, label.color);
        Engine.Run(0.3f);
        Assert.Equal("boot<br>o", label.text);
        Assert.False(menu.activeSelf);

        Engine.Run(0.8f);
        Assert.Equal("boot<br>ok<br>", label.text);
        Assert.True(menu.activeSelf);
        Assert.Same(play, events.currentSelectedGameObject);
        Assert.Equal(0.25f, scroller.GetComponent<ScrollRect>().verticalNormalizedPosition);
        Assert.All(label.GetComponents<BehaviourPath>(), step => Assert.False(step.enabled));
    }

    [Theory]
    [InlineData(false, "> <br>ab<br>c<br>")]
    [InlineData(true, "> ab<br>c<br>")]
    public void TheTerminalTypesACharacterPerWaitAndABreakAfterEachLine(bool antiBreak, string typed)
    {
        TMP_Text text = UiKit.Make("Terminal", setup: g => g.AddComponent<TMP_Text>().text = "> <br>").GetComponent<TMP_Text>();
        TerminalText terminal = text.gameObject.Step<TerminalText>("_antiBreak", antiBreak, "_shownLines", new[] { "ab", "c" }, "_waitTime", 0.05f);
        terminal.enabled = true;
        string before = text.text;

        Engine.Frame(0.03f);
        Assert.Equal(before + "a", text.text);
        Engine.Frame(0.03f);
        Assert.Equal(before + "a", text.text);
        Engine.Frame(0.03f);
        Assert.Equal(before + "ab", text.text);
        Engine.Run(1f, 0.03f);
        Assert.Equal(typed, text.text);
        Assert.False(terminal.enabled);
    }

    [Fact]
    public void HoldingSkipFastForwardsTypingAndEndsPauses()
    {
        UiKit.Make("Skipper").Add<PathSkipper>("_skipInput", UiKit.Key(out InputAction skip, "Skip"));
        TMP_Text text = UiKit.Make("Terminal", setup: g => g.AddComponent<TMP_Text>()).GetComponent<TMP_Text>();
        ShowText done = text.gameObject.Step<ShowText>("_setTo", "done");
        PausePath pause = text.gameObject.Step<PausePath>("_pauseTime", 100f, "_pathNext", done);
        text.gameObject.Step<TerminalText>("_shownLines", new[] { "abcdefgh" }, "_waitTime", 1f, "_pathNext", pause).enabled = true;
        Engine.Frame(0.04f);
        Assert.Equal("a", text.text);

        skip.Perform();
        Engine.Frame(0.04f);
        Assert.Equal("abcde", text.text);
        skip.Cancel();
        Engine.Frame(0.04f);
        Assert.Equal("abcde", text.text);

        skip.Perform();
        Engine.Run(0.2f, 0.04f);
        Assert.Equal("done", text.text);
    }

    [Fact]
    public void TheButtonPresserClicksOncePerEnable()
    {
        int clicks = 0;
        GameObject button = UiKit.Make("Button", setup: g => g.Step<ButtonPresser>());
        button.GetComponent<Button>().onClick.AddListener(() => clicks++);
        ButtonPresser presser = button.GetComponent<ButtonPresser>();

        presser.enabled = true;
        Engine.Frame();
        Assert.Equal(1, clicks);
        presser.enabled = true;
        Assert.Equal(2, clicks);
    }

    [Fact]
    public void ShrinkFadeWaitsThenShrinksMovesAndFadesRestartingOnEachEnable()
    {
        Color clear = new Color(1, 1, 1, 0);
        GameObject panel = UiKit.Make("Panel", setup: g =>
        {
            g.GetComponent<RectTransform>().anchoredPosition = new Vector2(300, 90);
            g.AddComponent<Image>();
            UiKit.Make("Label", g.transform).AddComponent<TMP_Text>();
            g.Add<ShrinkFade>("_shrinkMultiple", 2f, "_waitTime", 0.5f, "_transitionTime", 1f, "_startColor", Color.white, "_fadeColor", clear);
        });
        RectTransform rect = panel.GetComponent<RectTransform>();
        TMP_Text label = panel.GetComponentInChildren<TMP_Text>();

        Engine.Run(0.5f, 0.25f);
        Assert.Equal(new Vector2(300, 90), rect.anchoredPosition);
        Engine.Run(0.5f, 0.25f);
        Assert.Equal(new Vector2(225, 67.5f), rect.anchoredPosition);
        Assert.Equal(0.5f, rect.localScale.x, 4);
        Assert.Equal(0.5f, label.color.a, 4);
        Engine.Run(1f, 0.25f);
        Assert.Equal(new Vector2(150, 45), rect.anchoredPosition);
        Assert.Equal(1f / 3f, rect.localScale.y, 4);
        Assert.Equal(clear, panel.GetComponent<Image>().color);

        panel.SetActive(false);
        panel.SetActive(true);
        Assert.Equal(new Vector2(300, 90), rect.anchoredPosition);
        Assert.Equal(Vector3.one, rect.localScale);
        Assert.Equal(Color.white, label.color);
    }

    [Fact]
    public void ForceSelectSelectsItsObjectOncePerEnable()
    {
        EventSystem events = Engine.Build("EventSystem", g => g.AddComponent<EventSystem>()).GetComponent<EventSystem>();
        GameObject other = UiKit.Make("Other", setup: g => g.AddComponent<Button>());
        GameObject forced = UiKit.Make("Forced", setup: g => { g.AddComponent<Button>(); g.AddComponent<ForceSelect>(); });

        Engine.Frame();
        Assert.Same(forced, events.currentSelectedGameObject);
        events.SetSelectedGameObject(other);
        Engine.Frame();
        Assert.Same(other, events.currentSelectedGameObject);

        forced.SetActive(false);
        forced.SetActive(true);
        Engine.Frame();
        Assert.Same(forced, events.currentSelectedGameObject);
    }

    [Theory]
    [InlineData(0.9f, 1, 1f)]
    [InlineData(0.5f, -1, 0.25f)]
    public void TheScrollMoverStepsByItsPercentWithinTheScrollRange(float from, int direction, float to)
    {
        ScrollMover mover = UiKit.Make("Scroll").Add<ScrollMover>("_incrementPercent", 0.25f);
        ScrollRect scroll = mover.GetComponent<ScrollRect>();
        scroll.verticalNormalizedPosition = from;
        Engine.Frame();

        if (direction > 0)
        {
            mover.Increment();
        }
        else
        {
            mover.Decrement();
        }
        Assert.Equal(to, scroll.verticalNormalizedPosition, 5);
    }

    [Fact]
    public void ZoomOutEasesFromItsStartPointToItsPlacedPose()
    {
        Quaternion placed = Quaternion.Euler(10, 0, 0);
        Transform camera = Engine.Build("Camera", g =>
        {
            g.transform.SetLocalPositionAndRotation(new Vector3(0, 2, 0), placed);
            g.Add<ZoomOut>("_zoomFrom", new Vector3(0, 0, -10), "_zoomTime", 1f);
        }).transform;

        Engine.Frame(0.25f);
        Assert.Equal(new Vector3(0, 0.3125f, -8.4375f), camera.localPosition);
        Engine.Frame(0.25f);
        Assert.Equal(new Vector3(0, 1, -5), camera.localPosition);
        Assert.Equal(1f, Quaternion.Dot(camera.localRotation, Quaternion.Slerp(Quaternion.LookRotation(new Vector3(0, -2, -10)), placed, 0.5f)), 4);
        Engine.Run(1f, 0.25f);
        Assert.Equal(new Vector3(0, 2, 0), camera.localPosition);
        Assert.Equal(1f, Quaternion.Dot(camera.localRotation, placed), 4);
    }
}
