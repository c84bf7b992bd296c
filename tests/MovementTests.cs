using System.Linq;

using UnityEngine;

using Xunit;

public class MovementTests : StandInTest
{
    private static void AssertMode(PlayerRig rig, bool swinging)
    {
        Assert.Equal(swinging, rig.Movement.IsSwinging);
        Assert.Equal(!swinging, rig.Root.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(swinging, rig.Root.GetComponent<CapsuleCollider>().enabled);
        Assert.Equal(swinging, rig.Root.GetComponent<SphereCollider>().enabled);
        Assert.Equal(!swinging, rig.Root.GetComponent<CharacterController>().enabled);
    }

    private static void AssertRotation(Quaternion expected, Quaternion actual)
    {
        Assert.True(Quaternion.Angle(expected, actual) < 0.1f, $"{expected.eulerAngles} != {actual.eulerAngles}");
    }

    [Fact]
    public void WalkingFollowsTheCameraOnTheFloorAndSwingsAfterTooLongInTheAir()
    {
        World.Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(10, 1, 10));
        PlayerRig rig = PlayerBuilder.SpawnLocal(new Vector3(0, 1, 0), World.OnPlayerLayer);
        AssertMode(rig, false);
        rig.LookDelta.Perform(new Vector2(900, 0)); // sensitivity 0.1: the camera turns to face +x
        Engine.Frame();

        rig.Move.Perform(new Vector2(0, 1));
        World.Steps(25);
        World.AssertNear(new Vector3(2, 1, 0), rig.Root.transform.position); // 4 m/s for 0.5 s
        Assert.True(rig.Root.GetComponent<CharacterController>().isGrounded);

        Assert.True(World.RunUntil(() => rig.Root.transform.position.y < 0.9f, 2f)); // off the edge at x = 5
        World.Steps(20);
        AssertMode(rig, false); // 0.4 s in the air
        Assert.True(World.RunUntil(() => rig.Movement.IsSwinging, 0.3f)); // past 0.5 s
        AssertMode(rig, true);
    }

    [Fact]
    public void SwitchBracesInTheAirLandsWalkingAndTogglesOnTheGround()
    {
        World.Floor();
        PlayerRig rig = PlayerBuilder.SpawnLocal(new Vector3(0, 6, 0), World.OnPlayerLayer);
        int fired = 0;
        rig.Movement.OnSwitched += () => fired++;

        rig.Switch.Perform(); // no ground below: bracing, and a walker still switches
        Assert.True(rig.Movement.IsBracing);
        AssertMode(rig, true);
        Assert.Equal(1, fired); // the sync RPC goes to the other peers only
        rig.Switch.Cancel();
        Assert.False(rig.Movement.IsBracing);
        rig.Switch.Perform(); // swinging with no ground below: bracing, the mode is kept
        Assert.True(rig.Movement.IsBracing);
        AssertMode(rig, true);

        Assert.True(World.RunUntil(() => !rig.Movement.IsSwinging, 2f)); // ground found below
        Assert.False(rig.Movement.IsBracing);
        AssertMode(rig, false);
        Engine.Frame();
        Assert.Equal(1f, rig.Root.transform.position.y, 3);

        rig.Switch.Cancel();
        rig.Switch.Perform(); // on the ground: toggles
        Assert.False(rig.Movement.IsBracing);
        AssertMode(rig, true);
        rig.Switch.Perform();
        AssertMode(rig, false);
        Assert.Equal(4, fired);
    }

    [Theory]
    [InlineData(0, 0f)]
    [InlineData(5, -9.81f)] // 0.12 s in the air is past a fifth of the 0.5 s maximum
    public void SwitchingAfterAFifthOfTheMaximumAirtimePushesDown(int airSteps, float push)
    {
        PlayerRig rig = PlayerBuilder.SpawnLocal(Vector3.zero, World.OnPlayerLayer); // 0.02 s in the air
        World.Steps(airSteps);
        rig.Switch.Perform();
        Engine.Frame();
        Assert.Equal(push - 9.81f * 0.02f, rig.Root.GetComponent<Rigidbody>().linearVelocity.y, 3);
    }

