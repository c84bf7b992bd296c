using UnityEngine;

using Xunit;

public class HintTests : StandInTest
{
    [Fact]
    public void HintsWipeInAsEachTriggerMeetsItsCondition()
    {
        Hud hud = Hud.Make();
        GameObject panel = new GameObject("Panel"), crate = new GameObject("Crate");
        panel.SetActive(false);
        Engine.Build("Hints", g =>
        {
            g.Add<StartingIndicators>("_toIndicate", hud.Indicators, "_indicate", UiKit.Hints("Walk", "Look"));
            g.Add<IndicatorOnActivate>("_toIndicate", hud.Indicators, "_indicate", UiKit.Hints("Open"), "_needsActivation", panel);
            g.Add<IndicatorAllDestroyed>("_toIndicate", hud.Indicators, "_indicate", UiKit.Hints("Done"), "_needDestroyed", new[] { crate });
        });

        Engine.Frame();
        Engine.Run(0.18f);
        Assert.Equal(("Walk", ""), Hud.Texts(hud.Left));
        Assert.Equal("Look", hud.Right.Current);
        Assert.Equal(100f, Hud.Width(hud.Left, "_newTextMask"), 2);
        Assert.Equal(100f, Hud.Width(hud.Left, "_oldTextMask"), 2);
        Assert.Equal(50f, Hud.Width(hud.Left, "_transitionBar"), 2);
        Engine.Run(0.3f);
        Assert.Equal(200f, Hud.Width(hud.Left, "_newTextMask"), 2);
        Assert.Equal(0f, Hud.Width(hud.Left, "_transitionBar"), 2);

        panel.SetActive(true);
        Engine.Frame();
        Assert.Equal(("Open", "Walk"), Hud.Texts(hud.Left));
        Assert.Equal(0f, Hud.Width(hud.Left, "_newTextMask"), 0);

        Object.Destroy(crate);
        Engine.Frame();
        Engine.Frame();
        Assert.Equal(("Done", "Open"), Hud.Texts(hud.Left));
    }

    [Theory]
    [InlineData("Walk", "Walk", false)]
    [InlineData("", " ", false)]
    [InlineData("Walk", "", true)]
    [InlineData("", "Walk", true)]
    public void ANewHintWipesInUnlessItIsTheSameTextOrABlankForABlank(string shown, string next, bool wipes)
    {
        Hud hud = Hud.Make();
        Engine.Frame();
        hud.Left.Transition(shown);
        Engine.Run(0.5f);

        hud.Left.Transition(next);
        Engine.Frame();
        Assert.Equal(wipes ? (next, shown) : (shown, ""), Hud.Texts(hud.Left));
        Assert.Equal(wipes ? 10f : 200f, Hud.Width(hud.Left, "_newTextMask"), 2);
    }

    [Fact]
    public void AnImportantSetHoldsTheScreenAndAClearBlanksOnlyItsOwnSet()
    {
        Hud hud = Hud.Make();
        Transform lever = new GameObject("Lever").transform;
        Engine.Frame();
        ControlsIndicators.Indicators jump = UiKit.Hints("Jump", "", "Space", lever);

        hud.Indicators.ShowNewIndicators(UiKit.Hints("Walk"));
        hud.Indicators.ShowNewIndicators(UiKit.Hints("Danger"), true);
        hud.Indicators.ShowNewIndicators(jump);
        Assert.Equal("Danger", hud.Left.Current);
        Assert.Null(hud.Focus.ToFocus);

        hud.Indicators.ClearImportant();
        Assert.Equal("Jump", hud.Left.Current);
        Assert.Equal("Space", hud.Center.Current);
        Assert.Same(lever, hud.Focus.ToFocus);

        hud.Indicators.ClearIndicators(UiKit.Hints("Walk"));
        Assert.Equal("Jump", hud.Left.Current);
        hud.Indicators.ClearIndicators(jump);
        Assert.Null(hud.Left.Current);
        Assert.Null(hud.Center.Current);
        Assert.Null(hud.Focus.ToFocus);
    }

