/*
 * Spawns a local player rig and steps the physics to check walking, swinging, the switch and brace
 * rules, mode feedback, keeping the player in the world, and camera look. Each step or frame
 * advances 0.02 s, as the 9.81 × 0.02 gravity terms show, so 25 steps is 0.5 s. Spawn puts the rig
 * on the player layer before running any extra parts. AssertMode checks five flags together,
 * because swinging and walking each switch all of them.
 */
using UnityEngine;

using Xunit;

using static World;
using static Xunit.Assert;

public class MovementTests : StandInTest
{
    private static PlayerRig Spawn(Vector3 position, System.Action<GameObject> parts = null) => PlayerBuilder.SpawnLocal(position, r =>
    {
        OnPlayerLayer(r);
        parts?.Invoke(r.Root);
    });

    private static void AssertMode(PlayerRig rig, bool swinging)
    {
        GameObject player = rig.Root;
        // Swinging means a dynamic rigidbody, capsule and sphere colliders on and the
        // CharacterController off; walking is the exact reverse, checked flag by flag.
        All(new[] { rig.Movement.IsSwinging, !player.GetComponent<Rigidbody>().isKinematic, player.GetComponent<CapsuleCollider>().enabled,
            player.GetComponent<SphereCollider>().enabled, !player.GetComponent<CharacterController>().enabled }, on => Equal(swinging, on));
    }

    private static void AssertRotation(Quaternion expected, Quaternion actual) => True(Quaternion.Angle(expected, actual) < 0.1f, $"got {actual.eulerAngles}");

    private static GameObject SceneCamera() => Engine.Build("Scene Camera", g => g.AddComponent<Camera>().tag = "MainCamera");

