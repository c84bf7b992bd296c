using System.Linq;

using Unity.Netcode;

using UnityEngine;

using Xunit;

public class WorldTests : StandInTest
{
    private static readonly string[] PanelFields = { "_leftOuter", "_leftInner", "_rightOuter", "_rightInner" };
    private static readonly float[] Closed = { 0.5f, -1f, -0.5f, 1f }, Open = { 2f, -0.5f, -2f, 0.5f };

    private static T Add<T>(GameObject g, params (string, object)[] fields) where T : Component
    {
        T c = g.AddComponent<T>();
        World.Set(c, fields);
        return c;
    }

    /// <summary>An elevator door whose four panels stand at their closed layout (Closed); it opens to Open at 5 a second.</summary>
    private static ElevatorDoor Door(GameObject g)
    {
        ElevatorDoor door = Add<ElevatorDoor>(g, ("_outerOpen", 2f), ("_innerOpen", 0.5f), ("_openSpeed", 5f));
        for (int i = 0; i < 4; i++)
        {
            Engine.Set(door, PanelFields[i], World.Child(g.transform, PanelFields[i], new Vector3(Closed[i], 0, 0)));
        }
        return door;
    }

    private static float[] Panels(ElevatorDoor door) => PanelFields.Select(f => Engine.Get<Transform>(door, f).localPosition.x).ToArray();

    private static void AssertPanels(float[] expected, ElevatorDoor door)
    {
        Assert.Equal(expected, Panels(door), (a, b) => Mathf.Abs(a - b) < 1e-4f);
    }

    /// <summary>A car rising 6 in 3 s (0.04 a frame) with its door; setup adds the rest of the car.</summary>
    private static Elevator Car(bool atTop, System.Action<GameObject, Elevator> setup = null)
    {
        Elevator car = null;
        Engine.Build("Elevator", g =>
        {
            ElevatorDoor door = Door(World.Child(g.transform, "Door", Vector3.zero).gameObject);
            car = Add<Elevator>(g, ("_door", door), ("_riseHeight", 6f), ("_riseTime", 3f), ("_startAtTop", atTop));
            setup?.Invoke(g, car);
        });
        return car;
    }

    private static ElevatorDoor DoorOf(Elevator car) => Engine.Get<ElevatorDoor>(car, "_door");

    [Fact]
    public void ElevatorClosesTravelsAndOpensAgainWithItsSoundsWinchAndRopes()
    {
        AudioSource winch = null, clack = null, ding = null;
        Transform wheel = null, otherWheel = null;
        LineRenderer rope = null;
        Elevator car = Car(false, (g, c) =>
        {
            AudioSource Source(string name) => World.Child(g.transform, name, Vector3.zero).gameObject.AddComponent<AudioSource>();
            (winch, clack, ding) = (Source("Winch"), Source("Clack"), Source("Ding"));
            winch.volume = clack.volume = 0f;
            winch.pitch = 0.5f;
            ding.clip = World.Clip("ding");
            Add<ElevatorSounds>(g, ("_winchLoopSource", winch), ("_clackLoopSource", clack), ("_loopPickupSpeed", 4f), ("_winchStartPitch", 0.5f), ("_dingSource", ding));
            rope = World.Child(g.transform, "Rope", new Vector3(1, 0, 0)).gameObject.AddComponent<LineRenderer>();
            rope.positionCount = 4;
        });
        Engine.Build("Winch", g =>
        {
            (wheel, otherWheel) = (World.Child(g.transform, "Wheel", Vector3.zero), World.Child(g.transform, "Other Wheel", Vector3.zero));
            Add<ElevatorWinch>(g, ("_elevator", car), ("_leftWheel", wheel), ("_rightWheel", otherWheel), ("_rotateSpeed", 1f),
                ("_leftRope", rope), ("_rightRope", rope), ("_wheelRadius", 0.5f), ("_fixedRopeIndex", 2), ("_endHeight", 10f));
        });
        ElevatorDoor door = DoorOf(car);
        World.Steps(5);
        AssertPanels(Open, door);
        Assert.Equal(new Vector3(0, 10, 0.5f), rope.GetPosition(2));

        car.IsGoingUp = true;
        Assert.True(World.RunUntil(() => car.transform.position.y > 0, 1f));
        AssertPanels(Closed, door); // closed before the car moved
        World.Steps(49);
        Assert.Equal(0.75f, winch.volume, 3); // after 1 s the gap to 1 is a quarter
        Assert.Equal(0.875f, winch.pitch, 3);
        float y = car.transform.position.y;
        Engine.Frame();
        Assert.Equal(0.04f, car.transform.position.y - y, 4);
        Assert.Equal(winch.volume, clack.volume);
        Assert.NotEqual(Quaternion.identity, wheel.localRotation);
        Assert.Equal(wheel.localRotation, otherWheel.localRotation);

        Assert.True(World.RunUntil(() => !car.IsMoving, 3f));
        Assert.Equal(6f, car.transform.position.y);
        Assert.True(ding.isPlaying); // the frame it stopped
        ding.Stop();
        (Quaternion turned, float loud) = (wheel.localRotation, winch.volume);
        World.Steps(20);
        Assert.False(ding.isPlaying);
        Assert.Equal(turned, wheel.localRotation);
        AssertPanels(Open, door);
        Assert.True(winch.volume < loud);
        Assert.Equal(new Vector3(0, 4, -0.5f), rope.GetPosition(3)); // still at height 10
    }

