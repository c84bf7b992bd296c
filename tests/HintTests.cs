/*
 * Drives one heads-up display through its whole hint lifecycle in a single test. Triggers under a
 * Hints object queue text as their conditions are met. Direct ShowNewIndicators and
 * ClearIndicators calls then replace or restore that text, and a focus marker tracks a world
 * target on screen. Finally, player triggers and the switch action decide which hint leads.
 * Assertions read the left slot through Hud.Texts, which yields a pair of texts, and through
 * hud.Left.Current. Each step depends on the hints queued before it, so the steps cannot be
 * reordered.
 */
using UnityEngine;

using Xunit;

public class HintTests : StandInTest
{
    [Fact]
    public void HintsWipeInAsEachTriggerMeetsItsConditionAndAnImportantSetHoldsUntilCleared()
    {
        Camera camera = UiKit.MainCamera();
        Hud hud = Hud.Make();
        GameObject panel = new("Panel"), crate = new("Crate");
        // The panel starts inactive, so the IndicatorOnActivate hint waits until the test
        // activates it further down.
        panel.SetActive(false);
        Transform slide = new GameObject("Door Panel").transform;
        // All four door part fields point at one transform, which is enough to build the door that
        // the IndicatorOpenForPlayer hint watches.
        ElevatorDoor door = UiKit.Make<ElevatorDoor>("_leftOuter", slide, "_leftInner", slide, "_rightOuter", slide, "_rightInner", slide);
        GameObject hints = Engine.Build("Hints", g =>
        {
            hud.Hint<StartingIndicators>(g, "Walk");
            hud.Hint<IndicatorOnActivate>(g, "Open", "_needsActivation", panel);
            hud.Hint<IndicatorAllDestroyed>(g, "Done", "_needDestroyed", new[] { crate });
            // The disconnect hint gets an empty list, so nothing is left to destroy; its text
            // surfaces once a player exists.
            hud.Hint<IndicatorDestroyedDisconnect>(g, "Unplugged", "_needDestroyed", new GameObject[0]);
            hud.Hint<IndicatorOpenForPlayer>(g, "Step in", "_openForPlayer", door);
            hud.Hint<IndicatorOnDestroyed>(g, "Gone");
        });
        BoxCollider grab = UiKit.Trigger(5, g => hud.Hint<IndicatorTrigger>(g, "Grab")), swing = UiKit.Trigger(-5, g => hud.Hint<IndicatorSwinging>(g, "Swing"));

        Engine.Run(0.2f);
        // After 0.2 s of frames the first hint's text mask has widened to 100 units.
        Assert.Equal(100f, Engine.Get<RectTransform>(hud.Left, "_newTextMask").sizeDelta.x, 1);
        panel.SetActive(true);
        Engine.Frame();
        // Activating the panel puts Open in front, with Walk behind it.
        Assert.Equal(("Open", "Walk"), Hud.Texts(hud.Left));
        Object.Destroy(crate);
        Engine.Run(0.04f);
        // Destroying the crate, the only entry in its list, completes the all-destroyed hint, and
        // 0.04 s later Done leads.
        Assert.Equal("Done", hud.Left.Current);

        ControlsIndicators.Indicators jump = UiKit.Hints("Jump", new GameObject("Lever").transform);
        jump.Focus.position = new Vector3(100, 0, 10);
        // The true flag marks Danger as important, so Jump, shown next, does not take the slot
        // until ClearImportant runs.
        hud.Indicators.ShowNewIndicators(UiKit.Hints("Danger"), true);
        hud.Indicators.ShowNewIndicators(jump);
        Assert.Equal("Danger", hud.Left.Current);
        hud.Indicators.ClearImportant();
        hud.Indicators.ClearIndicators(UiKit.Hints("Done"));
        Engine.Frame();
        RectTransform marker = hud.Focus.GetComponent<RectTransform>();
        Assert.Equal(("Jump", "Danger"), Hud.Texts(hud.Left));
        // The target at x = 100, z = 10 lies off to the camera's right, so the marker pins to x =
        // 980, turns 90 degrees and stays at full scale.
        Assert.Equal((980f, 90f, 1f), (marker.anchoredPosition.x, Mathf.Round(marker.localRotation.eulerAngles.z), marker.localScale.x));
        foreach (float heading in new[] { 0f, 90f }) // behind the camera, a target on the left pins to the left edge
        {
            camera.transform.rotation = Quaternion.Euler(0, heading, 0);
            foreach ((float side, float x) in new[] { (-100f, 20f), (100f, 980f) })
            {
                // For example, heading 90 with side 100 puts the target at yaw 190, 10 m out,
                // behind and to the right of the camera.
                jump.Focus.position = Quaternion.Euler(0, heading + side, 0) * Vector3.forward * 10;
                Engine.Frame();
                Assert.Equal(x, marker.anchoredPosition.x);
            }
        }
        hud.Indicators.ClearIndicators(jump);
        hud.Indicators.ShowNewIndicators(UiKit.Hints(" "));
        Engine.Frame();
        // A blank hint leaves no current text, keeps Jump as the other text and shrinks the
        // marker's scale to 0.
        Assert.Equal(((null, "Jump"), 0f), (Hud.Texts(hud.Left), marker.localScale.x));
        hud.Indicators.ShowNewIndicators(UiKit.Hints("Walk"));
        hud.Indicators.ShowNewIndicators(UiKit.Hints("Walk"));
        // Showing Walk twice in a row leaves one Walk, with no second copy behind it.
        Assert.Equal(("Walk", null), Hud.Texts(hud.Left));

        camera.gameObject.SetActive(false);
        PlayerRig player = UiKit.Player();
        // Once a player rig exists, the open-for-player and disconnect hints surface.
        Assert.Equal(("Step in", "Unplugged"), Hud.Texts(hud.Left));
        UiKit.Enter(player, grab);
        player.Switch.Perform();
        UiKit.Enter(player, swing);
        player.Switch.Perform();
        // Switching inside the grab trigger makes Grab lead.
        Assert.Equal("Grab", hud.Left.Current);
        player.Switch.Perform();
        UiKit.Enter(player, grab);
        // After switching inside the swing trigger, entering grab again no longer changes the
        // lead, so Swing stays in front.
        Assert.Equal("Swing", hud.Left.Current);
        Object.Destroy(hints);
        Engine.Frame();
        // Destroying the Hints object fires its IndicatorOnDestroyed hint.
        Assert.Equal("Gone", hud.Left.Current);
    }
}