    /// <summary>The velocity one fixed step added, less gravity's part.</summary>
    private static Vector3 Push(PlayerRig rig)
    {
        Rigidbody body = rig.Root.GetComponent<Rigidbody>();
        Vector3 before = body.linearVelocity;
        Engine.Frame();
        return body.linearVelocity - before - new Vector3(0, -9.81f * 0.02f, 0);
    }

    [Fact]
    public void SwingingMovePushesAlongTheFacingOrAroundTheGrapplePoint()
    {
        World.Box("Ceiling", new Vector3(0, 8, 0), new Vector3(40, 1, 40));
        PlayerRig rig = PlayerBuilder.SpawnLocal(Vector3.zero, World.OnPlayerLayer);
        Engine.Set(rig.Movement, "_swingSpeed", 2500f); // 2500 × 0.02 s as a force for 0.02 s: 1 m/s
        rig.LookDelta.Perform(new Vector2(0, 450)); // looking 45° up
        rig.Switch.Perform();
        rig.Move.Perform(new Vector2(0, 1));
        Engine.Frame();
        World.AssertNear(Vector3.forward, Push(rig));

        rig.LeftHand.GetComponent<GrappleHand>().enabled = true; // as the scene enables grappling
        rig.LeftGrab.Perform(); // swinging: the grab grapples where the camera looks
        Engine.Frame();
        Assert.True(rig.Components.LeftGrapple.IsGrappled);
        Vector3 rope = rig.LeftHand.transform.position - rig.Root.transform.position;
        Assert.InRange(rig.LeftHand.transform.position.y, 7f, 7.5f); // locked at the ceiling
        Vector3 push = Push(rig);
        Assert.Equal(1f, push.magnitude, 3);
        Assert.Equal(0f, Vector3.Dot(push, rope.normalized), 3); // across the rope
        Assert.Equal(0f, push.x, 3);
        Assert.True(push.z > 0.5f && push.y < -0.1f, push.ToString());
    }