    [Fact]
    public void ElevatorStartingAtTheTopStaysThereUntilTheDirectionChangesThenStopsAtTheBottom()
    {
        Elevator car = Car(true);
        World.Steps(5);
        Assert.Equal(6f, car.transform.position.y);
        car.IsGoingUp = true; // the same direction
        World.Steps(20);
        Assert.False(car.IsMoving);
        AssertPanels(Open, DoorOf(car));

        car.IsGoingUp = false;
        Assert.True(World.RunUntil(() => car.IsMoving, 1f));
        Assert.True(World.RunUntil(() => !car.IsMoving, 4f));
        Assert.Equal(0f, car.transform.position.y);
    }

    [Fact]
    public void ProximityDoorOpensOnlyWhileAMechColliderIsInItsBox()
    {
        ElevatorDoor door = null;
        Engine.Build("Hangar Door", g =>
        {
            g.transform.localScale = new Vector3(1, -1, 1);
            door = Door(g);
            g.AddComponent<ProximityOpen>();
            g.GetComponent<BoxCollider>().size = new Vector3(4, 4, 4);
        });
        World.Box("Crate", new Vector3(1, 0, 0), Vector3.one);
        GameObject mech = Engine.Build("Mech", g => g.AddComponent<MechTasks>());
        World.Box("Hull", Vector3.zero, Vector3.one).transform.SetParent(mech.transform, false);
        mech.transform.position = new Vector3(10, 0, 0);
        World.Steps(2);
        Assert.False(door.IsOpening);

        mech.transform.position = new Vector3(0, 2.2f, 0);
        Engine.Frame();
        Assert.True(door.IsOpening);
        World.Steps(20);
        AssertPanels(Open, door);

        mech.transform.position = new Vector3(0, 3f, 0);
        Engine.Frame();
        Assert.False(door.IsOpening);
    }
    /// <summary>A door at the position opening at speed 2 to depth 0.2 and distance 1, for a player within 2 (or in the outer sphere).</summary>
    private static DoorOpener Door(Vector3 position, SphereCollider outer = null)
    {
        DoorOpener door = null;
        Engine.Build("Door", g =>
        {
            g.transform.position = position;
            g.AddComponent<NetworkObject>();
            door = Add<DoorOpener>(g, ("_leftSide", World.Child(g.transform, "Left", Vector3.zero)), ("_rightSide", World.Child(g.transform, "Right", Vector3.zero)),
                ("_externalSphere", outer), ("_openDistance", 1f), ("_openDepth", 0.2f), ("_openSpeed", 2f));
            g.GetComponent<SphereCollider>().radius = 2f;
        });
        return door;
    }

