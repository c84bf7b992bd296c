using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using TMPro;

using Unity.Netcode;

using UnityEngine;
using UnityEngine.UI;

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

    private static Transform Ship()
    {
        return Engine.Build("Ship", g =>
        {
            g.AddComponent<NetworkObject>();
            BoxCollider box = g.AddComponent<BoxCollider>();
            (box.size, box.isTrigger) = (new Vector3(10, 10, 10), true);
            Add<MovableInterior>(g, ("_checkingBox", box));
        }).transform;
    }

    private static Rigidbody Body(string name, Vector3 at, System.Action<GameObject> setup = null)
    {
        return World.Box(name, at, Vector3.one, g =>
        {
            g.AddComponent<Rigidbody>().useGravity = false;
            setup?.Invoke(g);
        }).GetComponent<Rigidbody>();
    }

    [Fact]
    public void InteriorCarriesBodiesInsideItAndLetsGoOfThoseThatLeaveUnlessNestedInOneInside()
    {
        MakeNetworkManager().StartHost();
        Transform ship = Ship();
        Transform a = Body("A", new Vector3(20, 0, 0)).transform, b = Body("B", new Vector3(2, 0, 0)).transform;
        Engine.Frame();
        Assert.Null(a.parent);
        Assert.Equal(ship, b.parent);

        a.position = Vector3.zero;
        b.SetParent(a); // stacked on a
        Engine.Frame();
        Assert.Equal(ship, a.parent);
        Assert.Equal(a, b.parent);

        a.position = new Vector3(20, 0, 0);
        Engine.Frame();
        Assert.Null(a.parent);
        Assert.Equal(a, b.parent);
    }

    [Theory]
    [InlineData(false, true, 0ul, true)]
    [InlineData(false, false, 0ul, false)]
    [InlineData(true, true, 3ul, false)]
    [InlineData(true, false, 0ul, true)]
    public void InteriorParentsANetworkedBodyByItsOwnerWhenItMayElseByTheServer(bool ownerParents, bool host, ulong owner, bool parented)
    {
        NetworkManager manager = MakeNetworkManager();
        if (host)
        {
            manager.StartHost();
        }
        Transform ship = Ship();
        Rigidbody body = Body("Crate", Vector3.zero, g => g.AddComponent<NetworkObject>().AllowOwnerToParent = ownerParents);
        body.GetComponent<NetworkObject>().ChangeOwnership(owner);
        Engine.Frame();
        Assert.Equal(parented ? ship : null, body.transform.parent);
    }

    private static PowerCable Cable(Transform socket, GameObject fragment)
    {
        return Add<PowerCable>(Engine.Build("Cable", g => g.AddComponent<LineRenderer>().positionCount = 3),
            ("_connectedTo", socket), ("_ropeLength", 4f), ("_rigidity", 4f), ("_disconnectionPrefab", fragment), ("_disconnectForce", 5f));
    }

    private static GameObject Fragment()
    {
        GameObject fragment = Engine.Prefab(new GameObject("Fragment"));
        fragment.AddComponent<Rigidbody>().useGravity = false;
        return fragment;
    }

    private static CableDropTrigger DropTrigger(PowerCable[] cables, Behaviour[] on, Behaviour[] off)
    {
        return Add<CableDropTrigger>(Engine.Build("Drop", g => g.AddComponent<NetworkObject>()),
            ("_requiresDrop", cables), ("_toEnable", on), ("_toDisable", off));
    }

    [Fact]
    public void CableSagsWithItsSlackSnapsOnceWhenPulledAndTheDropTriggerActsWhenAllHaveDropped()
    {
        MakeNetworkManager().StartHost();
        GameObject fragment = Fragment();
        Transform socket = World.Child(null, "Socket", new Vector3(2, 0, 0)), other = World.Child(null, "Other Socket", Vector3.zero);
        PowerCable cable = Cable(socket, fragment), spare = Cable(other, fragment);
        ConstantRotation on = Engine.Build("Fan", g => g.AddComponent<ConstantRotation>().enabled = false).GetComponent<ConstantRotation>();
        ConstantRotation off = Engine.Build("Gear", g => g.AddComponent<ConstantRotation>()).GetComponent<ConstantRotation>();
        CableDropTrigger drop = DropTrigger(new[] { cable, spare }, new[] { on }, new[] { off });
        LineRenderer line = cable.GetComponent<LineRenderer>();
        Engine.Frame();
        World.AssertNear(new Vector3(1, -0.7715f, 0), line.GetPosition(1)); // length 4, rigidity 4, ends 2 apart
        World.AssertNear(socket.position, line.GetPosition(2));
        socket.position = new Vector3(3, 0, 0);
        Engine.Frame();
        World.AssertNear(new Vector3(1.5f, -0.3858f, 0), line.GetPosition(1)); // less slack, less sag

        socket.position = new Vector3(5, 0, 0);
        Engine.Frame();
        Rigidbody piece = cable.GetComponent<SpringJoint>().connectedBody;
        Assert.True(cable.HasDisconnected);
        World.AssertNear(socket.position, piece.transform.position);
        World.AssertNear(new Vector3(-5, 0, 0), piece.linearVelocity); // back along the cable
        World.Steps(10);
        World.AssertNear(piece.transform.position, line.GetPosition(2));
        Assert.Single(Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None), r => r.name == "Fragment(Clone)");
        Assert.True(drop.enabled && off.enabled && !on.enabled);

        other.position = new Vector3(0, 0, 9);
        World.Steps(2);
        Assert.False(drop.enabled || off.enabled);
        Assert.True(on.enabled);
    }

    [Fact]
    public void DropRpcDisconnectsCablesStillAttachedOnAPeer()
    {
        MakeNetworkManager().StartHost();
        PowerCable cable = Cable(World.Child(null, "Socket", new Vector3(2, 0, 0)), Fragment());
        CableDropTrigger drop = DropTrigger(new[] { cable }, new Behaviour[0], new Behaviour[0]);
        Engine.Frame();
        typeof(CableDropTrigger).GetMethod("CablesDroppedRPC", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(drop, null); // as the server's call arrives
        Assert.True(cable.HasDisconnected);
        World.AssertNear(new Vector3(2, 0, 0), cable.GetComponent<SpringJoint>().connectedBody.transform.position);
    }

    private string SavePath(string name) => DataPath + "/Saves/" + name + ".dat";

    private static string Read(string path)
    {
        try
        {
            return File.ReadAllText(path);
        }
        catch (IOException)
        {
            return null; // still being written
        }
    }

    private static GameObject[] Blocks() => GameObject.FindGameObjectsWithTag("PlayerBuilt");

    /// <summary>The block prefab and the sandbox handler saving every 2 s with its "saving" text (hidden at first).</summary>
    private static (GameObject, SandboxSaveLoad, TMP_Text) Sandbox()
    {
        SetStatic(typeof(SandboxSaveLoad), "<Handler>k__BackingField", null);
        GameObject block = Engine.Prefab(new GameObject("Block"));
        block.tag = "PlayerBuilt";
        block.AddComponent<NetworkObject>();
        TMP_Text text = null;
        SandboxSaveLoad save = Add<SandboxSaveLoad>(Engine.Build("Sandbox", g => text = g.AddComponent<TMP_Text>()),
            ("_placedPrefab", block), ("_saveInterval", 2f), ("_savingText", text), ("_fadeOutSpeed", 4f));
        text.color = new Color(1, 1, 1, 0);
        return (block, save, text);
    }

    [Fact]
    public void SandboxMakesItsSaveLoadsItAndSavesTheBlocksEveryInterval()
    {
        MakeNetworkManager().StartHost();
        (GameObject block, SandboxSaveLoad save, TMP_Text text) = Sandbox();
        GameObject old = Object.Instantiate(block);
        Engine.Frame();
        Assert.Equal("0,0,0,0,0,0,1,1,1,1", File.ReadAllText(SavePath("Sandbox")));
        Assert.True(old == null);
        Transform loaded = Assert.Single(Blocks()).transform;
        Assert.True(loaded.GetComponent<NetworkObject>().IsSpawned);
        Assert.Equal((Vector3.zero, Quaternion.identity, Vector3.one), (loaded.position, loaded.rotation, loaded.localScale));

        loaded.SetPositionAndRotation(new Vector3(1, 2, 3), new Quaternion(0, 0.6f, 0, 0.8f));
        loaded.localScale = new Vector3(2, 2, 2);
        Object.Instantiate(block, new Vector3(4, 5, 6), Quaternion.identity);
        World.Steps(95);
        Assert.Equal(0f, text.color.a);
        Assert.True(World.RunUntil(() => text.color.a > 0.97f, 0.2f)); // "saving" shows at 2 s
        Net.FramesUntil(() => Read(SavePath("Sandbox")) == "1,2,3,0,0.6,0,0.8,2,2,2\n4,5,6,0,0,0,1,1,1,1\n" && Engine.Get<Task>(save, "_currentSaving").IsCompleted);
        float shown = text.color.a;
        World.Steps(25);
        Assert.Equal(shown / 2, text.color.a, 3); // a quarter a second once written
    }

    [Fact]
    public void ClientsNeitherLoadNorSave()
    {
        MakeNetworkManager();
        SandboxSaveLoad save = Sandbox().Item2;
        World.Steps(150);
        Assert.False(save.enabled);
        Assert.Null(SandboxSaveLoad.Handler);
        Assert.False(Directory.Exists(DataPath + "/Saves"));
    }

    [Fact]
    public void SaveMenuListsTheSavesMarksThePickedOneAndSavesAndLoadsIt()
    {
        MakeNetworkManager().StartHost();
        Directory.CreateDirectory(DataPath + "/Saves");
        File.WriteAllText(SavePath("World2"), "5,5,5,0,0,0,1,1,1,1\nbad");
        File.WriteAllText(DataPath + "/Saves/notes.txt", "");
        Sandbox();
        Engine.Frame();
        GameObject entry = Engine.Prefab(new GameObject("Entry"));
        entry.AddComponent<RectTransform>().sizeDelta = new Vector2(200, 30);
        entry.AddComponent<TMP_Text>();
        TMP_Text mark = World.Child(entry.transform, "Mark", Vector3.zero).gameObject.AddComponent<TMP_Text>();
        mark.enabled = false;
        Engine.Set(entry.AddComponent<SaveLoadOption>(), "_whileSelected", mark);
        SaveLoadButtons menu = null;
        Button save = null, load = null;
        Engine.Build("Menu", g =>
        {
            menu = Add<SaveLoadButtons>(World.Child(g.transform, "List", Vector3.zero).gameObject, ("_saveEntry", entry));
            (save, load) = (g.AddComponent<Button>(), World.Child(g.transform, "Load", Vector3.zero).gameObject.AddComponent<Button>());
            save.onClick.AddListener(menu.PressSave);
            load.onClick.AddListener(menu.PressLoad);
        });
        Engine.Frame();
        SaveLoadOption[] options = menu.GetComponentsInChildren<SaveLoadOption>();
        string[] files = Directory.GetFiles(DataPath + "/Saves").Select(Path.GetFileName).ToArray();
        Assert.Equal(new[] { "Sandbox", "World2" }, options.Select(o => o.SaveRepresented).OrderBy(n => n));
        foreach (SaveLoadOption option in options)
        {
            Assert.Equal(option.SaveRepresented, option.GetComponent<TMP_Text>().text);
            Assert.Equal(-30f * System.Array.IndexOf(files, option.SaveRepresented + ".dat"), ((RectTransform)option.transform).anchoredPosition.y);
            Assert.Equal(option.SaveRepresented == "Sandbox", option.IsSelected);
        }

        options.Single(o => o.SaveRepresented == "World2").PickSave();
        Assert.Equal(new[] { false, true }, options.OrderBy(o => o.SaveRepresented).Select(o => o.IsSelected));
        Assert.Equal("World2", SandboxSaveLoad.Handler.FileName);
        Assert.Throws<System.FormatException>(() => load.OnPointerClick(null)); // the second line is not ten numbers
        Engine.Frame();
        Transform loaded = Assert.Single(Blocks()).transform;
        Assert.Equal(new Vector3(5, 5, 5), loaded.position);

        loaded.position = new Vector3(7, 7, 7);
        save.OnPointerClick(null);
        Net.FramesUntil(() => Read(SavePath("World2")) == "7,7,7,0,0,0,1,1,1,1\n");
        Assert.Equal("0,0,0,0,0,0,1,1,1,1", Read(SavePath("Sandbox")));
        menu.gameObject.SetActive(false);
        Engine.Frame();
        Assert.Equal(0, menu.transform.childCount);
    }

    [Fact]
    public void AmbientMotionTurnsBobsBendsTheWireAndMakesIntangiblesSolid()
    {
        Transform fan = Engine.Build("Fan", g => Add<ConstantRotation>(g, ("_rotateSpeed", 90f), ("_rotateAxis", Vector3.up))).transform;
        Transform buoy = Engine.Build("Buoy", g => Add<SineBobbing>(g, ("_bobSpeed", 2 * Mathf.PI), ("_bobOffset", Vector3.up))).transform;
        Transform end = World.Child(null, "Wire End", new Vector3(0, 0, 4));
        Transform[] wire = null;
        Engine.Build("Wire", g =>
        {
            wire = Enumerable.Range(1, 3).Select(i => World.Child(g.transform, "Segment", new Vector3(0, 0, i))).ToArray();
            Add<WireConformity>(g, ("_wireEnd", end), ("_wireSegments", wire), ("_segmentScalar", 0.5f));
        });
        BoxCollider ghost = World.Box("Ghost", new Vector3(9, 0, 0), Vector3.one, g =>
        {
            g.AddComponent<MeshRenderer>().enabled = g.GetComponent<BoxCollider>().enabled = false;
            Add<IntangiblePeriod>(g, ("_timeTillTangible", 0.5f));
        });
        World.Steps(20);
        Assert.False(ghost.GetComponent<MeshRenderer>().enabled || Physics.CheckSphere(ghost.transform.position, 0.1f));
        World.Steps(5);
        Assert.True(ghost.GetComponent<MeshRenderer>().enabled && Physics.CheckSphere(ghost.transform.position, 0.1f));
        float low = 9, high = 0;
        for (int i = 0; i < 50; i++)
        {
            Engine.Frame();
            (low, high) = (Mathf.Min(low, buoy.position.y), Mathf.Max(high, buoy.position.y));
        }
        Assert.Equal(0.5f, low, 2);
        Assert.Equal(1.5f, high, 2);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90 * 1.5f, 0), fan.localRotation) < 0.1f); // 75 frames
        end.position = new Vector3(1, 0, 4);
        Engine.Frame();
        Assert.Equal(new[] { 0.25f, 0.5f, 1f }, wire.Select(t => t.localPosition.x));
    }

    [Fact]
    public void GrindAndWinchSoundsFollowSpeed()
    {
        World.Box("Rail", Vector3.zero, new Vector3(40, 1, 1));
        AudioSource grind = null, reel = null;
        Rigidbody skid = Engine.Build("Skid", g =>
        {
            (g.layer, g.transform.position) = (LayerMask.NameToLayer("Player"), new Vector3(0, 1.2f, 0));
            (g.AddComponent<Rigidbody>().useGravity, g.AddComponent<CapsuleCollider>().height) = (false, 2f);
            grind = World.Child(g.transform, "Grind", Vector3.zero).gameObject.AddComponent<AudioSource>();
            Add<GrindSound>(grind.gameObject, ("_radiusLeniency", 0.2f), ("_deltaVolumeMinimum", 1f), ("_deltaVolumeDivisor", 4f), ("_volumeFalloffSpeed", 4f),
                ("_deltaPitchMaxMin", new Vector2(1.5f, 0.5f)), ("_deltaPitchSlope", 2f), ("_deltaPitchCenter", 3f));
        }).GetComponent<Rigidbody>();
        Transform hook = null;
        Engine.Build("Winch", g =>
        {
            (hook, reel) = (World.Child(g.transform, "Hook", Vector3.zero), g.AddComponent<AudioSource>());
            Add<WinchSound>(g, ("_winchEnd", hook), ("_deltaVolumeMinimum", 0.5f), ("_deltaVolumeDivisor", 1f), ("_volumeSpeed", 0.5f),
                ("_deltaPitchMaxMin", new Vector2(1.5f, 0.5f)), ("_deltaPitchSlope", 2f), ("_deltaPitchCenter", 0f), ("_pitchSpeed", 0.5f));
        });
        grind.volume = reel.volume = 0f;
        skid.linearVelocity = new Vector3(3, 0, 0);
        Engine.Frame();
        Assert.Equal((0.5f, 1f), (grind.volume, grind.pitch)); // (3 - 1) / 4; midway at speed 3
        skid.transform.position = new Vector3(0, 9, 0);
        World.Steps(50);
        Assert.Equal(0.125f, grind.volume, 3); // a quarter after a second away

        foreach ((float speed, float pitch) in new[] { (-2f, 0.7f), (2f, 1.3f) }) // paying out, then reeling in
        {
            for (int i = 0; i < 20; i++)
            {
                hook.localPosition += Vector3.down * (0.02f * -speed);
                Engine.Frame();
            }
            Assert.Equal((1f, pitch), (reel.volume, reel.pitch), (a, b) => Mathf.Abs(a.Item1 - b.Item1) < 1e-3f && Mathf.Abs(a.Item2 - b.Item2) < 1e-3f);
        }
        World.Steps(20);
        Assert.False(reel.enabled);
    }

    [Fact]
    public void FlowDripAndStartSoundsFollowTheCameraTheEmitterAndTheirPicks()
    {
        Engine.FrameTime = 1 / 32f;
        AudioClip[] clips = { World.Clip("a"), World.Clip("b") };
        Transform camera = Engine.Build("Camera", g => (g.tag, g.AddComponent<Camera>().enabled) = ("MainCamera", true)).transform;
        Transform[] pipes = new[] { 50, 40, 30, 20, 3 }.Select(x => Engine.Build("Pipe", g => (g.tag, g.transform.position) = ("Flowing", new Vector3(x, 0, 0))).transform).ToArray();
        Transform flow = Engine.Build("Flow", g => Add<PipeFlowSound>(g, ("_processPerFrame", 2)).transform.position = new Vector3(100, 0, 0)).transform;
        foreach (int nearest in new[] { 2, 4, 4 })
        {
            Engine.Frame(); // two more pipes checked
            Assert.Equal(pipes[nearest].position, flow.position);
        }
        camera.position = new Vector3(50, 0, 1);
        World.Steps(3); // a full sweep
        Assert.Equal(pipes[0].position, flow.position);

        AudioClip[] drops = { AudioClip.Create("drop", 441, 1, 44100, false), AudioClip.Create("drip", 441, 1, 44100, false) };
        DripSound leak = Engine.Build("Leak", g => Add<DripSound>(g, ("_dripInterval", 0.125f), ("_dripClips", drops))).GetComponent<DripSound>();
        (ParticleSystem particles, AudioSource drip) = (leak.GetComponent<ParticleSystem>(), leak.GetComponent<AudioSource>());
        AudioSource hum = Engine.Build("Hum", g => Add<RandomInitialPitch>(g, ("_pitchMinMax", new Vector2(0.5f, 0.8f)))).GetComponent<AudioSource>();
        AudioSource creak = Engine.Build("Creak", g => Add<RandomInitialSound>(g, ("_randomClips", clips))).GetComponent<AudioSource>();
        string Drips(int frames) => string.Concat(Enumerable.Range(0, frames).Select(_ =>
        {
            Engine.Frame();
            Assert.Equal(particles.isEmitting, drip.enabled);
            Assert.Contains(drip.clip, drops.Append(null));
            return drip.isPlaying ? "x" : "-";
        }));
        particles.Play();
        Assert.Equal("---x---x---x", Drips(12));
        Assert.True(hum.pitch >= 0.5f && hum.pitch <= 0.8f && !hum.GetComponent<RandomInitialPitch>().enabled);
        Assert.Contains(creak.clip, clips);
        Assert.True(creak.isPlaying);
        particles.Stop();
        Assert.Equal("----", Drips(4));
        particles.Play();
        Assert.Equal("--", Drips(2));
        particles.Stop();
        Drips(1);
        particles.Play();
        Assert.Equal("---x", Drips(4)); // a full interval after emission resumes
    }
}
