/*
 * Exercises the networked menu, lobby and session flow against a NetworkManager made in the
 * constructor, with TcpClient and TcpListener sockets acting as remote peers. Each test drives
 * components through their public handlers or by performing InputActions, advances the engine with
 * Engine.Frame or Engine.Run, and asserts on the active scene, session state, UI text, PlayerPrefs
 * and spawned players. Static state that outlives a test instance, such as MainMenu's loaded flag,
 * JoinInput's last code, SpawnPoint's lists and Lobby.HostScene, is reset by the test that depends
 * on it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Net;

public class NetworkTests : StandInTest
{
	public NetworkTests()
	{
		// xUnit builds a fresh instance per test but statics persist, so clearing this flag makes
		// every test's title scene start from the same state.
		SetStatic(typeof(MainMenu), "_menuLoaded", false);
		MakeNetworkManager();
	}

	[Fact]
	public void HostingFromTitleLoadsTheLobbyAndReturningOrLeavingLoadsTheLobbyOrTitle()
	{
		Identity();
		Lobby lobby = null;
		TMP_Text display = null;
		PauseMenu pause = null;
		// The Lobby scene builder captures the lobby and the TMP_Text of a JoinDisplay on its Code
		// part, so later steps can read the join code the lobby shows.
		Engine.RegisterScene("Lobby", () => lobby = Lobby(g => display = Part(g.transform, "Code").AddComponent<JoinDisplay>().GetComponent<TMP_Text>()));
		// Arena holds only a PauseMenu whose toggle action is never performed; the test calls its
		// Return and Leave handlers directly.
		Engine.RegisterScene("Arena", () => pause = Build<PauseMenu>(("_toggleInput", InputActionReference.Create(new InputAction("Pause")))));
		TitleScene().OnStartHosting();
		Engine.Frame();
		Engine.Frame();
		Assert.Equal(("Lobby", true), (ActiveScene, Session.IsHost));
		// The join code must be one of this machine's IPv4 addresses in BitConverter.ToString
		// form, hyphen-separated hex bytes such as 7F-00-00-01.
		Assert.Contains(display.text, Dns.GetHostAddresses(Dns.GetHostName(), AddressFamily.InterNetwork).Select(a => BitConverter.ToString(a.GetAddressBytes())));

		using TcpClient remote = Join();
		Session.SceneManager.LoadScene("Arena", LoadSceneMode.Single);
		Engine.Frame();
		// This object hangs off the NetworkManager's own transform rather than the Arena scene, so
		// the check below shows that returning to the lobby destroys it anyway.
		NetworkObject kept = Build<NetworkObject>();
		kept.transform.SetParent(Session.transform);
		kept.Spawn();
		pause.OnReturn();
		Engine.Frame();
		Assert.Equal(("Lobby", true), (ActiveScene, kept == null));
		// The remote peer must have been told of both loads, Arena and then Lobby, in that order.
		Assert.EndsWith("scene Arena\nscene Lobby\n", Receive(remote, 4));

		lobby.LeaveLobby();
		Engine.Frame();
		Assert.Equal("Title", ActiveScene);
		// A socket that polls readable yet reads zero bytes has been closed by its peer, so this
		// waits until leaving the lobby has dropped the remote connection.
		FramesUntil(() => remote.Client.Poll(0, SelectMode.SelectRead) && remote.GetStream().Read(new byte[64]) == 0);

		// A second session tests the pause menu's Leave path separately: it must reach the title
		// and stop listening, whereas Return kept the host running.
		Session.StartHost();
		Session.SceneManager.LoadScene("Arena", LoadSceneMode.Single);
		Engine.Frame();
		pause.OnLeave();
		Engine.Frame();
		Assert.Equal(("Title", false), (ActiveScene, Session.IsListening));
	}

	[Theory]
	[InlineData("7f000001", true, "Code: 7F-00-00-01<br>")]
	[InlineData("7f000001", false, "Code: 7F-00-00-01<br>")]
	[InlineData("7f0", true, "Code: 7F-0 -  -  <br>")]
	[InlineData("7f0000011", false, "Code: 7F-00-00-01-1<br>")]
	public void AJoinCodeConnectsToItsAddressOrIsRejected(string typed, bool hostListens, string shown)
	{
		// JoinInput keeps the last code in a static auto-property; clearing its backing field
		// stops one theory row's code from leaking into the next.
		SetStatic(typeof(JoinInput), "<LastCode>k__BackingField", null);
		// With the address emptied first, the final check can tell an invalid code, which leaves
		// it empty, from a valid one, which sets 127.0.0.1.
		Transport.ConnectionData.Address = "";
		TMP_Text display = null;
		Engine.RegisterScene("Lobby", () => display = Build<JoinDisplay>().GetComponent<TMP_Text>());
		MainMenu menu = TitleScene();
		InputAction enter = new InputAction("Enter");
		// JoinInput writes the code before the <br>, padding missing hex digits with spaces, so
		// 7f0 shows 7F-0 -  -  and a ninth digit adds a fifth group.
		TMP_Text concatenated = new GameObject("Code").AddComponent<TMP_Text>();
		concatenated.text = "Code: <br>";
		// Each path shows a status, then hides or shows the join panel that holds the input.
		GameObject panel = new GameObject("Join Panel");
		BehaviourPath valid = null, invalid = null;
		TMP_Text status = UiKit.Make("Status", setup: g =>
		{
			BehaviourPath Shows(string text, bool panelShown) => g.Step<ShowText>("_setTo", text, "_pathNext", g.Step<ToggleObject>("_toToggle", panel, "_toggledState", panelShown));
			(valid, invalid) = (Shows("Connecting...", false), Shows("Invalid code", true));
			// The connect-failure chain belongs to the title's MainMenu, not to JoinInput, so that
			// path runs through the menu.
			Engine.Set(menu, "_pathConnectFail", Shows("Could not connect", true));
		}).GetComponent<TMP_Text>();
		JoinInput join = Build<JoinInput>(("_enterInput", InputActionReference.Create(enter)), ("_concatinated", concatenated), ("_pathSubmitValid", valid), ("_pathSubmitInvalid", invalid));
		join.transform.SetParent(panel.transform);
		TMP_InputField field = join.GetComponent<TMP_InputField>();
		// Wiring the change event here makes every text change reformat the code through
		// OnChangeCode.
		field.onValueChanged.AddListener(_ => join.OnChangeCode());
		using TcpListener host = hostListens ? RemoteHost() : null;

		field.text = typed;
		Engine.Frame();
		// The field is rewritten as uppercase pairs separated by spaces; a nine-digit entry still
		// begins with the first four pairs.
		Assert.StartsWith(typed == "7f0" ? "7F 0" : "7F 00 00 01", field.text);
		enter.Perform();
		Engine.Frame();
		Engine.Frame(); // a failed connection is reported after StartClient has returned; one Enter submits once

		// Only exactly eight hex digits count as valid. For 7f0 the status reads Invalid code, the
		// panel stays shown and the address stays empty; 7f000001 with no listener reads Could not
		// connect and reshows the panel; with a listener it reads Connecting... and hides the
		// panel.
		bool isValid = typed.Length == 8, connects = isValid && hostListens;
		string seen = !isValid ? "Invalid code" : connects ? "Connecting..." : "Could not connect";
		Assert.Equal((shown, seen, !connects, isValid ? "127.0.0.1" : ""), (concatenated.text, status.text, panel.activeSelf, Transport.ConnectionData.Address));
		using TcpClient accepted = connects ? Serve(host, 3, "Lobby") : null;
		Engine.Frame();
		// Only once the listener has served the Lobby scene does the client listen and its
		// JoinDisplay show the joined code; otherwise that scene never loads and display stays
		// null.
		Assert.Equal((connects, connects ? "7F-00-00-01" : null), (Session.IsListening, display?.text));
	}

	[Fact]
	public void TheLobbyListsEachClientButNotTheHostAndFillsRowsFromSentPeers()
	{
		Identity();
		Session.StartHost();
		using TcpClient first = Join();
		Lobby lobby = Lobby();
		ulong[] sent = null; // the rows listed when the Lobby sends the joiner its peers
		// Taking a snapshot of the rows inside the connect callback shows what the lobby sends the
		// second joiner: only client 1, since the host has no row.
		Session.OnClientConnectedCallback += _ => sent = Rows(lobby).Select(r => r.PlayerID).ToArray();
		using TcpClient second = Join();
		Assert.Equal(new ulong[] { 1 }, sent);
		Engine.Frame();

		// Row 1 has started; row 5 is new.
		ShowPeers(lobby, 0, (1, "Ann", 2, 1), (5, "Bob", 1, 3));
		Engine.Frame();
		LobbyEntry[] rows = Rows(lobby);
		// Rows sort by client id and stack 40 units apart, so clients 1, 2 and 5 sit at y 0, -40
		// and -80, with client 2's own row between the two sent ones.
		Assert.Equal(new ulong[] { 1, 2, 5 }, rows.Select(r => r.PlayerID));
		Assert.Equal(new[] { 0f, -40f, -80f }, rows.Select(r => r.GetComponent<RectTransform>().anchoredPosition.y));
		// Each sent tuple is id, name, face and palette: Ann's face 2 and palette 1 show as Face2
		// in palette 1's primary colour, and Bob's as Face1 in palette 3's.
		Assert.Equal(new[] { ("Ann", ("Face2(Clone)", Primary(1))), ("Bob", ("Face1(Clone)", Primary(3))) }, new[] { rows[0], rows[2] }.Select(r => (r.GetComponentInChildren<TMP_Text>().text, FaceShown(r.GetComponentInChildren<FaceDisplay>()))));

		first.Close();
		// The row disappears only once the disconnect is noticed, so frames run until client 1 is
		// gone; the remaining rows keep their ids.
		FramesUntil(() => Rows(lobby).Length == 2);
		Assert.Equal(new ulong[] { 2, 5 }, Rows(lobby).Select(r => r.PlayerID));
	}

	[Theory]
	[InlineData("", "Unnamed")]
	[InlineData("Ann", "Ann")]
	public void IdentityChoicesAreRestoredShownSavedAndSent(string savedName, string restored)
	{
		Identity();
		// The saved choices are face 2 and palette 1. An empty saved name is restored as Unnamed,
		// and that name is also written back and sent.
		PlayerPrefs.SetString("LastName", savedName);
		PlayerPrefs.SetInt("LastFace", 2);
		PlayerPrefs.SetInt("LastPalette", 1);
		Session.StartHost();
		GameObject swatch = Engine.Prefab(new GameObject("Swatch"));
		PaletteDisplay display = swatch.AddComponent<PaletteDisplay>();
		// The template's x of 10 becomes the first clone's offset, and the clones step 120 apart:
		// 10, 130, 250, 370 for the four palettes.
		display.GetComponent<RectTransform>().anchoredPosition = new Vector2(10, 0);
		swatch.AddComponent<Button>().onClick.AddListener(display.OnChangeSelection);
		Part(swatch.transform, "Light").AddComponent<IdentityLight>();
		// This Image takes the palette's secondary colour while the Light takes the primary, which
		// the per-palette check below compares.
		Engine.Set(Part(swatch.transform, "Image").AddComponent<Image>().gameObject.AddComponent<IdentityRecolor>(), "_isPrimary", false);
		TMP_InputField nameField = null;
		FaceSelector face = null;
		PaletteSelector palettes = null;
		Lobby lobby = Lobby(g =>
		{
			GameObject input = Part(g.transform, "Name");
			nameField = input.AddComponent<TMP_InputField>();
			nameField.onSubmit.AddListener(input.AddComponent<NameSelector>().OnChangeName);
			palettes = Part(g.transform, "Palettes").AddComponent<PaletteSelector>();
			palettes.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(500, 30);
			face = Part(g.transform, "Face").AddComponent<FaceSelector>();
			Engine.Set(face, "_paletteSource", palettes);
			Engine.Set(palettes, "_faceSelector", face);
			Engine.Set(palettes, "_palettePrefab", swatch);
		});
		Engine.Frame();

		Assert.Equal((restored, restored, restored), (nameField.text, PlayerPrefs.GetString("LastName"), Local<string>(lobby, "SentName")));
		Assert.Equal(("Face2(Clone)", Primary(1)), FaceShown(face));
		PaletteDisplay[] shown = palettes.GetComponentsInChildren<PaletteDisplay>();
		Assert.Equal(new[] { 10f, 130f, 250f, 370f }, shown.Select(d => d.GetComponent<RectTransform>().anchoredPosition.x));
		Assert.Equal(Enumerable.Range(0, 4).Select(i => (Primary(i), Secondary(i))), shown.Select(d => (d.GetComponentInChildren<Light>().color, d.GetComponentInChildren<Image>().color)));

		// From saved face 2, one forward switch wraps to 0 and is saved at once; two backward
		// switches then give 2 and 1, so face 1 ends up saved and sent.
		nameField.onSubmit.Invoke("Zed");
		face.OnSwitchFace(true);
		Assert.Equal(0, PlayerPrefs.GetInt("LastFace"));
		face.OnSwitchFace(false);
		face.OnSwitchFace(false);
		Engine.Frame();
		// Clicking the fourth swatch's Button runs OnChangeSelection and selects palette 3.
		shown[3].GetComponent<Button>().OnPointerClick(null);
		Engine.Frame();

		Assert.Equal(("Face1(Clone)", Primary(3)), FaceShown(face));
		Assert.Equal(("Zed", 1, 3), (PlayerPrefs.GetString("LastName"), PlayerPrefs.GetInt("LastFace"), PlayerPrefs.GetInt("LastPalette")));
		Assert.Equal(("Zed", 1, 3), (Local<string>(lobby, "SentName"), Local<int>(lobby, "SentFace"), Local<int>(lobby, "SentPalette")));
	}

	[Theory]
	[InlineData(0)]
	[InlineData(2)]
	public void StartingTheLobbySpawnsEveryPlayerOnTheCircleWithTheirIdentity(int clients)
	{
		// SpawnPoint passes identities on through static lists. Clearing them keeps earlier tests'
		// entries out, and the later empty check shows that spawning consumed them.
		SpawnPoint.PlayerIds.Clear();
		SpawnPoint.PlayerNames.Clear();
		SpawnPoint.PlayerFaces.Clear();
		SpawnPoint.PlayerPalettes.Clear();
		// The remotes must be told to load Arena, so HostScene points at the scene registered
		// below.
		Lobby.HostScene = "Arena";
		Identity();
		GameObject prefab = PlayerBuilder.Prefab().Root;
		Engine.RegisterScene("Arena", () => Engine.Build("Spawn", g =>
		{
			g.transform.position = new Vector3(10, 0, 0);
			SpawnPoint point = g.AddComponent<SpawnPoint>();
			Engine.Set(point, "_playerPrefab", prefab);
			Engine.Set(point, "_positionVariance", 2f);
		}));
		Session.StartHost();
		TcpClient[] remotes = Enumerable.Range(0, clients).Select(_ => Join()).ToArray();
		Lobby lobby = Lobby();
		Engine.Frame();
		foreach (LobbyEntry row in Rows(lobby))
			(row.Name, row.Face, row.Palette) = ("P" + row.PlayerID, (int)row.PlayerID, (int)row.PlayerID);
		// The host has no row, so its name goes through SendNewName; its expected face and palette
		// are 0.
		lobby.SendNewName("P0");

		lobby.StartLobby();

		Assert.All(remotes, r => Assert.EndsWith("scene Arena\n", Receive(r, 3)));
		Assert.Empty(SpawnPoint.PlayerIds);
		PlayerIdentity[] players = Found<PlayerIdentity>();
		Assert.Equal(clients + 1, players.Length);
		// Players sit on a circle of radius _positionVariance around the spawn at (10, 0, 0), but
		// a lone player sits at the centre. With two clients the angles are 0, 2π/3 and 4π/3, so
		// index 0, client 1, stands at (10, 0, 2).
		float radius = clients == 0 ? 0 : 2;
		for (int i = 0; i <= clients; i++)
		{
			PlayerIdentity player = players[i];
			// Indices below the client count are expected to be clients 1 upward, and the last
			// player is the host, id 0.
			ulong id = i < clients ? (ulong)i + 1 : 0;
			float angle = i * 2 * Mathf.PI / (clients + 1);
			Assert.True(Vector3.Distance(new Vector3(10 + Mathf.Sin(angle) * radius, 0, Mathf.Cos(angle) * radius), player.transform.position) < 1e-4f);
			Assert.Equal((id, true, "P" + id, (int)id, (int)id, $"Face{id}(Clone)"), (player.NetworkObject.OwnerClientId, player.NetworkObject.IsPlayerObject, player.name, player.FaceID, player.PaletteID, FaceShown(player.GetComponent<PlayerComponents>().FaceSystem).name));
		}
		Array.ForEach(remotes, r => r.Dispose());
	}

	[Fact]
	public void WithoutTheLobbyTheHostsPlayerIsToppoAndLateClientsGetPlayers()
	{
		Identity();
		GameObject prefab = PlayerBuilder.Prefab().Root;
		Engine.RegisterScene("Tutorial", () =>
		{
			Engine.Build("Tutorial Spawn", g =>
			{
				g.transform.position = new Vector3(0, 0, 5);
				Engine.Set(g.AddComponent<TutorialSpawn>(), "_playerPrefab", prefab);
			});
			Build<LateJoiner>(("_playerPrefab", prefab));
		});
		// The stale value shows that the switcher replaces HostScene with its _default on the
		// first frame.
		Lobby.HostScene = "Old";
		LobbySwitcher switcher = Build<LobbySwitcher>(("_default", "Sandbox"));
		Engine.Frame();
		Assert.Equal("Sandbox", Lobby.HostScene);
		switcher.ChangeLobbyType("Tutorial");
		Assert.Equal("Tutorial", Lobby.HostScene);

		// Loading without the lobby spawns only the host's player, Toppo, at the TutorialSpawn
		// position.
		switcher.LoadWithoutLobby("Tutorial");
		PlayerIdentity toppo = Found<PlayerIdentity>().Single();
		Assert.Equal(("Toppo", 0, 0, 0ul, new Vector3(0, 0, 5)), (toppo.name, toppo.FaceID, toppo.PaletteID, toppo.NetworkObject.OwnerClientId, toppo.transform.position));

		using TcpClient late = Join();
		PlayerIdentity joined = Found<PlayerIdentity>().Last();
		Assert.Equal((1ul, true), (joined.NetworkObject.OwnerClientId, joined.NetworkObject.IsPlayerObject));
		Assert.StartsWith("Late", joined.name);
		// A late joiner's name is Late followed by a number; the digits after the four-letter
		// prefix must parse to a value from 100 to 998.
		Assert.InRange(int.Parse(joined.name.Substring(4)), 100, 998);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void RoleViewsFollowWhetherThisPeerIsTheServer(bool host)
	{
		if (host)
			Session.StartHost();
		GameObject whenClient = new GameObject("When Client"), serverView = new GameObject("Server View"), clientView = new GameObject("Client View");
		// When Client starts inactive, so the host case shows ClientAlternative leaves it off and
		// the client case shows it switches it on.
		whenClient.SetActive(false);
		GameObject alternative = Build<ClientAlternative>(("_whenClient", whenClient)).gameObject;
		Build<ServerDescriminator>(("_whenServer", serverView), ("_whenClient", clientView));
		Engine.Frame();

		// On a host, ClientAlternative's own object stays active and its client object stays off,
		// and on a client the reverse; ServerDescriminator shows only the view for this peer's
		// role.
		Assert.Equal(new[] { host, !host, host, !host }, new[] { alternative, whenClient, serverView, clientView }.Select(g => g.activeSelf));
	}

	[Fact]
	public void ATimedFaceRevertsToTheDefaultAndTheLocalPlayersFaceIsOff()
	{
		GameObject[] faces = Identity();
		Assert.False(PlayerBuilder.SpawnLocal(Vector3.zero).Face.gameObject.activeSelf);

		PlayerIdentity other = RemotePlayer();
		// Face 1 and palette 2 sent here become what the timed face later reverts to.
		other.SendIdentityRPC("Ann", 1, 2);
		FaceSystem face = other.GetComponent<PlayerComponents>().FaceSystem;
		Engine.Frame();
		Assert.True(face.gameObject.activeSelf);

		// Face 2 is shown for half a second: it is still up at 0.4 s and has reverted to face 1 in
		// palette 2 by 0.6 s.
		face.ShowNewFace(faces[2], 0.5f);
		Engine.Run(0.4f);
		Assert.Equal("Face2(Clone)", FaceShown(face).name);
		Engine.Run(0.2f);
		Assert.Equal(("Face1(Clone)", Primary(2)), FaceShown(face));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void RpcBodiesRunOnlyWhereTheirTargetAndPermissionAllow(bool host)
	{
		Identity();
		using TcpListener remoteHost = host ? null : RemoteHost();
		using TcpClient served = host ? null : Serve(remoteHost, 1, "Match", Session.StartClient);
		// In the client case the peer has joined a listener that served the Match scene, so it
		// lacks server rights when the RPCs below are called.
		if (host)
			Session.StartHost();
		PlayerIdentity identity = RemotePlayer();
		Lobby lobby = Lobby();

		// To everyone; server only.
		identity.SendIdentityRPC("Ann", 1, 1);
		// On the client the server-only body never runs, so FaceID keeps -1; on the host it
		// becomes 1.
		Assert.Equal(host ? 1 : -1, identity.FaceID);
		// To this client; server only.
		ShowPeers(lobby, Session.LocalClientId, (Session.LocalClientId, "Bob", 0, 0));
		Assert.Equal(host ? 1 : 0, Rows(lobby).Length);
		// Not to the caller: no one here.
		lobby.SendNewName("Cy");
		// On the host Bob's row keeps its name because the rename reaches no other peer; on the
		// client there are no rows to check.
		Assert.All(Rows(lobby), r => Assert.Equal("Bob", r.Name));
	}
}