    /// <summary>The leaves are where the door's progress puts them: forward to the depth, then apart to the distance.</summary>
    private static void AssertLeaves(DoorOpener door)
    {
        float p = Engine.Get<float>(door, "_openProgress");
        Vector3 left = p < 0.5f ? new Vector3(0, 0, 0.4f * p) : new Vector3(-Mathf.Min(2 * p - 1, 1), 0, 0.2f);
        World.AssertNear(left, Engine.Get<Transform>(door, "_leftSide").localPosition);
        World.AssertNear(Vector3.Scale(left, new Vector3(-1, 1, 1)), Engine.Get<Transform>(door, "_rightSide").localPosition);
    }

    [Fact]
    public void DoorOpensForANearPlayerUnlessItsAirlockPartnerIsOpen()
    {
        World.Floor();
        PlayerRig rig = PlayerBuilder.SpawnLocal(new Vector3(0, 1, 20));
        SphereCollider outer = World.Child(null, "Outer", new Vector3(0, 1, 10)).gameObject.AddComponent<SphereCollider>();
        DoorOpener a = Door(new Vector3(0, 1, 0)), b = Door(new Vector3(0, 1, 3), outer);
        Engine.Set(a, "_airlock", b);
        Engine.Set(b, "_airlock", a);
        Transform player = rig.Root.transform;
        player.position = new Vector3(0, 1, 1.5f); // near both
        bool sawForward = false, sawApart = false;
        for (int i = 0; i < 15; i++)
        {
            Engine.Frame();
            AssertLeaves(a);
            float p = Engine.Get<float>(a, "_openProgress");
            (sawForward, sawApart) = (sawForward || p > 0 && p < 0.5f, sawApart || p > 0.5f && p < 1);
        }
        Assert.True(sawForward && sawApart && a.IsOpen.Value);
        World.AssertNear(new Vector3(-1, 0, 0.2f), Engine.Get<Transform>(a, "_leftSide").localPosition);
        Assert.False(b.IsOpen.Value);
        AssertLeaves(b);
        Assert.Equal(Vector3.zero, Engine.Get<Transform>(b, "_leftSide").localPosition);

        player.position = new Vector3(0, 1, 10); // in b's outer sphere only
        Engine.Frame();
        Assert.True(a.IsOpen.Value); // until a has closed
        Assert.Equal(0f, Engine.Get<float>(b, "_openProgress"));
        Assert.True(World.RunUntil(() => !a.IsOpen.Value, 1f));
        Assert.Equal(Vector3.zero, Engine.Get<Transform>(a, "_leftSide").localPosition);
        World.Steps(15);
        Assert.True(b.IsOpen.Value);
        AssertLeaves(b);
        Assert.Equal(1f, Engine.Get<float>(b, "_openProgress"));
    }

    [Theory]
    [InlineData(false, false, false, true)]
    [InlineData(false, true, false, false)]
    [InlineData(true, false, false, false)]
    [InlineData(false, true, true, true)]
    public void AirlockMovesAPlayerInItsSphereToTheOtherWhenThisSideIsShutOrTheOtherOpen(bool thisOpen, bool isDefault, bool otherOpen, bool moved)
    {
        World.Floor();
        PlayerRig rig = PlayerBuilder.SpawnLocal(new Vector3(10.5f, 1, 0));
        DoorOpener here = Door(new Vector3(10, 5, 5)), there = Door(new Vector3(30, 5, 5));
        AirlockTransporter Transporter(Vector3 at, float turn, DoorOpener door, DoorOpener other, bool first) => Add<AirlockTransporter>(Engine.Build("Airlock", g =>
        {
            g.transform.SetPositionAndRotation(at, Quaternion.Euler(0, turn, 0));
            g.AddComponent<SphereCollider>().radius = 2f;
        }), ("_thisDoor", door), ("_otherDoor", other), ("_isDefault", isDefault == first));
        AirlockTransporter from = Transporter(new Vector3(10, 0, 0), 0, here, there, true), to = Transporter(new Vector3(30, 0, 0), 90, there, here, false);
        Engine.Set(from, "_otherTransport", to);
        Engine.Set(to, "_otherTransport", from);
        here.enabled = there.enabled = false; // holding the state given here
        here.IsOpen.Value = thisOpen;
        there.IsOpen.Value = otherOpen;
        Engine.Frame();
        World.AssertNear(moved ? new Vector3(30, 1, -0.5f) : new Vector3(10.5f, 1, 0), rig.Root.transform.position);
    }
}