    [Fact]
    public void ModeFeedbackFollowsTheSwitchesAndTheAllowSwingTrigger()
    {
        SetStatic(typeof(PlayerComponents), "LocalComponents", null);
        AudioClip swing = World.Clip("swing"), walk = World.Clip("walk"), braced = World.Clip("braced");
        World.Box("Ledge", new Vector3(0, -0.5f, 2), new Vector3(4, 1, 5)); // z up to 4.5
        World.Floor(-10f);
        PlayerRig rig = PlayerBuilder.SpawnLocal(new Vector3(0, 1, 0), r =>
        {
            World.OnPlayerLayer(r);
            ModeSound cue = World.Child(r.Root.transform, "Mode Sound", Vector3.zero).gameObject.AddComponent<ModeSound>();
            World.Set(cue, ("_pitchVariance", 0.2f), ("_nowSwinging", swing), ("_nowWalking", walk), ("_nowWalkingBraced", braced));
        });
        AudioSource sound = rig.Root.GetComponentInChildren<ModeSound>().GetComponent<AudioSource>();
        GameObject[] texts = { new GameObject("Walk Text"), new GameObject("Swing Text"), new GameObject("Brace Text") };
        foreach (GameObject text in texts)
        {
            text.SetActive(false);
        }
        bool[] Shown() => texts.Select(t => t.activeSelf).ToArray();
        ModeDisplay display = null;
        Engine.Build("Mode Display", g =>
        {
            display = g.AddComponent<ModeDisplay>();
            display.enabled = false;
            World.Set(display, ("_walkText", texts[0]), ("_swingText", texts[1]), ("_braceText", texts[2]));
        });
        GameObject swingOnly = Engine.Build("Swing Only", g => Engine.Set(g.AddComponent<SingleMode>(), "_activeWhenSwinging", true));
        GameObject walkOnly = Engine.Build("Walk Only", g => g.AddComponent<SingleMode>());
        BoxCollider wall = World.Box("Swing Wall", new Vector3(0, 1, -3), new Vector3(4, 2, 0.2f), g => g.AddComponent<SwingWall>());
        World.Box("Allow Swing", new Vector3(0, 1, 3), new Vector3(4, 2, 1), g =>
        {
            g.GetComponent<BoxCollider>().isTrigger = true;
            Engine.Set(g.AddComponent<AllowSwingTrigger>(), "_reenableModes", display);
        });
        Engine.Frame();

        rig.Switch.Perform(); // on the ground: swinging, with bracing forced
        Assert.True(rig.Movement.IsSwinging && rig.Movement.IsBracing);
        Assert.Same(swing, sound.clip);
        Assert.True(sound.isPlaying);
        Assert.InRange(sound.pitch, 0.8f, 1f);
        Assert.True(swingOnly.activeSelf);
        Assert.False(walkOnly.activeSelf);
        Assert.False(wall.enabled);
        rig.Switch.Cancel();
        rig.Switch.Perform(); // walking again, bracing forced again
        Assert.True(!rig.Movement.IsSwinging && rig.Movement.IsBracing);
        Assert.False(swingOnly.activeSelf);
        Assert.True(walkOnly.activeSelf);
        rig.Switch.Cancel();
        Engine.Frame();
        Assert.Equal(new[] { false, false, false }, Shown()); // the display stays off until the trigger

        rig.Move.Perform(new Vector2(0, 1)); // into the trigger, then off the ledge
        Assert.True(World.RunUntil(() => texts[0].activeSelf, 1f));
        Assert.True(World.RunUntil(() => rig.Movement.IsSwinging, 2f));
        Engine.Frame();
        Assert.False(rig.Movement.IsBracing); // no longer forced
        Assert.Equal(new[] { false, true, false }, Shown());
        rig.Switch.Perform(); // bracing in the air
        Engine.Frame();
        Assert.Equal(new[] { false, false, true }, Shown());
        Assert.True(World.RunUntil(() => !rig.Movement.IsSwinging, 3f)); // lands braced
        Assert.Same(braced, sound.clip);
        Engine.Frame();
        Assert.Equal(new[] { true, false, false }, Shown());

        rig.Switch.Cancel();
        rig.Switch.Perform();
        rig.Switch.Cancel();
        rig.Switch.Perform(); // back to walking, not bracing
        Assert.Same(walk, sound.clip);
    }

    [Fact]
    public void VoidRestorerPutsAFallenPlayerBack()
    {
        PlayerRig rig = PlayerBuilder.SpawnLocal(new Vector3(3, -20, 3), World.OnPlayerLayer);
        Engine.Build("Restorer", g =>
        {
            g.transform.position = new Vector3(0, 5, 0);
            Engine.Set(g.AddComponent<VoidRestorer>(), "_voidHeight", -10f);
        });
        Engine.Frame();
        World.AssertNear(new Vector3(0, 5, 0), rig.Root.transform.position);
    }

    [Fact]
    public void XRayPreventionPushesAWalkerSidewaysOutOfAWall()
    {
        World.Floor();
        World.Box("Wall", new Vector3(1.1f, 0.9f, 0), new Vector3(2, 1.8f, 4)); // from x = 0.1, its top below the check
        PlayerRig rig = PlayerBuilder.SpawnLocal(new Vector3(0, 1, 0), r =>
        {
            World.OnPlayerLayer(r);
            XRayPrevention check = World.Child(r.Root.transform, "X-Ray Check", new Vector3(0, 0.9f, 0)).gameObject.AddComponent<XRayPrevention>();
            World.Set(check, ("_intersectRadius", 0.3f), ("_pushMagnitude", 0.05f));
        });
        for (int i = 0; i < 10; i++)
        {
            Engine.Frame();
            Assert.Equal(1f, rig.Root.transform.position.y, 3); // never pushed up or down
        }
        World.AssertNear(new Vector3(-0.2f, 1, 0), rig.Root.transform.position); // pushes of 0.05 until the check sphere is clear
    }

