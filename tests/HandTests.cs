/*
 * Exercises the grabbing hands: each test spawns box items ahead of the local player, drives the
 * rig's grab, use, pocket, switch and look actions, and steps the engine. It then checks
 * parenting, layers, gestures, joint settings, ignored collisions, sounds and spawned clones,
 * reading private fields through Engine.Get and non-public methods through reflection. Items must
 * start for a frame before a grab finds them, so most tests call Steps(1) before grabbing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using TMPro;

using Unity.Netcode;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.UI;

using Xunit;

using static World;

using Gesture = GestureTarget.Gesture;

// The local player on a floor (its camera at Ahead(0) looking along +z; hands held up as joints would), items ahead.
public class HandTests : StandInTest
{
  /// <summary>
  /// xUnit builds a fresh class instance for each test, so each test gets its own rig on a fresh
  /// floor.
  /// </summary>
  private readonly PlayerRig rig;

  public HandTests()
  {
    Floor();
    rig = PlayerBuilder.SpawnLocal(Vector3.up, r =>
    {
      OnPlayerLayer(r);
      // With gravity off, the hands stay up where the tests aim them.
      r.LeftHand.GetComponent<Rigidbody>().useGravity = r.RightHand.GetComponent<Rigidbody>().useGravity = false;
    });
  }

  /// <summary>
  /// Ahead(0) is the camera; Ahead(z) is a point z along +z at camera height 1.9.
  /// </summary>
  private static Vector3 Ahead(float z) => new Vector3(0, 1.9f, z);

  // A spawned 0.4 box item, grabbed upright; it starts next frame.
  private static T Item<T>(Vector3 at, params (string, object)[] fields) where T : Component
  {
    // Engine.Build adds the item's collider and NetworkObject before the item component, and the
    // item only starts next frame.
    return Engine.Build(typeof(T).Name, g =>
    {
      g.transform.position = at;
      g.AddComponent<BoxCollider>().size = Vector3.one * 0.4f;
      g.AddComponent<NetworkObject>().Spawn();
      T item = g.AddComponent<T>();
      // Config grabbables default to an identity grip; Set runs after this, so a field given by
      // the caller wins.
      if (item is ConfigGrabbable or PhysicsConfigGrabbable) Engine.Set(item, "_configRotation", Quaternion.identity);
      Set(item, fields);
    }).GetComponent<T>();
  }

  /// <summary>
  /// A full press and release within one call.
  /// </summary>
  private static void Click(InputAction action)
  {
    action.Perform();
    action.Cancel();
  }

  private static float Angle(Quaternion expected, Transform actual) => Quaternion.Angle(expected, actual.localRotation);

  /// <summary>
  /// Zero when the hand's north finger is bent by exactly angle.
  /// </summary>
  private static float North(GrabHand hand, float angle) => Angle(Quaternion.Euler(0, 90, -angle), Engine.Get<Transform>(hand.GetComponent<BigFingers>(), "_northFinger"));

  /// <summary>
  /// Finds the single instantiated copy by name; Single throws if none or more than one exist.
  /// </summary>
  private static Transform Clone(string prefab) => UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.InstanceID).Single(t => t.name == prefab + "(Clone)");

  /// <summary>
  /// Physics.IsIgnored is non-public, so it is called through reflection.
  /// </summary>
  private static bool Ignored(Collider a, Collider b) => (bool)typeof(Physics).GetMethod("IsIgnored", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { a, b });

  private static string Shown(ControlsIndicators hints) => Engine.Get<TextTransition>(hints, "_leftIndicator").Current;

  private static Gesture Pose(GrabHand hand) => hand.GestureSystem.CurrentGesture;

  private static bool Forced(GrabHand hand) => Engine.Get<bool>(hand.GetComponent<BigFingers>(), "_forcedRotation");

  [Fact]
  public void GrabTakesAnotherHandTakesOverReleaseDrops()
  {
    // The item is held 1 behind the hand in the hand's space, turned 90 about z, with every finger
    // at 10.
    TrackingGrabbable item = Item<TrackingGrabbable>(Ahead(1.5f), ("_configAnchor", Vector3.back), ("_configRotation", Quaternion.Euler(0, 0, 90)), ("_configFingers", Vector4.one * 10));
    GameObject part = Child(item.transform, "Part", Vector3.zero).gameObject;
    Collider player = rig.Root.GetComponent<Collider>(), box = item.GetComponent<Collider>();
    Rigidbody body = item.GetComponent<Rigidbody>();
    Steps(1);
    // Recorded to show that grabbing moved the hand to the grip, not the item to the hand.
    Vector3 at = item.transform.position;
    rig.LeftGrab.Perform();
    // While held, the item's children move to the Player layer.
    Assert.True(item.GrabbedBy == rig.LeftHand && item.HasBeenGrabbed && part.layer == LayerMask.NameToLayer("Player") && item.transform.parent == rig.LeftHand.transform);
    AssertNear(Vector3.back, item.transform.localPosition);
    AssertNear(at, item.transform.position); // the hand went to the grip
    // A held item is kinematic without gravity, and its collisions with the player are ignored.
    Assert.True(Angle(Quaternion.Euler(0, 0, 90), item.transform) < 0.1f && North(rig.LeftHand, 10) < 0.1f && Pose(rig.LeftHand) == Gesture.Hold && body.isKinematic && !body.useGravity && Ignored(player, box));

    // Calls the private SyncGrabRPC as a server message would, saying the right hand holds the
    // item; the left hand lets go and the part shows the OtherPlayer layer.
    typeof(GrabHand).GetMethod("SyncGrabRPC", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(rig.RightHand, new object[] { (NetworkBehaviourReference)item }); // the server: the right hand has it
    Assert.True(!rig.LeftHand.IsGrabbed && Pose(rig.LeftHand) == Gesture.Default && item.transform.parent == rig.RightHand.transform && part.layer == LayerMask.NameToLayer("OtherPlayer"));
    Click(rig.RightGrab);
    // Releasing returns the part to layer 0 and unparents the item.
    Assert.True(item.GrabbedBy == null && !rig.RightHand.IsGrabbed && part.layer == 0 && item.transform.parent == null && Pose(rig.RightHand) == Gesture.Default);
    Assert.True(!body.isKinematic && body.useGravity && !Ignored(player, box) && !Forced(rig.RightHand));
    // After falling for 30 steps the item is out of reach, so grabbing leaves the hand reaching.
    Steps(30); // it falls: nothing to take
    rig.RightGrab.Perform();
    Assert.Equal(Gesture.Reach, Pose(rig.RightHand));
  }

  [Fact]
  public void GesturesPoseTheHandALockedHandFollowsItsTarget()
  {
    SpringJoint joint = rig.LeftGesture.GetComponent<SpringJoint>();
    rig.LeftGesture.CurrentGesture = Gesture.Aim; // pose 5: z 1, fingers 50
    AssertNear(new Vector3(-0.5f, 0, 1), rig.LeftGesture.transform.localPosition);
    // Within 100 steps the hand's north finger reaches the pose's 50 to within 2.
    Steps(100);
    Assert.InRange(North(rig.LeftHand, 50), 0f, 2f);

    ConfigGrabbable lever = Item<ConfigGrabbable>(Ahead(1.5f), ("_configAnchor", Vector3.back), ("_configFingers", Vector4.one * 5));
    Steps(1);
    rig.LeftGrab.Perform();
    LockOnHand lockOn = rig.LeftHand.GetComponent<LockOnHand>();
    Behaviour returner = rig.LeftHand.GetComponent<HandReturn>();
    Collider hand = rig.LeftHand.GetComponent<Collider>(), box = lever.GetComponent<Collider>();
    // Locking ignores the lever's collider, disables HandReturn and zeroes the joint's spring and
    // damper so nothing pulls the hand back toward the gesture.
    Assert.True(lockOn.IsLocked && Ignored(hand, box) && !returner.enabled && joint.spring == 0 && joint.damper == 0);
    // With the lever 1 behind the hand, the hand follows to the lever's position plus forward.
    lever.transform.position += Vector3.right;
    Steps(10);
    AssertNear(lever.transform.position + Vector3.forward, rig.LeftHand.transform.position);
    Assert.InRange(North(rig.LeftHand, 5), 0f, 0.1f);

    Click(rig.LeftGrab);
    // Release restores the spring to 100 and the damper to 10.
    Assert.True(!lockOn.IsLocked && !Ignored(hand, box) && returner.enabled && joint.spring == 100 && joint.damper == 10);
  }

  [Theory]
  [InlineData(1)]
  [InlineData(2)] // a composite: a part per mesh
  public void AimedGrabbablesGetACopyAndPlayersANametag(int meshes)
  {
    // The highlight view stands at (10, 0, 0) facing +x, with a grab distance of 3.
    Material glow = new Material();
    GrabHighlight highlight = Engine.Build("Highlight", g =>
    {
      g.transform.SetPositionAndRotation(new Vector3(10, 0, 0), Quaternion.Euler(0, 90, 0));
      Set(g.AddComponent<GrabHighlight>(), ("_grabDistance", 3f), ("_highlightMaterial", glow));
    }).GetComponent<GrabHighlight>();
    // Palette slot 1 is green, the colour the nametag is expected to take.
    SetStatic(typeof(IdentityManager), "<PalettePrimary>k__BackingField", (ReadOnlyArray<Color>)new[] { Color.red, Color.green });
    // A 2-unit box along +x that carries a PlayerIdentity, the player the nametag names.
    Box("Other", new Vector3(3, 1, 0), Vector3.one * 2, g => Engine.Set(g.AddComponent<PlayerIdentity>(), "PaletteID", 1));
    TMP_Text tag = Engine.Build("Nametag", g => Engine.Set(g.AddComponent<NametagHighlight>(), "_sightRange", 5f)).GetComponent<TMP_Text>();
    TrackingGrabbable item = Item<TrackingGrabbable>(Ahead(1.5f));
    // The copy has to follow this scale along with the meshes.
    item.transform.localScale = Vector3.one * 2;
    for (int i = 0; i < meshes; i++)
    {
      // Each mesh has two submeshes, so the copy carries 2·meshes glow materials.
      Child(item.transform, "Mesh", Vector3.up * i).gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { subMeshCount = 2 };
    }
    // An inactive child with a mesh gets no part in the copy.
    GameObject hidden = Child(item.transform, "Hidden", Vector3.up).gameObject;
    hidden.AddComponent<MeshFilter>().sharedMesh = new Mesh();
    hidden.SetActive(false);
    Steps(1);
    Transform copy = Engine.Get<Transform>(highlight, "_highlightObject");
    Assert.Equal(LayerMask.NameToLayer("Highlight"), copy.gameObject.layer);
    Assert.Equal(Enumerable.Repeat(glow, 2 * meshes), copy.GetComponentsInChildren<MeshRenderer>().SelectMany(r => r.sharedMaterials));
    // A single mesh leaves the copy without child parts; two meshes give children at zero and up.
    Assert.Equal(new[] { Vector3.zero, Vector3.up }.Take(meshes > 1 ? 2 : 0), copy.Cast<Transform>().Select(t => t.localPosition));
    Vector3 seen = item.transform.position - Ahead(0);
    // The copy sits in front of the highlight as the item sits in front of the camera: seen is (0,
    // 0, 1.5), and facing +x that lands at (11.5, 0, 0).
    AssertNear(new Vector3(10 + seen.z, seen.y, 0), copy.position);
    hidden.SetActive(true); // shown while aimed at: no part of its own, and no fault
    Steps(1);
    Assert.Empty(Engine.Exceptions);

    rig.LookDelta.Perform(new Vector2(900, 0)); // to +x, at the other player
    Steps(2);
    // Looking away destroys the copy, which Unity then compares equal to null.
    Assert.True(copy == null);
    Assert.Equal(("Other", Color.green), (tag.text, tag.color));
  }

  [Fact]
  public void PocketStoresTakesBackAndSwingingPockets()
  {
    ControlsIndicators hints = Hud.Make().Indicators;
    // While something is pocketed this shows the "pockets" hint on the left indicator.
    Engine.Build("Hint", g => Set(g.AddComponent<IndicatorPocketing>(), ("_toIndicate", hints), ("_indicate", UiKit.Hints("pockets"))));
    (string, object)[] pose = { ("_configAnchor", Vector3.forward * 0.85f), ("_configPocketAnchor", Vector3.up), ("_configPocketRotation", Quaternion.Euler(90, 0, 0)), ("_configPocketFingers", Vector3.forward * 30) };
    TrackingGrabbable first = Item<TrackingGrabbable>(Ahead(1.5f), pose), second = Item<TrackingGrabbable>(Ahead(2), pose);
    ConfigGrabbable lever = Item<ConfigGrabbable>(Ahead(2.5f));
    // The hider stops the item's particles while it is pocketed; they start again when it is taken
    // back.
    ParticleSystem sparks = first.gameObject.AddComponent<PocketParticleHider>().GetComponent<ParticleSystem>();
    sparks.Play();
    Steps(1);
    rig.LeftGrab.Perform();
    Steps(1);
    // The held item goes into the left pocket's first child and the hand empties.
    rig.LeftPocketInput.Perform();
    Transform pocket = rig.LeftPocket.transform.GetChild(0);
    Assert.True(first.transform.parent == pocket && first.IsPocketed && !first.CanBeGrabbed && !rig.LeftHand.IsGrabbed && Pose(rig.LeftHand) == Gesture.Default);
    AssertNear(Vector3.up, first.transform.localPosition);
    // Summing the two angles checks the item's turn and the thumb's pose in one assertion.
    Assert.True(Angle(Quaternion.Euler(90, 0, 0), first.transform) + Angle(Quaternion.Euler(0, -30, 180), Engine.Get<Transform>(rig.LeftPocket, "_thumb")) < 0.1f);
    Steps(1);
    // After a frame the particles stop and the hint is empty.
    Assert.True(!sparks.isPlaying && Shown(hints) == "");

    // A click grabs the second item, the nearer one now that the first is pocketed.
    Click(rig.LeftGrab);
    rig.LeftPocketInput.Perform(); // the left pocket is full
    Assert.True(second.transform.parent == rig.RightPocket.transform.GetChild(0) && Shown(hints) == "pockets"); // a store after a store
    rig.LeftPocketInput.Perform(); // an empty hand takes it back, where it sits in the pocket
    Assert.True(first.GrabbedBy == rig.LeftHand && first.transform.parent == rig.LeftHand.transform && !first.IsPocketed);
    // Taken back, the item stays where it sat in the pocket instead of jumping into the hand's
    // grip.
    AssertNear(pocket.TransformPoint(Vector3.up), first.transform.position);
    Steps(1);
    Assert.True(sparks.isPlaying);

    // The right hand takes the lever so the switch can show that it is let go.
    rig.RightGrab.Perform();
    rig.Switch.Perform(); // swinging: pocketed, and the lever let go
    Assert.True(first.IsPocketed && first.transform.parent == pocket && lever.GrabbedBy == null && !rig.RightHand.IsGrabbed);
    // Switching back returns the pocketed item to the left hand in the Hold gesture, still at its
    // pocket spot.
    rig.Switch.Perform();
    Assert.True(!first.IsPocketed && first.transform.parent == rig.LeftHand.transform && Pose(rig.LeftHand) == Gesture.Hold);
    AssertNear(pocket.TransformPoint(Vector3.up), first.transform.position);
  }

  [Theory]
  [InlineData(0, 0, 0)] // locked in the world
  [InlineData(1, 1, 0)] // relative to the NetworkObject above
  [InlineData(2, 1, 1)] // a GrappleRelative above wins
  public void SwingingGrabLocksOnTheAimedSurfaceUntilReleased(int relative, float x, float z)
  {
    // Clang is expected as a one-shot and attach as the hand source's clip.
    AudioClip clang = Clip("clang"), attach = Clip("attach");
    Set(rig.LeftHand.gameObject.AddComponent<GrappleSound>(), ("_clangClips", new[] { clang }), ("_attachClips", new[] { attach }));
    BoxCollider wall = null;
    // The cases differ only in what the wall is under: nothing (0), a NetworkObject on the ship
    // (1), or also a GrappleRelative on the wall itself (2).
    GameObject ship = Engine.Build("Ship", g =>
    {
      if (relative > 0) g.AddComponent<NetworkObject>();
      wall = Box("Wall", new Vector3(0, 2, 10), new Vector3(10, 10, 1), w => { if (relative > 1) w.AddComponent<GrappleRelative>(); });
      wall.transform.SetParent(g.transform);
    });
    GrappleHand grapple = rig.Components.LeftGrapple;
    SpringJoint joint = grapple.GetComponent<SpringJoint>();
    LockOnHand lockOn = grapple.GetComponent<LockOnHand>();
    AudioSource sound = rig.LeftHand.GetComponent<AudioSource>();
    Steps(1);
    // The grapple stays disabled until the player swings.
    Assert.False(grapple.enabled);

    rig.Switch.Perform();
    rig.LeftGrab.Perform();
    Assert.Equal(Gesture.GrappleReach, Pose(rig.LeftHand));
    Steps(1);
    // Latched: locked on, the gesture system off, and the north finger at 90.
    Assert.True(grapple.IsGrappled && lockOn.IsLocked && !rig.LeftGesture.enabled && North(rig.LeftHand, 90) < 0.1f);
    Vector3 at = rig.LeftHand.transform.position;
    Assert.Equal((0f, 9.4f, 50f, 5f), (at.x, at.z, joint.spring, joint.damper)); // 0.1 off the wall
    // The ship moves +x and the wall +z; the hand follows neither, only the ship, or both,
    // matching x and z of the case.
    ship.transform.position += Vector3.right;
    wall.transform.position += Vector3.forward;
    Steps(1);
    Vector3 moved = rig.LeftHand.transform.position - at; // the swinging player falls a bit
    // Rounded to hundredths so that the small fall of the swinging player drops out.
    Assert.Equal((x, z), (Mathf.Round(moved.x * 100) / 100, Mathf.Round(moved.z * 100) / 100));
    Assert.Equal(new[] { clang }, AudioSource.OneShots);
    Assert.True(sound.clip == attach && sound.isPlaying);

    // Cancelling the grab releases everything the latch set up.
    rig.LeftGrab.Cancel();
    Assert.False(grapple.IsGrappled || lockOn.IsLocked || Forced(rig.LeftHand) || joint.spring + joint.damper > 0);
  }

  [Fact]
  public void GrappleIconAimsGrows()
  {
    // A 1000 by 500 canvas, so its centre sits at x = 500.
    Image c = UiKit.Make("X", UiKit.Make("UI", null, g => g.AddComponent<Canvas>(), 1000, 500).transform, g => g.AddComponent<Image>()).GetComponent<Image>();
    Transform o = UiKit.Make("O", c.transform, g => Set(g.AddComponent<GrappleHighlight>(), ("_shrinkSpeed", 10f), ("_targetColor", Color.green), ("_grappleDistance", 5f), ("_grappleRadius", .5f))).transform;
    // A small target slightly right of the line of sight, within the 5 grapple distance.
    Box("T", new Vector3(.3f, 1.9f, 4), Vector3.one / 2);
    Steps(50);
    rig.Switch.Perform();
    Steps(1);
    // Once swinging, the icon moves right of centre toward the target and turns green.
    Assert.True(c.rectTransform.anchoredPosition.x > 505 && c.color == Color.green);
    rig.LookDelta.Perform(new Vector2(900, 0));
    Steps(49);
    // Looking away shrinks the icon and drops the target colour.
    Assert.True(Mathf.Abs(o.localScale.x - .91f) < .01f && c.color == default);
  }

  [Fact]
  public void BlockPlacedSmashedDeleted()
  {
    // The placed prefab's tag is PlayerBuilt; the smasher changes it to Removable.
    GameObject p = Engine.Prefab(new GameObject("B", typeof(NetworkObject), typeof(BoxCollider)));
    p.tag = "PlayerBuilt";
    // The right hand takes the placer at 1.5 and the left the deleter at 2.
    Item<DebugPlacer>(Ahead(1.5f), ("_placementPrefab", Engine.Prefab(new GameObject())), ("_placedPrefab", p));
    Item<DebugDeleter>(Ahead(2));
    Box("W", new Vector3(0, 2, 5.5f), new Vector3(9, 9, 1));
    Steps(1);
    rig.RightGrab.Perform();
    rig.LeftGrab.Perform();
    // Three uses, each after a move or a look, lead to a single placed block.
    Click(rig.RightUse);
    rig.Root.transform.position = new Vector3(1, 1, 0);
    rig.LookDelta.Perform(new Vector2(0, 100));
    Steps(1);
    Click(rig.RightUse);
    rig.Root.transform.position = new Vector3(-1, 1, 0);
    rig.LookDelta.Perform(new Vector2(900, 0));
    Steps(1);
    Click(rig.RightUse);
    Transform b = Clone("B");
    AssertNear(new Vector3(.5f, 2.3408f, 2.5f), b.position);
    // The smash hitbox is a trigger over the block, turned 90 to show that a turned smasher still
    // reaches it.
    BoxCollider smasher = Box("S", new Vector3(.5f, 2, 2.5f), Vector3.one * 2, g => Set(g.AddComponent<BlockSmasher>(), ("_smashHitbox", g.GetComponent<BoxCollider>())));
    smasher.isTrigger = true;
    smasher.transform.rotation = Quaternion.Euler(0, 90, 0); // turned, it still smashes what it holds
    Steps(1);
    // Smashed blocks become Removable and gain a Rigidbody.
    Assert.True(b.CompareTag("Removable") && b.GetComponent<Rigidbody>());
    rig.Root.transform.position = new Vector3(-1, 1, 1);
    // The deleter's use then destroys the smashed block.
    Click(rig.LeftUse);
    Steps(1);
    Assert.True(b == null);
  }

  [Fact]
  public void WrenchWhacksAStuckItemLooseAndCubeSpawnsCopies()
  {
    TaskWrench wrench = Item<TaskWrench>(Ahead(1.5f), ("_whackForce", 100f));
    DislodgeGrabbable stuck = Item<DislodgeGrabbable>(Ahead(2.5f));
    // A kinematic stuck item refuses grabs until the wrench knocks it loose.
    stuck.GetComponent<Rigidbody>().isKinematic = true;
    Steps(1);
    rig.RightGrab.Perform();
    rig.LeftGrab.Perform(); // the stuck item can't be grabbed yet
    Assert.True(stuck.GrabbedBy == null && Pose(rig.LeftHand) == Gesture.Reach);
    rig.LeftGrab.Cancel();
    rig.RightUse.Perform();
    // Whacking poses the hand in Aim.
    Assert.True(wrench.IsWhacking && Pose(rig.RightHand) == Gesture.Aim);
    Steps(1);
    Assert.Equal(2f, rig.RightHand.GetComponent<Rigidbody>().linearVelocity.z, 3);
    // The whack frees the item within 0.5 s and plays its particles.
    Assert.True(RunUntil(() => stuck.CanBeGrabbed, 0.5f) && stuck.GetComponent<ParticleSystem>().isPlaying);
    rig.RightUse.Cancel();
    // Releasing use restores Hold while the whack runs to its end.
    Assert.Equal(Gesture.Hold, Pose(rig.RightHand));
    Assert.True(RunUntil(() => !wrench.IsWhacking, 1f));

    // The copy keeps the same prefab reference, so a copy can spawn further copies.
    GameObject prefab = Engine.Prefab(new GameObject("Cube", typeof(NetworkObject), typeof(PickupCube)));
    PickupCube cube = Item<PickupCube>(Ahead(1), ("_spawned", prefab));
    Steps(1);
    rig.LeftGrab.Perform();
    rig.LeftUse.Perform();
    // While use is held the hand shows Reach.
    Assert.Equal(Gesture.Reach, Pose(rig.LeftHand));
    rig.LeftUse.Cancel();
    PickupCube copy = Clone("Cube").GetComponent<PickupCube>();
    // The copy is spawned on the network at the cube's own position.
    Assert.True(copy.NetworkObject.IsSpawned && copy.transform.position == cube.transform.position && Engine.Get<GameObject>(copy, "_spawned") == prefab);
  }

  [Theory]
  [InlineData(true)]
  [InlineData(false)]
  public void OilPoursTapeGoesOnTheAimedPointOrSurface(bool point)
  {
    TaskTape tape = Item<TaskTape>(Ahead(1.5f), ("_tapePrefab", Engine.Prefab(new GameObject("Tape", typeof(NetworkObject)))), ("_tapeClips", new[] { Clip("rip") }));
    Engine.Set(tape, "_tapeAudio", tape.GetComponent<AudioSource>());
    // The wall's near face is at z = 5.
    Box("Wall", new Vector3(0, 2, 5.5f), new Vector3(10, 10, 1));
    TaskOilCan can = Item<TaskOilCan>(Ahead(1));
    ParticleSystem oil = can.gameObject.AddComponent<ParticleSystem>();
    Set(can, ("_pourParticles", oil));
    // At 4.5 the leak stands in front of the wall and is aimed at; at 9 it is behind the wall and
    // the wall is hit instead.
    PipeLeakTapePoint leak = Item<PipeLeakTapePoint>(Ahead(point ? 4.5f : 9));
    leak.transform.rotation = Quaternion.Euler(0, 30, 0);
    Set(leak, ("_flowParticles", leak.gameObject.AddComponent<ParticleSystem>()), ("_dripParticles", leak.GetComponent<ParticleSystem>()));
    Steps(1);
    rig.RightGrab.Perform();
    rig.LeftGrab.Perform();
    rig.RightUse.Perform();
    Assert.True(oil.isPlaying);
    rig.RightUse.Cancel();
    Click(rig.LeftUse);
    Assert.False(oil.isPlaying);
    // Tape goes onto the leak's point, or onto the wall just short of its face at 4.99.
    AssertNear(Ahead(point ? 4.5f : 4.99f), Clone("Tape").position);
    // On the leak the tape is turned 180 from the leak's 30 to 210; on the wall it keeps identity.
    Assert.InRange(Quaternion.Angle(Quaternion.Euler(0, point ? 210 : 0, 0), Clone("Tape").rotation), 0f, 0.1f);
    // Only a taped leak turns off its collider.
    Assert.Equal(point, leak.HasBeenTaped && !leak.GetComponent<Collider>().enabled);
  }

  [Fact]
  public void FlippablesToggleOpenablesOpenButtonsPress()
  {
    ControlsIndicators hints = Hud.Make().Indicators;
    List<bool> sent = new List<bool>();
    UnityEvent<bool> flipped = new UnityEvent<bool>();
    flipped.AddListener(sent.Add);
    Quaternion open = Quaternion.Euler(0, 0, 90);
    // The right hand takes the door at 1.5 and the left the lever at 2.
    OpenableGrabbable door = Item<IndicatingOpenableGrabbable>(Ahead(1.5f), ("_rotateSpeed", 10f), ("_openRotation", open), ("_toIndicate", hints), ("_openedIndication", UiKit.Hints("opened")));
    FlippableGrabbable lever = Item<IndicatingFlippableGrabbable>(Ahead(2), ("_rotateSpeed", 10f), ("_openRotation", open), ("_toTrigger", flipped), ("_toIndicate", hints), ("_grabIndication", UiKit.Hints("flip")), ("_flipIndication", UiKit.Hints("flipped")));
    ItemReplaceTask task = Engine.Build("Task", g => g.AddComponent<ItemReplaceTask>().enabled = false).GetComponent<ItemReplaceTask>();
    ProblemButton button = Item<ProblemButton>(new Vector3(1.5f, 1.9f, 0), ("_pressDistance", 0.1f), ("_pressSpeed", 10f), ("_problemCaused", task));
    button.transform.SetParent(new GameObject("Mount").transform);
    Steps(1);
    rig.RightGrab.Perform();
    Assert.Equal("opened", Shown(hints));
    rig.LeftGrab.Perform();
    Assert.Equal("flip", Shown(hints));
    // Each use flips the lever and sends its new state: true, false, true.
    for (int i = 0; i < 3; i++) Click(rig.LeftUse);
    Assert.True(sent.SequenceEqual(new[] { true, false, true }) && Shown(hints) == "flipped");
    // At rotate speed 10, 150 steps are enough for both to reach open.
    Steps(150);
    Assert.True(Angle(open, door.transform) < 0.5f && Angle(open, lever.transform) < 0.5f);
    Click(rig.RightGrab);
    Click(rig.LeftGrab);
    Assert.Null(Shown(hints)); // dropped flipped: the flip hint goes
    Steps(150);
    // Released, the door closes back to identity while the lever keeps its open state.
    Assert.True(Angle(Quaternion.identity, door.transform) < 0.5f && Angle(open, lever.transform) < 0.5f);

    rig.LookDelta.Perform(new Vector2(900, 0)); // to the button
    Steps(1);
    rig.RightGrab.Perform();
    // Pressing the button enables the task it causes.
    Assert.True(task.enabled);
    Steps(150);
    // The press moves the button down by its 0.1 press distance.
    AssertNear(new Vector3(1.5f, 1.8f, 0), button.transform.position);
    button.transform.parent.position = Vector3.forward; // the mount moves: the button stays on it
    Steps(150);
    // The pressed button stays on the mount and keeps its 0.1 depth.
    AssertNear(new Vector3(1.5f, 1.8f, 1), button.transform.position);
  }

  [Theory]
  [InlineData(false, 0ul, 45f)]
  [InlineData(true, 7ul, 0f)] // turns back; the root is another's
  public void ForceTurnerTurnsAndGivesItsYawToTheRootsOwner(bool left, ulong owner, float rootYaw)
  {
    GameObject turret = Engine.Build("Turret", g => g.AddComponent<NetworkObject>().Spawn());
    // Owner 0 is the id that the station test expects the local player to take, so 7 belongs to
    // another client.
    turret.GetComponent<NetworkObject>().ChangeOwnership(owner);
    Item<ForceTurner>(Ahead(1.5f), ("_turnSpeed", 90f)).transform.SetParent(turret.transform);
    Steps(1);
    (left ? rig.LeftGrab : rig.RightGrab).Perform();
    InputAction use = left ? rig.LeftUse : rig.RightUse;
    use.Perform();
    Steps(25);
    use.Cancel();
    // Right use turns the turner +45 and left use -45, read as 315.
    Assert.Equal(left ? 315f : 45f, turret.transform.GetChild(0).localRotation.eulerAngles.y, 1);
    // The turret root takes the yaw only when owned by client 0; with owner 7 it stays at 0.
    Assert.Equal(rootYaw, turret.transform.rotation.eulerAngles.y, 1);
  }

  [Fact]
  public void BothGripsHandInputToTheStationUntilReturn()
  {
    InputAction punch = new InputAction(), steer = new InputAction(), back = new InputAction();
    MechArms station = Engine.Build("Station", g =>
    {
      g.AddComponent<NetworkObject>().Spawn();
      g.AddComponent<MechTasks>();
      PunchArm arm = g.AddComponent<PunchArm>();
      Set(arm, ("_punchInput", InputActionReference.Create(punch)), ("_upper", g.transform), ("_lower", g.transform));
      Set(g.AddComponent<MechArms>(), ("_leftArm", arm), ("_rightArm", arm), ("_mechCamera", g.AddComponent<MechCamera>()));
    }).GetComponent<MechArms>();
    // Owned by client 7 until the grips bind the station.
    station.NetworkObject.ChangeOwnership(7);
    (string, object)[] grip = { ("_toControl", station), ("_manipulate", InputActionReference.Create(steer)), ("_return", InputActionReference.Create(back)), ("_manipulationExtent", 30f) };
    ControlGrip first = Item<ControlGrip>(Ahead(1.5f), grip), second = Item<ControlGrip>(Ahead(2), grip);
    Set(first, ("_otherGrip", second));
    Set(second, ("_otherGrip", first));
    Steps(1);
    rig.LeftGrab.Perform();
    // One grip alone hands nothing over.
    Assert.True(rig.Move.enabled && !punch.enabled);
    rig.RightGrab.Perform();
    // With both grips held, the rig's move and grab actions turn off and the station's punch and
    // steer actions turn on.
    Assert.True(!rig.Move.enabled && !rig.LeftGrab.enabled && punch.enabled && steer.enabled);
    // Binding also gives the station's ownership to client 0.
    Assert.True(IBindCluster.CurrentBound == station && station.NetworkObject.OwnerClientId == 0);
    steer.Perform(1f);
    // A steer of 1 times the 30 extent gives both grips a target of -30 about x.
    Assert.All(new[] { first, second }, g => Assert.Equal(Quaternion.Euler(-30, 0, 0), Engine.Get<Quaternion>(g, "_manipulationTarget")));
    back.Perform();
    // Return hands control back to the rig and turns off all three station actions.
    Assert.True(rig.Move.enabled && rig.LeftGrab.enabled && !punch.enabled && !steer.enabled && !back.enabled);
    Assert.Same(rig.Components, IBindCluster.CurrentBound);
    Click(rig.RightGrab);
    rig.RightGrab.Perform(); // taken again, steered, then destroyed: it leaves the shared action
    steer.Perform(1f);
    // After the destroy, steering again through the shared action leaves the destroyed grip's
    // target at -30, so its handler has been removed.
    Object.Destroy(second.gameObject);
    Engine.Frame();
    steer.Enable();
    steer.Cancel();
    Assert.Equal(Quaternion.Euler(-30, 0, 0), Engine.Get<Quaternion>(second, "_manipulationTarget"));
  }
}