    [Fact]
    public void WalkingFollowsTheCameraOnTheFloorAndSwingsAfterTooLongInTheAir()
    {
        Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(10, 1, 10));
        PlayerRig rig = Spawn(Vector3.up);
        // 900 × 0.1 gives 90 degrees of yaw.
        rig.LookDelta.Perform(new Vector2(900, 0)); // facing +x
        Engine.Frame();
        rig.Move.Perform(new Vector2(0, 1));
        Steps(25);
        AssertNear(new Vector3(2, 1, 0), rig.Root.transform.position); // 4 m/s for 0.5 s
        True(RunUntil(() => rig.Root.transform.position.y < 0.9f, 2f)); // off the edge
        Steps(20);
        AssertMode(rig, false); // 0.4 s in the air
        // The switch to swinging comes within 0.3 s more, so the air-time limit lies between 0.4
        // and 0.7 s.
        True(RunUntil(() => rig.Movement.IsSwinging, 0.3f));
    }

    [Fact]
    public void SwitchBracesInTheAirLandsWalkingAndTogglesOnTheGround()
    {
        Floor();
        PlayerRig rig = Spawn(new Vector3(0, 6, 0));
        int fired = 0;
        rig.Movement.OnSwitched += () => fired++;
        rig.Switch.Perform(); // no ground: bracing, and a walker switches
        True(rig.Movement.IsBracing);
        AssertMode(rig, true);
        rig.Switch.Cancel();
        False(rig.Movement.IsBracing);
        rig.Switch.Perform(); // a swinger keeps its mode
        True(rig.Movement.IsBracing && rig.Movement.IsSwinging);
        True(RunUntil(() => !rig.Movement.IsSwinging, 2f)); // ground found
        False(rig.Movement.IsBracing);
        AssertMode(rig, false);
        rig.Switch.Cancel();
        rig.Switch.Perform(); // on the ground: toggles
        False(rig.Movement.IsBracing);
        AssertMode(rig, true);
        // Three switches fire: bracing from walking, landing, and the ground toggle; the second
        // bracing press keeps the swinging mode and adds none.
        Equal(3, fired);
    }

    [Theory]
    [InlineData(0, 0f)]
    [InlineData(5, -9.81f)] // past a fifth of the maximum airtime
    public void SwitchingAfterAFifthOfTheMaximumAirtimePushesDown(int airSteps, float push)
    {
        PlayerRig rig = Spawn(Vector3.zero);
        Steps(airSteps);
        rig.Switch.Perform();
        Engine.Frame();
        // With no air time the only change is one step of gravity, −0.196; after five steps a
        // −9.81 push comes on top.
        Equal(push - 9.81f * 0.02f, rig.Root.GetComponent<Rigidbody>().linearVelocity.y, 3);
    }

    [Fact]
    public void SwingingMovePushesAlongTheFacingOrAroundTheGrapplePoint()
    {
        Box("Ceiling", new Vector3(0, 8, 0), new Vector3(40, 1, 40));
        PlayerRig rig = Spawn(Vector3.zero);
        Rigidbody body = rig.Root.GetComponent<Rigidbody>();
        Vector3 Push() // a step's velocity change less gravity's
        {
            Vector3 before = body.linearVelocity;
            Engine.Frame();
            return body.linearVelocity - before - new Vector3(0, -9.81f * 0.02f, 0);
        }
        // 2500 × 0.02 / 50 gives 1 m/s per step, assuming a mass of 50 as the comment implies.
        Engine.Set(rig.Movement, "_swingSpeed", 2500f); // 1 m/s a step
        rig.LookDelta.Perform(new Vector2(0, 450)); // 45° up
        rig.Switch.Perform();
        rig.Move.Perform(new Vector2(0, 1));
        // Looking 45 degrees up still pushes level along forward.
        AssertNear(Vector3.forward, Push());
        rig.Components.LeftGrapple.enabled = true;
        rig.LeftGrab.Perform(); // grapples the ceiling
        Engine.Frame();
        // The rope runs from the body to the grappling hand.
        Vector3 rope = rig.LeftHand.transform.position - rig.Root.transform.position;
        AssertNear(-Vector3.Cross(rope, Vector3.right).normalized, Push()); // across the rope, forward
    }

    [Fact]
    public void ModeFeedbackFollowsTheSwitchesAndTheAllowSwingTrigger()
    {
        Box("Ledge", new Vector3(0, -0.5f, 2), new Vector3(4, 1, 5));
        Floor(-10f);
        PlayerRig rig = Spawn(Vector3.up, p => Set(p.AddComponent<ModeSound>(),
            ("_pitchVariance", 0.2f), ("_nowSwinging", Clip("swing")), ("_nowWalking", Clip("walk")), ("_nowWalkingBraced", Clip("braced"))));
        AudioSource sound = rig.Root.GetComponent<AudioSource>();
        GameObject[] texts = { new GameObject("Walk"), new GameObject("Swing"), new GameObject("Brace") };
        foreach (GameObject text in texts) text.SetActive(false);
        void AssertShown(int shown) => All(texts, t => Equal(t == texts[shown], t.activeSelf));
        ModeDisplay display = Engine.Build("Mode Display", g => Set(g.AddComponent<ModeDisplay>(),
            ("_walkText", texts[0]), ("_swingText", texts[1]), ("_braceText", texts[2]))).GetComponent<ModeDisplay>();
        // The display starts disabled; the allow-swing trigger re-enables it, which is what makes
        // the texts respond later on.
        display.enabled = false;
        GameObject swingOnly = Engine.Build("Swing Only", g => Engine.Set(g.AddComponent<SingleMode>(), "_activeWhenSwinging", true));
        GameObject walkOnly = Engine.Build("Walk Only", g => g.AddComponent<SingleMode>());
        BoxCollider wall = Box("Swing Wall", new Vector3(0, 1, -3), new Vector3(4, 2, 0.2f), g => g.AddComponent<SwingWall>());
        Box("Allow Swing", new Vector3(0, 1, 3), new Vector3(4, 2, 1), g => Engine.Set(g.AddComponent<AllowSwingTrigger>(), "_reenableModes", display)).isTrigger = true;
        Engine.Frame();

        rig.Switch.Perform(); // bracing forced
        True(rig.Movement.IsSwinging && rig.Movement.IsBracing);
        Equal("swing", sound.clip.name);
        True(sound.isPlaying);
        InRange(sound.pitch, 0.8f, 1f);
        True(swingOnly.activeSelf && !walkOnly.activeSelf);
        // Bracing into swinging switches the swing wall's collider off.
        False(wall.enabled);
        rig.Switch.Cancel();
        rig.Switch.Perform(); // forced again
        // The second forced switch returns to walking while bracing stays on.
        True(!rig.Movement.IsSwinging && rig.Movement.IsBracing);
        Equal("walk", sound.clip.name);
        rig.Switch.Cancel();
        False(display.enabled);

        rig.Move.Perform(new Vector2(0, 1)); // into the trigger, off the ledge
        True(RunUntil(() => rig.Movement.IsSwinging, 2f));
        Engine.Frame();
        False(rig.Movement.IsBracing); // no longer forced
        AssertShown(1);
        rig.Switch.Perform(); // bracing in the air
        Engine.Frame();
        AssertShown(2);
        True(RunUntil(() => !rig.Movement.IsSwinging, 3f));
        // Landing while braced plays the braced clip.
        Equal("braced", sound.clip.name);
        Engine.Frame();
        AssertShown(0);
    }

    [Fact]
    public void PlayerIsKeptInTheWorldAndOnItsLayer()
    {
        Floor();
        Box("Wall", new Vector3(1.1f, 0.9f, 0), new Vector3(2, 1.8f, 4)); // from x = 0.1, below the check
        PlayerRig rig = Spawn(Vector3.up, p =>
        {
            p.AddComponent<ParentFollower>();
            Child(p.transform, "Hidden", Vector3.zero).gameObject.SetActive(false);
            Set(Child(p.transform, "X-Ray Check", new Vector3(0, 0.9f, 0)).gameObject.AddComponent<XRayPrevention>(), ("_intersectRadius", 0.3f), ("_pushMagnitude", 0.03f));
        });
        Transform player = rig.Root.transform;
        All(player.GetComponentsInChildren<Transform>(true), t => Equal(LayerMask.NameToLayer("Player"), t.gameObject.layer));
        Steps(10);
        // Seven 0.03 pushes take the check from x = 0 to −0.21, where −0.21 + 0.3 = 0.09 just
        // clears the wall face at 0.1.
        AssertNear(new Vector3(-0.21f, 1, 0), player.position); // pushed sideways until clear

        Transform platform = new GameObject("Platform").transform;
        player.SetParent(platform);
        CharacterController walk = player.GetComponent<CharacterController>();
        walk.enabled = false;
        Engine.Frame();
        False(walk.enabled); // the parent has not moved
        platform.position = Vector3.back;
        Engine.Frame();
        // Moving the parent turns the controller back on.
        True(walk.enabled);

        Engine.Build("Restorer", g => Engine.Set(g.AddComponent<VoidRestorer>(), "_voidHeight", -10f)).transform.position = Vector3.up;
        player.position = new Vector3(3, -20, 3);
        Engine.Frame();
        // Falling below the void height of −10 returns the player to the restorer's position.
        AssertNear(Vector3.up, player.position);
    }

    [Fact]
    public void PlayerCameraTakesTheViewAndTurnsByDeltaAndStick()
    {
        GameObject scene = SceneCamera();
        PlayerRig rig = PlayerBuilder.SpawnLocal(Vector3.zero);
        True(Cursor.lockState == CursorLockMode.Locked && !Cursor.visible);
        // Spawning the player takes the cursor and switches the scene camera off.
        False(scene.activeSelf);
        Same(rig.Camera, Camera.main);
        void AssertLook(float pitch, float head) // the head bends up to 30, the torso the rest
        {
            AssertRotation(Quaternion.Euler(-pitch, 10, 0), rig.Camera.transform.rotation);
            AssertRotation(Quaternion.Euler(-head, 0, 0), rig.Head.localRotation);
            AssertRotation(Quaternion.Euler(head - pitch, 0, 0), rig.Torso.localRotation);
        }
        rig.LookDelta.Perform(new Vector2(100, 200)); // × 0.1
        Engine.Frame();
        // (100, 200) × 0.1 gives 10 degrees of yaw and 20 of pitch, all within the head's 30.
        AssertLook(20, 20);
        rig.LookStick.Perform(new Vector2(0, 1)); // 90° a second
        Steps(5);
        // Five steps are 0.1 s at 90 degrees a second, adding 9: 20 + 9 = 29.
        AssertRotation(Quaternion.Euler(-29, 10, 0), rig.Camera.transform.rotation);
        Steps(50);
        // Fifty more steps would add 90, but pitch stops at 85; the head takes 30 and the torso
        // 55.
        AssertLook(85, 30);
        rig.Components.UnbindAll();
        True(Cursor.lockState == CursorLockMode.None && Cursor.visible);
    }

    [Fact]
    public void IntangibleToPlayerIsOffOnlyWhileAPlayersCameraIsMain()
    {
        GameObject scene = SceneCamera();
        BoxCollider ghost = Box("Ghost Wall", new Vector3(0, 0, 5), Vector3.one, g => g.AddComponent<IntangibleToPlayer>());
        ghost.enabled = false;
        Engine.Frame();
        True(ghost.enabled);
        PlayerBuilder.SpawnLocal(Vector3.zero);
        // The ghost collider is off while the player's camera is main and back on once the scene
        // camera is active again.
        False(ghost.enabled);
        scene.SetActive(true);
        Engine.Frame();
        True(ghost.enabled);
    }
}