    [Fact]
    public void ParentFollowerReenablesTheControllerWhenTheParentMoves()
    {
        BoxCollider platform = World.Box("Platform", Vector3.zero, new Vector3(4, 1, 4));
        platform.center = new Vector3(0, -0.5f, 0);
        PlayerRig rig = PlayerBuilder.SpawnLocal(new Vector3(0, 1, 0), r =>
        {
            World.OnPlayerLayer(r);
            r.Root.AddComponent<ParentFollower>();
        });
        rig.Root.transform.SetParent(platform.transform);
        CharacterController walk = rig.Root.GetComponent<CharacterController>();
        walk.enabled = false;
        Engine.Frame();
        Assert.False(walk.enabled); // the parent has not moved

        platform.transform.position = new Vector3(1, 0, 0);
        Engine.Frame();
        Assert.True(walk.enabled);
        World.AssertNear(new Vector3(1, 1, 0), rig.Root.transform.position);
    }

    [Fact]
    public void PlayerLayerCoversTheLocalPlayersWholeHierarchy()
    {
        PlayerRig rig = PlayerBuilder.SpawnLocal(Vector3.zero, r =>
        {
            World.OnPlayerLayer(r);
            World.Child(r.Root.transform, "Hidden", Vector3.zero).gameObject.SetActive(false);
        });
        Assert.All(rig.Root.GetComponentsInChildren<Transform>(true), t => Assert.Equal(LayerMask.NameToLayer("Player"), t.gameObject.layer));
    }

    [Fact]
    public void PlayerCameraTakesTheViewAndTurnsByDeltaAndStick()
    {
        Camera scene = null;
        Engine.Build("Scene Camera", g =>
        {
            g.tag = "MainCamera";
            scene = g.AddComponent<Camera>();
        });
        PlayerRig rig = PlayerBuilder.SpawnLocal(Vector3.zero);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        Assert.False(scene.gameObject.activeSelf);
        Assert.Same(rig.Camera, Camera.main);

        rig.LookDelta.Perform(new Vector2(100, 200)); // × 0.1: 10 right, 20 up
        Engine.Frame();
        AssertRotation(Quaternion.Euler(-20, 10, 0), rig.Camera.transform.rotation);
        AssertRotation(Quaternion.Euler(-20, 0, 0), rig.Head.localRotation);
        AssertRotation(Quaternion.identity, rig.Torso.localRotation);

        rig.LookStick.Perform(new Vector2(0, 1)); // 90° a second
        World.Steps(5);
        AssertRotation(Quaternion.Euler(-29, 10, 0), rig.Camera.transform.rotation);
        World.Steps(50);
        AssertRotation(Quaternion.Euler(-85, 10, 0), rig.Camera.transform.rotation);
        AssertRotation(Quaternion.Euler(-30, 0, 0), rig.Head.localRotation); // the head bends 30 at most
        AssertRotation(Quaternion.Euler(-55, 0, 0), rig.Torso.localRotation);

        rig.Components.UnbindAll();
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void IntangibleToPlayerIsOffOnlyWhileAPlayersCameraIsMain()
    {
        Camera scene = null;
        Engine.Build("Scene Camera", g =>
        {
            g.tag = "MainCamera";
            scene = g.AddComponent<Camera>();
        });
        BoxCollider ghost = World.Box("Ghost Wall", new Vector3(0, 0, 5), Vector3.one, g =>
        {
            g.GetComponent<BoxCollider>().enabled = false;
            g.AddComponent<IntangibleToPlayer>();
        });
        Engine.Frame();
        Assert.True(ghost.enabled);

        PlayerBuilder.SpawnLocal(Vector3.zero);
        Assert.False(ghost.enabled);

        scene.gameObject.SetActive(true);
        Engine.Frame();
        Assert.True(ghost.enabled);
    }
}