    [Theory]
    [InlineData(0f, 0f, 10f, 500f, 260f, 0f)]
    [InlineData(100f, 0f, 10f, 980f, 250f, 90f)]
    [InlineData(0f, -100f, 10f, 500f, 20f, 0f)]
    public void TheFocusMarkerSitsOverItsTargetPinsToTheEdgeOffScreenAndHidesWithNone(float x, float y, float z, float markerX, float markerY, float turn)
    {
        UiKit.MainCamera(Vector3.zero, Quaternion.identity);
        Hud hud = Hud.Make();
        hud.Focus.ToFocus = new GameObject("Target").transform;
        hud.Focus.ToFocus.position = new Vector3(x, y, z);

        Engine.Frame();
        RectTransform marker = hud.Focus.GetComponent<RectTransform>();
        Assert.Equal(markerX, marker.anchoredPosition.x, 2);
        Assert.Equal(markerY, marker.anchoredPosition.y, 2);
        Assert.Equal(0f, Mathf.DeltaAngle(turn, marker.localRotation.eulerAngles.z), 2);
        Assert.Equal(Vector3.one, marker.localScale);

        hud.Focus.ToFocus = null;
        Engine.Frame();
        Assert.Equal(Vector3.zero, marker.localScale);
    }

    [Fact]
    public void TriggerHintsShowOnceForAPlayerAndTheSwingHintOnTheFirstSwitchToSwinging()
    {
        PlayerRig player = UiKit.Player();
        Hud hud = Hud.Make();
        BoxCollider grab = UiKit.Trigger(5, g => g.Add<IndicatorTrigger>("_toIndicate", hud.Indicators, "_indicate", UiKit.Hints("Grab")));
        BoxCollider swing = UiKit.Trigger(-5, g => g.Add<IndicatorSwinging>("_toIndicate", hud.Indicators, "_indicate", UiKit.Hints("Swing")));
        GameObject wall = Engine.Build("Wall", g => g.Add<IndicatorOnDestroyed>("_toIndicate", hud.Indicators, "_indicate", UiKit.Hints("Gone")));
        Engine.Frame();

        World.Box("Crate", grab.transform.position, Vector3.one);
        Engine.Frame();
        Assert.Equal("", hud.Left.Current);
        UiKit.Enter(grab, player);
        Assert.Equal("Grab", hud.Left.Current);
        hud.Indicators.ShowNewIndicators(UiKit.Hints("Walk"));
        UiKit.Exit(player);
        UiKit.Enter(grab, player);
        Assert.Equal("Walk", hud.Left.Current);

        UiKit.Enter(swing, player);
        Assert.Equal("Walk", hud.Left.Current);
        player.Switch.Perform();
        Assert.Equal("Swing", hud.Left.Current);

        Object.Destroy(wall);
        Engine.Frame();
        Assert.Equal("Gone", hud.Left.Current);
    }

    [Fact]
    public void CameraHintsShowWhenTheMainCameraReturnsToThePlayerWithTheirConditionMet()
    {
        PlayerRig player = UiKit.Player();
        Hud hud = Hud.Make();
        MechCamera station = UiKit.Station(new Vector3(0, 5, 0));
        GameObject cable = new GameObject("Cable");
        ElevatorDoor door = Engine.Build("Door", g => g.Add<ElevatorDoor>("_leftOuter", new GameObject().transform, "_leftInner", new GameObject().transform,
            "_rightOuter", new GameObject().transform, "_rightInner", new GameObject().transform)).GetComponent<ElevatorDoor>();
        door.IsOpening = false;
        Engine.Build("Hints", g =>
        {
            g.Add<IndicatorDestroyedDisconnect>("_toIndicate", hud.Indicators, "_indicate", UiKit.Hints("Unplugged"), "_needDestroyed", new[] { cable });
            g.Add<IndicatorOpenForPlayer>("_toIndicate", hud.Indicators, "_indicate", UiKit.Hints("Step in"), "_openForPlayer", door);
        });

        Engine.Frame();
        Object.Destroy(cable);
        door.IsOpening = true;
        Engine.Frame();
        Engine.Frame();
        Assert.Equal("", hud.Left.Current);

        station.Bind();
        Engine.Frame();
        Assert.Equal("", hud.Left.Current);

        player.Components.BindAll();
        Engine.Frame();
        Assert.Equal(("Step in", "Unplugged"), Hud.Texts(hud.Left));
    }
}
