/*
 * Scene tests for world props: an elevator with its door, winch and sounds; proximity, player and
 * airlock doors; a movable interior that reparents bodies; power cables and their drop trigger;
 * sandbox saving with its menu; and ambient motion and sounds. Make fills a component's fields
 * inside Engine.Build, before the object wakes. Each test then steps frames and checks positions,
 * volumes and files. Frames last 0.02 s unless a test sets Engine.FrameTime, so 50 steps make one
 * second.
 */
using System.Globalization;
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
	static readonly string[] Panels = { "_leftOuter", "_leftInner", "_rightOuter", "_rightInner" };
	/// <summary>
	/// Local x of each panel, in Panels order. Open is ±_outerOpen and ±_innerOpen as Door sets
	/// them, so the outer panels travel 1.5 and the inner ones 0.5.
	/// </summary>
	static readonly float[] Closed = { 0.5f, -1, -0.5f, 1 }, Open = { 2, -0.5f, -2, 0.5f };

	static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);

	static Transform At(Vector3 position, Transform parent = null) => World.Child(parent, "Part", position);

	static T Part<T>(Transform parent) where T : Component => At(default, parent).gameObject.AddComponent<T>();

	static T Add<T>(GameObject g, params (string, object)[] fields) where T : Component
	{
		T c = g.AddComponent<T>();
		World.Set(c, fields);
		return c;
	}

	/// <summary>An object with T, built as a scene builds it: set up, then activated.</summary>
	static T Make<T>(System.Action<GameObject, T> setup, params (string, object)[] fields) where T : Component
	{
		T c = null;
		Engine.Build(typeof(T).Name, g =>
		{
			c = Add<T>(g, fields);
			setup?.Invoke(g, c);
		});
		return c;
	}

	/// <summary>
	/// Equality comparer for (volume, pitch) pairs, allowing 0.005 on each.
	/// </summary>
	static bool Near((float, float) a, (float, float) b) => Mathf.Abs(a.Item1 - b.Item1) < 0.005f && Mathf.Abs(a.Item2 - b.Item2) < 0.005f;

	/// <summary>Panels standing at Closed, opening to Open at 5 a second.</summary>
	static ElevatorDoor Door(ElevatorDoor door)
	{
		World.Set(door, ("_outerOpen", 2f), ("_innerOpen", 0.5f), ("_openSpeed", 5f));
		for (int i = 0; i < 4; i++)
		{
			Engine.Set(door, Panels[i], At(V(Closed[i], 0, 0), door.transform));
		}
		return door;
	}

	static void AssertPanels(float[] expected, Component door)
	{
		// Takes a car or the door itself, since GetComponentInChildren also looks at the object it
		// starts on.
		door = door.GetComponentInChildren<ElevatorDoor>();
		Assert.Equal(expected, Panels.Select(f => Engine.Get<Transform>(door, f).localPosition.x), (a, b) => Mathf.Abs(a - b) < 1e-4f);
	}

	/// <summary>A car with its door, rising 6 in 3 s.</summary>
	static Elevator Car(bool atTop, System.Action<GameObject> setup = null)
	{
		return Make<Elevator>((g, car) =>
		{
			Engine.Set(car, "_door", Door(Part<ElevatorDoor>(g.transform)));
			setup?.Invoke(g);
		}, ("_riseHeight", 6f), ("_riseTime", 3f), ("_startAtTop", atTop));
	}

	[Fact]
	public void ElevatorClosesTravelsAndOpensWithItsSounds()
	{
		AudioSource winch = null, clack = null, ding = null;
		LineRenderer rope = null;
		Elevator car = Car(false, g =>
		{
			(winch, clack, ding, rope) = (Part<AudioSource>(g.transform), Part<AudioSource>(g.transform), Part<AudioSource>(g.transform), Part<LineRenderer>(g.transform));
			(winch.volume, clack.volume, winch.pitch, ding.clip, rope.positionCount, rope.transform.localPosition) = (0, 0, 0.5f, World.Clip("ding"), 4, V(1, 0, 0));
			// The winch and clack start silent, with the winch at its 0.5 start pitch, so their
			// rise can be measured; the rope has four points and is offset 1 on x.
			Add<ElevatorSounds>(g, ("_winchLoopSource", winch), ("_clackLoopSource", clack), ("_loopPickupSpeed", 4f), ("_winchStartPitch", 0.5f), ("_dingSource", ding));
		}), top = Car(true);
		Transform wheel = At(default), other = At(default);
		Make<ElevatorWinch>(null, ("_elevator", car), ("_leftWheel", wheel), ("_rightWheel", other), ("_rotateSpeed", 1f),
			("_leftRope", rope), ("_rightRope", Part<LineRenderer>(null)), ("_wheelRadius", 0.5f), ("_fixedRopeIndex", 2), ("_endHeight", 10f));
		World.Steps(5);
		Assert.True(top.transform.position.y == 6 && !top.IsMoving); // starts there without travelling
		(car.IsGoingUp, top.IsGoingUp) = (true, false);
		// The lower car is sent up and must leave 0 within 1 s.
		Assert.True(World.RunUntil(() => car.transform.position.y > 0, 1f));
		AssertPanels(Closed, car); // before the car moved
		float start = Time.time;
		World.Steps(48);
		// The expected pitch follows the volume: 0.5 + 0.75 × (1 - 0.5) = 0.875.
		Assert.Equal((0.75f, 0.875f), (winch.volume, winch.pitch), Near); // the gap to 1 a quarter after 1 s
		Assert.True(winch.volume == clack.volume && wheel.localRotation != Quaternion.identity && wheel.localRotation.Equals(other.localRotation));

		Assert.True(World.RunUntil(() => !car.IsMoving, 3f));
		// About 3 s from first movement, close to _riseTime; the car stops exactly at _riseHeight
		// 6 with the ding playing.
		Assert.True(Mathf.Abs(Time.time - start - 2.98f) < 0.03f && car.transform.position.y == 6f && ding.isPlaying);
		// Stopped by hand so that a second ding would show up below.
		ding.Stop();
		float loud = winch.volume;
		// 20 frames at rest, 0.4 s, let the winch volume fall below loud.
		World.Steps(20);
		car.IsGoingUp = true; // the same direction
		Engine.Frame();
		// The top car, sent down at the same moment as the lower car went up, has reached 0 by
		// now.
		Assert.True(!ding.isPlaying && winch.volume < loud && top.transform.position.y == 0); // dinged once
		AssertPanels(Open, car);
		// ±0.5 on z matches _wheelRadius.
		Assert.Equal(new[] { V(0, 4, 0.5f), V(0, 4, -0.5f) }, new[] { rope.GetPosition(2), rope.GetPosition(3) }); // at height 10
	}

	[Fact]
	public void ProximityDoorOpensForAMechInItsBox()
	{
		ElevatorDoor door = Make<ProximityOpen>((g, _) =>
		{
			g.GetComponent<BoxCollider>().size = V(4, 4, 4);
			Door(g.GetComponent<ElevatorDoor>());
		}).GetComponent<ElevatorDoor>();
		// A plain crate inside the box; the door must stay shut for it, since only the 2.2 height
		// opens it.
		World.Box("Crate", Vector3.right, Vector3.one);
		Transform mech = Make<MechTasks>(null).transform;
		// The hull is a unit box under the mech. At 2.2 its bottom is at 1.7, inside the box; at 3
		// its bottom is at 2.5, outside.
		World.Box("Hull", Vector3.zero, Vector3.one).transform.SetParent(mech, false);
		foreach (float y in new[] { 9f, 2.2f, 3f }) // the box reaches 2 up
		{
			mech.position = V(0, y, 0);
			Engine.Frame();
			Assert.Equal(y == 2.2f, door.IsOpening);
		}
	}

	/// <summary>Opens at speed 2 to depth 0.2 and distance 1 for a player within 2 or in the outer sphere.</summary>
	static DoorOpener Door(Vector3 at, SphereCollider outer = null)
	{
		return Make<DoorOpener>((g, door) =>
		{
			(g.transform.position, g.GetComponent<SphereCollider>().radius) = (at, 2f);
			World.Set(door, ("_leftSide", At(default, g.transform)), ("_rightSide", At(default, g.transform)));
		}, ("_externalSphere", outer), ("_openDistance", 1f), ("_openDepth", 0.2f), ("_openSpeed", 2f));
	}

	/// <summary>
	/// Reads the private progress, which the checks below expect to be 0 when shut and 1 when fully
	/// open.
	/// </summary>
	static float Progress(DoorOpener door) => Engine.Get<float>(door, "_openProgress");

	[Fact]
	public void DoorOpensForANearPlayerUnlessItsPartnerIsOpen()
	{
		World.Floor();
		Transform player = PlayerBuilder.SpawnLocal(V(0, 1, 1.5f)).Root.transform; // near both
		DoorOpener a = Door(V(0, 1, 0)), b = Door(V(0, 1, 3), Part<SphereCollider>(At(V(0, 1, 10))));
		// Each door names the other as its airlock.
		World.Set(a, ("_airlock", b));
		World.Set(b, ("_airlock", a));
		(Transform left, Transform right) = (a.transform.GetChild(0), a.transform.GetChild(1));
		// 12 frames are 0.24 s, under half of the 0.5 s that a speed of 2 needs.
		World.Steps(12);
		Assert.True(left.localPosition.x == 0 && left.localPosition.z > 0 && right.localPosition == left.localPosition); // forward for the first half of 0.5 s
		World.Steps(13);
		// After 25 frames, 0.5 s, each side is _openDistance 1 out and _openDepth 0.2 forward.
		World.AssertNear(V(-1, 0, 0.2f), left.localPosition); // then apart
		World.AssertNear(V(1, 0, 0.2f), right.localPosition);
		// b stays at 0 even though the player is within its radius of 2, because a is open.
		Assert.True(a.IsOpen.Value && !b.IsOpen.Value && Progress(b) == 0);

		player.position = V(0, 1, 10); // in b's outer sphere only
		Engine.Frame();
		Assert.True(a.IsOpen.Value && Progress(b) == 0); // until a has closed
		// The player is now 10 from a, far outside its radius of 2, so a closes.
		Assert.True(World.RunUntil(() => !a.IsOpen.Value, 1f));
		Assert.Equal(Vector3.zero, left.localPosition);
		// b opens fully within 26 frames, 0.52 s, just over the 0.5 s its speed needs.
		World.Steps(26);
		Assert.True(b.IsOpen.Value && Progress(b) == 1);
	}

	/// <summary>
	/// The rows expect a move when this door is shut and either this transporter is not the default
	/// or the other door is open. In the one row with this door open, the player stays.
	/// </summary>
	[Theory]
	[InlineData(false, false, false, true)]
	[InlineData(false, true, false, false)]
	[InlineData(true, false, false, false)]
	[InlineData(false, true, true, true)]
	public void AirlockMovesAPlayerWhenThisIsShutOrTheOtherOpen(bool thisOpen, bool isDefault, bool otherOpen, bool moved)
	{
		// A bare transform tagged Player, 0.5 from the transporter at x 10 and inside its radius
		// of 2.
		Transform player = At(V(10.5f, 1, 0));
		player.tag = "Player";
		DoorOpener here = Door(V(10, 5, 5)), there = Door(V(30, 5, 5));
		(here.IsOpen.Value, there.IsOpen.Value) = (thisOpen, otherOpen); // as the server set them
		// Exactly one of the pair is default: the x 10 one when isDefault is true, otherwise the x
		// 30 one, which is also turned 90 degrees.
		AirlockTransporter Airlock(float x, DoorOpener door, DoorOpener other) => Make<AirlockTransporter>((g, _) =>
		{
			g.transform.SetPositionAndRotation(V(x, 0, 0), Quaternion.Euler(0, x == 10 ? 0 : 90, 0));
			g.GetComponent<SphereCollider>().radius = 2f;
		}, ("_thisDoor", door), ("_otherDoor", other), ("_isDefault", isDefault == (x == 10)));
		AirlockTransporter from = Airlock(10, here, there), to = Airlock(30, there, here);
		World.Set(from, ("_otherTransport", to));
		World.Set(to, ("_otherTransport", from));
		Engine.Frame();
		// When moved, the offset (0.5, 0, 0) is turned by the 90 degree yaw into (0, 0, -0.5), and
		// the height of 1 is kept.
		World.AssertNear(moved ? V(30, 1, -0.5f) : V(10.5f, 1, 0), player.position); // the offset turned
	}

	static Transform Ship()
	{
		// The interior is networked, with a 10-unit trigger box as the space it checks.
		return Make<MovableInterior>((g, interior) =>
		{
			g.AddComponent<NetworkObject>();
			BoxCollider box = g.AddComponent<BoxCollider>();
			(box.size, box.isTrigger) = (V(10, 10, 10), true);
			World.Set(interior, ("_checkingBox", box));
		}).transform;
	}

	static Transform Body(Vector3 at) => World.Box("Body", at, Vector3.one, g => g.AddComponent<Rigidbody>().useGravity = false).transform;

	[Fact]
	public void InteriorCarriesBodiesInside()
	{
		MakeNetworkManager().StartHost();
		// a starts 20 out, beyond the box's reach of 5; b starts at 2, inside it.
		Transform ship = Ship(), a = Body(V(20, 0, 0)), b = Body(V(2, 0, 0));
		Engine.Frame();
		Assert.True(a.parent == null && b.parent == ship);
		a.position = Vector3.zero;
		b.SetParent(a); // stacked on a
		Engine.Frame();
		// Only a, the top of the stack, is moved under the ship; b stays a's child.
		Assert.True(a.parent == ship && b.parent == a);
		a.position = V(20, 0, 0);
		Engine.Frame();
		// Leaving the box unparents a, but not what rides on it.
		Assert.True(a.parent == null && b.parent == a);
	}

	/// <summary>
	/// In the rows without owner parenting, the body is parented only when a host has started. With
	/// owner parenting, owner 0 is parented without a host, and owner 3 is not parented even with
	/// one.
	/// </summary>
	[Theory]
	[InlineData(false, true, 0ul, true)]
	[InlineData(false, false, 0ul, false)]
	[InlineData(true, true, 3ul, false)]
	[InlineData(true, false, 0ul, true)]
	public void InteriorParentsANetworkedBodyByOwnerOrServer(bool ownerParents, bool host, ulong owner, bool parented)
	{
		NetworkManager manager = MakeNetworkManager();
		if (host)
		{
			manager.StartHost();
		}
		Transform ship = Ship(), body = Body(Vector3.zero);
		NetworkObject networked = body.gameObject.AddComponent<NetworkObject>();
		networked.AllowOwnerToParent = ownerParents;
		networked.ChangeOwnership(owner);
		Engine.Frame();
		Assert.Equal(parented ? ship : null, body.parent);
	}

	/// <summary>A cable of length 4, rigidity 4, from the origin to a socket.</summary>
	static PowerCable Cable()
	{
		// The fragment prefab is cloned when a cable snaps; its gravity is off, so its velocity
		// can be checked directly.
		GameObject fragment = Engine.Prefab(new GameObject("Fragment"));
		fragment.AddComponent<Rigidbody>().useGravity = false;
		// Three line points: the cable's body, a sagging middle and the socket.
		return Make<PowerCable>((g, _) => g.GetComponent<LineRenderer>().positionCount = 3, ("_connectedTo", At(default)),
			("_ropeLength", 4f), ("_rigidity", 4f), ("_disconnectionPrefab", fragment), ("_disconnectForce", 5f));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void CableSagsSnapsOnceAndTriggersTheDrop(bool rpcArrives)
	{
		MakeNetworkManager().StartHost();
		// The drop trigger needs both cables down; spare is the second one.
		PowerCable cable = Cable(), spare = Cable();
		// on starts disabled and off starts enabled; the drop swaps them.
		ConstantRotation on = Make<ConstantRotation>((_, c) => c.enabled = false), off = Make<ConstantRotation>(null);
		CableDropTrigger drop = Make<CableDropTrigger>(null, ("_requiresDrop", new[] { cable, spare }), ("_toEnable", new[] { on }), ("_toDisable", new[] { off }));
		(LineRenderer line, Transform socket) = (cable.GetComponent<LineRenderer>(), Engine.Get<Transform>(cable, "_connectedTo"));
		cable.transform.position = Vector3.up; // the line starts at the body wherever it goes
		foreach ((float x, float sag) in new[] { (2f, -0.7715f), (3f, -0.3858f) }) // less slack, less sag
		{
			socket.position = V(x, 1, 0);
			Engine.Frame();
			// The middle point sits halfway to the socket, lowered by sag.
			World.AssertNear(V(x / 2, 1 + sag, 0), line.GetPosition(1));
			World.AssertNear(Vector3.up, line.GetPosition(0));
			World.AssertNear(socket.position, line.GetPosition(2));
		}
		// 5 apart is past the rope length of 4, so the cable snaps.
		socket.position = V(5, 1, 0);
		Engine.Frame();
		Rigidbody piece = cable.GetComponent<SpringJoint>().connectedBody;
		Assert.True(cable.HasDisconnected);
		// A speed of 5 is _disconnectForce.
		World.AssertNear(V(-5, 0, 0), piece.linearVelocity); // back along the cable
		World.Steps(10);
		World.AssertNear(piece.transform.position, line.GetPosition(2));
		// Only one fragment exists after the ten frames, so the cable snapped once.
		Assert.Single(Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None), r => r.name == "Fragment(Clone)");
		// Only one of the two cables is down, so the trigger has not acted yet.
		Assert.True(drop.enabled && off.enabled && !on.enabled);

		if (rpcArrives) // on a peer whose spare is still attached
		{
			typeof(CableDropTrigger).GetMethod("CablesDroppedRPC", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(drop, null);
		}
		else
		{
			// Otherwise the spare snaps on its own, with its socket moved 9 away.
			Engine.Get<Transform>(spare, "_connectedTo").position = V(0, 0, 9);
		}
		World.Steps(2);
		// Either route leaves the spare down, swaps on and off, and disables the trigger.
		Assert.True(spare.HasDisconnected && !drop.enabled && !off.enabled && on.enabled);
	}

	string SaveFile(string name) => DataPath + "/Saves/" + name + ".dat";

	static Transform Block() => Assert.Single(GameObject.FindGameObjectsWithTag("PlayerBuilt")).transform;

	/// <summary>The block prefab, the handler saving every 60 s and its hidden text.</summary>
	static (GameObject, SandboxSaveLoad, TMP_Text) Sandbox()
	{
		SetStatic(typeof(SandboxSaveLoad), "<Handler>k__BackingField", null);
		GameObject block = Engine.Prefab(new GameObject("Block"));
		block.tag = "PlayerBuilt";
		block.AddComponent<NetworkObject>();
		TMP_Text text = Part<TMP_Text>(null);
		text.color = new Color(1, 1, 1, 0);
		return (block, Make<SandboxSaveLoad>(null, ("_placedPrefab", block), ("_saveInterval", 60f), ("_savingText", text), ("_fadeOutSpeed", 4f)), text);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void SandboxSavesAndLoadsOnTheServer(bool server)
	{
		NetworkManager manager = MakeNetworkManager();
		(GameObject block, SandboxSaveLoad save, TMP_Text text) = Sandbox();
		if (!server) // a client
		{
			// 3010 frames, 60.2 s, pass the 60 s save interval. Off the server, the component ends
			// disabled, no handler is set and no Saves folder appears.
			World.Steps(3010);
			Assert.False(save.enabled || SandboxSaveLoad.Handler != null || Directory.Exists(DataPath + "/Saves"));
			return;
		}
		CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a decimal comma; the base class puts it back
		manager.StartHost();
		// Placed before the host starts; the load replaces it.
		GameObject old = Object.Instantiate(block);
		Engine.Frame();
		// After one frame on the host, the file holds one comma-separated line: position, rotation
		// x y z w, then scale.
		Assert.Equal("0,0,0,0,0,0,1,1,1,1", File.ReadAllText(SaveFile("Sandbox")));
		Transform loaded = Block();
		Assert.True(old == null && loaded.GetComponent<NetworkObject>().IsSpawned);
		Assert.Equal((Vector3.zero, Quaternion.identity, Vector3.one), (loaded.position, loaded.rotation, loaded.localScale));

		loaded.SetPositionAndRotation(V(1, 2, 3), new Quaternion(0, 0.6f, 0, 0.8f));
		loaded.localScale = V(2, 2, 2);
		Object.Instantiate(block, V(4, 5, 6), Quaternion.identity);
		// 2995 frames, 59.9 s, stop just short of the 60 s interval.
		World.Steps(2995);
		Assert.True(World.RunUntil(() => text.color.a > 0.97f, 0.2f)); // "saving" at 60 s
		// Each block is written on its own line, and 0.6 is written with a point even though the
		// culture uses a decimal comma.
		Net.FramesUntil(() => File.ReadAllText(SaveFile("Sandbox")) == "1,2,3,0,0.6,0,0.8,2,2,2\n4,5,6,0,0,0,1,1,1,1\n" && Engine.Get<Task>(save, "_currentSaving").IsCompleted);
		float shown = text.color.a;
		World.Steps(25);
		Assert.Equal(shown / 2, text.color.a, 3); // a quarter a second once written
		save.Load();
		Engine.Frame();
		Assert.Contains(GameObject.FindGameObjectsWithTag("PlayerBuilt"), b => b.transform.rotation == new Quaternion(0, 0.6f, 0, 0.8f));
	}

	[Fact]
	public void SaveMenuListsMarksAndSwitchesSaves()
	{
		MakeNetworkManager().StartHost();
		Directory.CreateDirectory(DataPath + "/Saves");
		// A good first line followed by a second line that is not a block.
		File.WriteAllText(SaveFile("World2"), "5,5,5,0,0,0,1,1,1,1\nbad");
		Sandbox();
		// Each entry shows a save's name and a hidden mark; clicking it calls PickSave.
		GameObject entry = Engine.Prefab(new GameObject("Entry"));
		entry.AddComponent<RectTransform>();
		entry.AddComponent<TMP_Text>();
		TMP_Text mark = Part<TMP_Text>(entry.transform);
		mark.enabled = false;
		SaveLoadOption option = entry.AddComponent<SaveLoadOption>();
		World.Set(option, ("_whileSelected", mark));
		entry.AddComponent<Button>().onClick.AddListener(option.PickSave);
		Engine.Frame();
		SaveLoadButtons menu = Make<SaveLoadButtons>(null, ("_saveEntry", entry));
		Button save = Part<Button>(null), load = Part<Button>(null);
		save.onClick.AddListener(menu.PressSave);
		load.onClick.AddListener(menu.PressLoad);
		Engine.Frame();
		// Sorted by save name, so the order does not depend on how the folder is listed.
		SaveLoadOption[] options = menu.GetComponentsInChildren<SaveLoadOption>().OrderBy(o => o.SaveRepresented).ToArray();
		Assert.Equal(new[] { "Sandbox", "World2" }, options.Select(o => o.GetComponent<TMP_Text>().text));
		// Sandbox, the handler's file so far, starts marked.
		Assert.Equal(new[] { true, false }, options.Select(o => o.IsSelected));

		// Picking World2 moves both the mark and the handler's file name.
		options[1].GetComponent<Button>().OnPointerClick(null);
		Assert.Equal(new[] { false, true }, options.Select(o => o.IsSelected));
		Assert.Equal("World2", SandboxSaveLoad.Handler.FileName);
		Assert.Throws<System.FormatException>(() => load.OnPointerClick(null)); // its second line is no block
		Engine.Frame();
		// The block from the good first line still appears.
		Assert.Equal(V(5, 5, 5), Block().position);
		Block().position = V(7, 7, 7);
		save.OnPointerClick(null);
		// Saving writes only the picked file; the next check shows Sandbox unchanged.
		Net.FramesUntil(() => File.ReadAllText(SaveFile("World2")) == "7,7,7,0,0,0,1,1,1,1\n");
		Assert.Equal("0,0,0,0,0,0,1,1,1,1", File.ReadAllText(SaveFile("Sandbox")));
	}

	[Fact]
	public void AmbientMotionAndIntangibles()
	{
		Transform fan = Make<ConstantRotation>(null, ("_rotateSpeed", 90f), ("_rotateAxis", Vector3.up)).transform;
		Transform buoy = Make<SineBobbing>(null, ("_bobSpeed", Mathf.PI), ("_bobOffset", Vector3.up)).transform;
		Transform end = At(V(0, 0, 4));
		// Three segments between the origin and the end at z 4, with a segment scalar of 0.5.
		Transform[] wire = { At(V(0, 0, 1)), At(V(0, 0, 2)), At(V(0, 0, 3)) };
		Make<WireConformity>(null, ("_wireEnd", end), ("_wireSegments", wire), ("_segmentScalar", 0.5f));
		BoxCollider ghost = World.Box("Ghost", V(9, 0, 0), Vector3.one, g =>
		{
			// Renderer and collider both start off and are expected back on once _timeTillTangible
			// has passed.
			g.AddComponent<MeshRenderer>().enabled = g.GetComponent<BoxCollider>().enabled = false;
			Add<IntangiblePeriod>(g, ("_timeTillTangible", 0.5f));
		});
		foreach (bool solid in new[] { false, true }) // at 0.4 s, then 0.5 s
		{
			World.Steps(solid ? 5 : 20);
			// CheckSphere finds the ghost only once its collider is enabled.
			Assert.Equal((solid, solid), (ghost.GetComponent<MeshRenderer>().enabled, Physics.CheckSphere(ghost.transform.position, 0.1f)));
		}
		Assert.Equal(1.5f, buoy.position.y, 3); // 1 + sin(0.5 pi) / 2
		World.Steps(50);
		// At 1.5 s: 1 + sin(1.5 pi) / 2 = 0.5.
		Assert.Equal(0.5f, buoy.position.y, 3);
		Assert.True(Quaternion.Angle(Quaternion.Euler(0, 135, 0), fan.localRotation) < 0.1f); // 90 a second for 1.5 s
		end.position = V(1, 0, 4);
		Engine.Frame();
		Assert.Equal(new[] { 0.25f, 0.5f, 1f }, wire.Select(t => t.localPosition.x));
	}

	[Fact]
	public void GrindAndWinchSoundsFollowSpeed()
	{
		World.Box("Rail", Vector3.zero, V(40, 1, 1));
		(string, object)[] curve = { ("_deltaVolumeMinimum", 1f), ("_deltaVolumeDivisor", 4f), ("_deltaPitchMaxMin", new Vector2(1.5f, 0.5f)), ("_deltaPitchSlope", 2f), ("_deltaPitchCenter", 0f) };
		AudioSource grind = null;
		// A gravity-free body on the Player layer, touching the rail and moving 3 along it.
		Rigidbody skid = World.Box("Skid", V(0, 1.2f, 0), Vector3.one, g =>
		{
			g.layer = LayerMask.NameToLayer("Player");
			(g.AddComponent<Rigidbody>().useGravity, g.AddComponent<CapsuleCollider>().height) = (false, 2f);
			grind = Part<AudioSource>(g.transform);
			World.Set(Add<GrindSound>(grind.gameObject, curve), ("_radiusLeniency", 0.2f), ("_volumeFalloffSpeed", 4f));
		}).GetComponent<Rigidbody>();
		Transform hook = At(default);
		AudioSource reel = Make<WinchSound>((_, w) => World.Set(w, ("_winchEnd", hook), ("_volumeSpeed", 0.5f), ("_pitchSpeed", 0.5f)), curve).GetComponent<AudioSource>();
		(grind.volume, reel.volume, skid.linearVelocity) = (0, 0, V(3, 0, 0));
		Engine.Frame();
		Assert.Equal(0.5f, grind.volume); // (3 - 1) / 4
		skid.transform.position = V(0, 9, 0);
		World.Steps(50);
		Assert.Equal(0.125f, grind.volume, 3); // a quarter after a second away

		foreach ((float speed, float pitch) in new[] { (-2f, 0.7f), (2f, 1.3f) }) // paying out, then reeling in
		{
			for (int i = 0; i < 20; i++)
			{
				// 0.02 × speed per 0.02 s frame comes to speed units a second.
				hook.localPosition += V(0, 0.02f * speed, 0);
				Engine.Frame();
			}
			// In both directions the volume is (2 - 1) / 4 = 0.25; only the pitch tells the
			// direction.
			Assert.Equal((0.25f, pitch), (reel.volume, reel.pitch), Near);
		}
		World.Steps(20);
		// With the hook still for 20 frames, the source ends disabled.
		Assert.False(reel.enabled);
	}

	[Fact]
	public void FlowDripAndStartSounds()
	{
		// 1/32 s frames put a 0.125 s drip interval on every fourth frame.
		Engine.FrameTime = 1 / 32f;
		Make<Camera>((g, _) => g.tag = "MainCamera");
		// All five pipes are tagged Flowing; the flow sound starts far off at x 100.
		Transform[] pipes = new[] { 50, 40, 30, 20, 3 }.Select(x => At(V(x, 0, 0))).ToArray();
		System.Array.ForEach(pipes, p => p.tag = "Flowing");
		Transform flow = Make<PipeFlowSound>((g, _) => g.transform.position = V(100, 0, 0), ("_processPerFrame", 2)).transform;
		foreach (int nearest in new[] { 2, 4, 4 }) // two more pipes a frame
		{
			Engine.Frame();
			Assert.Equal(pipes[nearest].position, flow.position);
		}

		AudioClip[] clips = { World.Clip("a"), World.Clip("b") };
		// The drop clip is 441 samples, 0.01 s, shorter than a frame, so it shows as playing only
		// on the frame of each drip.
		DripSound leak = Make<DripSound>(null, ("_dripInterval", 0.125f), ("_dripClips", new[] { AudioClip.Create("drop", 441, 1, 44100, false) }));
		(ParticleSystem particles, AudioSource drip) = (leak.GetComponent<ParticleSystem>(), leak.GetComponent<AudioSource>());
		AudioSource hum = Make<RandomInitialPitch>(null, ("_pitchMinMax", new Vector2(0.5f, 0.8f))).GetComponent<AudioSource>();
		AudioSource creak = Make<RandomInitialSound>(null, ("_randomClips", clips)).GetComponent<AudioSource>();
		string Drips(int frames) => string.Concat(Enumerable.Range(0, frames).Select(_ =>
		{
			Engine.Frame();
			// The drip source must be enabled exactly while the particles emit.
			Assert.Equal(particles.isEmitting, drip.enabled);
			return drip.isPlaying ? "x" : "-";
		}));
		particles.Play();
		Assert.Equal("---x---x---x", Drips(12)); // every 0.125 s
		// The pitch is drawn once within 0.5 to 0.8, after which the component is disabled.
		Assert.True(hum.pitch >= 0.5f && hum.pitch <= 0.8f && !hum.GetComponent<RandomInitialPitch>().enabled);
		Assert.True(clips.Contains(creak.clip) && creak.isPlaying);
		particles.Stop();
		Assert.Equal("--", Drips(2));
	}
}
