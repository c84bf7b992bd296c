using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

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
    private static NetworkManager Session => NetworkManager.Singleton;

    private static string Scene => SceneManager.GetActiveScene().name;

    public NetworkTests()
    {
        SetStatic(typeof(MainMenu), "_menuLoaded", false);
        MakeNetworkManager();
    }

    [Fact]
    public void HostingFromTitleLoadsTheLobbyAndAShutdownReturnsToTitle()
    {
        TitleScene();
        Engine.RegisterScene("Lobby", () => { });
        SceneManager.LoadScene("Title");
        Engine.Frame();

        UnityEngine.Object.FindObjectsByType<MainMenu>(FindObjectsSortMode.None)[0].OnStartHosting();
        Engine.Frame();
        Assert.Equal("Lobby", Scene);
        Assert.True(Session.IsHost);

        Session.Shutdown();
        Engine.Frame();
        Assert.Equal("Title", Scene);
        Assert.False(ConnectFail.enabled);

        // Nothing listens at the port any more: the client stops while Title is active.
        Session.StartClient();
        Assert.True(ConnectFail.enabled);
        Assert.False(Session.IsListening);
    }

    [Theory]
    [InlineData("7f000001", true, "Code: 7F-00-00-01<br>")]
    [InlineData("7f000001", false, "Code: 7F-00-00-01<br>")]
    [InlineData("7f0", true, "Code: 7F-0 -  -  <br>")]
    public void AJoinCodeConnectsToItsAddressOrIsRejected(string typed, bool hostListens, string shown)
    {
        SetStatic(typeof(JoinInput), "<LastCode>k__BackingField", null);
        InputAction enter = new InputAction("Enter");
        TMP_InputField field = null;
        TMP_Text concatenated = null;
        BehaviourPath valid = null, invalid = null;
        TitleScene(() => Engine.Build("Join", g =>
        {
            field = g.AddComponent<TMP_InputField>();
            JoinInput join = g.AddComponent<JoinInput>();
            field.onValueChanged.AddListener(_ => join.OnChangeCode());
            concatenated = g.AddComponent<TMP_Text>();
            concatenated.text = "Code: <br>";
            Engine.Set(join, "_enterInput", InputActionReference.Create(enter));
            Engine.Set(join, "_concatinated", concatenated);
            Engine.Set(join, "_pathSubmitValid", valid = Path(g));
            Engine.Set(join, "_pathSubmitInvalid", invalid = Path(g));
        }));
        TMP_Text display = null;
        Engine.RegisterScene("Lobby", () => Engine.Build("Code", g => display = g.AddComponent<JoinDisplay>().GetComponent<TMP_Text>()));
        SceneManager.LoadScene("Title");
        Engine.Frame();
        using TcpListener host = hostListens ? RemoteHost() : null;

        field.text = typed;
        Engine.Frame();
        Assert.Equal(typed == "7f0" ? "7F 0" : "7F 00 00 01", field.text);
        enter.Perform();
        Engine.Frame();

        Assert.Equal(shown, concatenated.text);
        bool isValid = typed.Length == 8;
        Assert.Equal(isValid, valid.enabled);
        Assert.Equal(!isValid, invalid.enabled);
        Assert.Equal(isValid && !hostListens, ConnectFail.enabled);
        if (isValid)
        {
            Assert.Equal("127.0.0.1", Transport.ConnectionData.Address);
        }
        if (isValid && hostListens)
        {
            using TcpClient accepted = Serve(host, 3, "Lobby");
            FramesUntil(() => Scene == "Lobby");
            Assert.True(Session.IsClient && !Session.IsServer);
            Assert.Equal(3ul, Session.LocalClientId);
            Engine.Frame();
            Assert.Equal("7F-00-00-01", display.text);
        }
        else
        {
            Assert.False(Session.IsListening);
        }
    }

    [Fact]
    public void TheHostShowsItsAddressAsADashedHexCode()
    {
        Session.StartHost();
        TMP_Text display = Engine.Build("Code", g => g.AddComponent<JoinDisplay>()).GetComponent<TMP_Text>();
        Engine.Frame();

        Assert.Matches("^[0-9A-F]{2}(-[0-9A-F]{2}){3}$", display.text);
        IPAddress shown = new IPAddress(display.text.Split('-').Select(b => Convert.ToByte(b, 16)).ToArray());
        Assert.Contains(shown, Dns.GetHostAddresses(Dns.GetHostName()));
    }

    [Fact]
    public void TheLobbyListsEachConnectedClientButNotTheHost()
    {
        Identity();
        Session.StartHost();
        using TcpClient first = Join();
        Lobby lobby = Lobby();
        using TcpClient second = Join();
        Engine.Frame();

        LobbyEntry[] rows = Rows(lobby);
        Assert.Equal(new ulong[] { 1, 2 }, rows.Select(r => r.PlayerID));
        Assert.Equal(new[] { 0f, -40f }, rows.Select(r => r.GetComponent<RectTransform>().anchoredPosition.y));
        Assert.StartsWith("id 2\n", Receive(second, 1));

        first.Close();
        FramesUntil(() => Rows(lobby).Length == 1);
        Assert.Equal(2ul, Rows(lobby)[0].PlayerID);
        Assert.Equal(new ulong[] { 0, 2 }, Session.ConnectedClientsIds);
    }

    [Fact]
    public void PeersSentToThisClientFillTheirRowsWhetherListedOrNew()
    {
        GameObject[] faces = Identity();
        Session.StartHost();
        using TcpClient first = Join();
        Lobby lobby = Lobby();
        Engine.Frame();

        ShowPeers(lobby, 0, (1, "Ann", 2, 1), (5, "Bob", 1, 3));
        Engine.Frame();

        LobbyEntry[] rows = Rows(lobby);
        Assert.Equal(new ulong[] { 1, 5 }, rows.Select(r => r.PlayerID));
        Assert.Equal(new[] { "Ann", "Bob" }, rows.Select(r => r.GetComponentInChildren<TMP_Text>().text));
        Assert.Equal((faces[2].name + "(Clone)", Primary(1)), FaceShown(rows[0].GetComponentInChildren<FaceDisplay>()));
        Assert.Equal((faces[1].name + "(Clone)", Primary(3)), FaceShown(rows[1].GetComponentInChildren<FaceDisplay>()));
        Assert.Equal(-40f, rows[1].GetComponent<RectTransform>().anchoredPosition.y);
    }

    /// <summary>The server's ShowPeersRPC to one client, with (id, name, face, palette) entries.</summary>
    private static void ShowPeers(Lobby lobby, ulong to, params (ulong id, string name, int face, int palette)[] peers)
    {
        Type entryType = typeof(Lobby).GetNestedType("UnbuiltEntry", BindingFlags.NonPublic);
        Array entries = Array.CreateInstance(entryType, peers.Length);
        for (int i = 0; i < peers.Length; i++)
        {
            object entry = Activator.CreateInstance(entryType, peers[i].id);
            Engine.Set(entry, "SentName", peers[i].name);
            Engine.Set(entry, "SentFace", peers[i].face);
            Engine.Set(entry, "SentPalette", peers[i].palette);
            entries.SetValue(entry, i);
        }
        RpcParams target = lobby.RpcTarget.Single(to, RpcTargetUse.Temp);
        typeof(Lobby).GetMethod("ShowPeersRPC", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(lobby, new object[] { entries, target });
    }

    [Theory]
    [InlineData(null, "Unnamed")]
    [InlineData("Ann", "Ann")]
    public void TheNameIsRestoredAndAChangeIsSavedAndSent(string saved, string restored)
    {
        if (saved != null)
        {
            PlayerPrefs.SetString("LastName", saved);
        }
        Session.StartHost();
        TMP_InputField field = null;
        Lobby lobby = Lobby(g =>
        {
            GameObject input = Part(g.transform, "Name");
            field = input.AddComponent<TMP_InputField>();
            field.onSubmit.AddListener(input.AddComponent<NameSelector>().OnChangeName);
        });
        Engine.Frame();
        Assert.Equal(restored, field.text);
        Assert.Equal(restored, PlayerPrefs.GetString("LastName"));
        Assert.Equal(restored, Local<string>(lobby, "SentName"));

        field.text = "Zed";
        field.onSubmit.Invoke(field.text);
        Assert.Equal("Zed", PlayerPrefs.GetString("LastName"));
        Assert.Equal("Zed", Local<string>(lobby, "SentName"));
    }

    [Fact]
    public void FaceAndPaletteChoicesAreRestoredShownSavedAndSent()
    {
        GameObject[] faces = Identity(palettes: 4, faces: 3);
        PlayerPrefs.SetInt("LastFace", 2);
        PlayerPrefs.SetInt("LastPalette", 1);
        Session.StartHost();
        GameObject swatch = Engine.Prefab(new GameObject("Swatch"));
        RectTransform swatchRect = swatch.AddComponent<RectTransform>();
        swatchRect.anchoredPosition = new Vector2(10, 0);
        swatch.AddComponent<PaletteDisplay>();
        Part(swatch.transform, "Light").AddComponent<IdentityLight>();
        GameObject image = Part(swatch.transform, "Image");
        image.AddComponent<Image>();
        Engine.Set(image.AddComponent<IdentityRecolor>(), "_isPrimary", false);
        FaceSelector face = null;
        PaletteSelector palettes = null;
        Lobby lobby = Lobby(g =>
        {
            GameObject paletteObject = Part(g.transform, "Palettes");
            paletteObject.AddComponent<RectTransform>().sizeDelta = new Vector2(500, 30);
            palettes = paletteObject.AddComponent<PaletteSelector>();
            face = Part(g.transform, "Face").AddComponent<FaceSelector>();
            Engine.Set(face, "_paletteSource", palettes);
            Engine.Set(palettes, "_faceSelector", face);
            Engine.Set(palettes, "_palettePrefab", swatch);
        });
        Engine.Frame();

        Assert.Equal(("Face2(Clone)", Primary(1)), FaceShown(face));
        PaletteDisplay[] shown = palettes.GetComponentsInChildren<PaletteDisplay>();
        Assert.Equal(new[] { 10f, 130f, 250f, 370f }, shown.Select(d => d.GetComponent<RectTransform>().anchoredPosition.x));
        Assert.All(shown, d => Assert.Equal(120f, d.GetComponent<RectTransform>().sizeDelta.x));
        Assert.Equal(Enumerable.Range(0, 4).Select(Primary), shown.Select(d => d.GetComponentInChildren<Light>().color));
        Assert.Equal(Enumerable.Range(0, 4).Select(Secondary), shown.Select(d => d.GetComponentInChildren<Image>().color));

        face.OnSwitchFace(true);
        Assert.Equal(0, PlayerPrefs.GetInt("LastFace"));
        face.OnSwitchFace(false);
        face.OnSwitchFace(false);
        shown[3].OnChangeSelection();
        Engine.Frame();

        Assert.Equal(("Face1(Clone)", Primary(3)), FaceShown(face));
        Assert.Equal(1, PlayerPrefs.GetInt("LastFace"));
        Assert.Equal(3, PlayerPrefs.GetInt("LastPalette"));
        Assert.Equal(1, Local<int>(lobby, "SentFace"));
        Assert.Equal(3, Local<int>(lobby, "SentPalette"));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(2)]
    public void StartingTheLobbySpawnsEveryPlayerOnTheCircleWithTheirIdentity(int clients)
    {
        SetStatic(typeof(SpawnPoint), "<PlayerIds>k__BackingField", new List<ulong>());
        SetStatic(typeof(SpawnPoint), "<PlayerNames>k__BackingField", new List<string>());
        SetStatic(typeof(SpawnPoint), "<PlayerFaces>k__BackingField", new List<int>());
        SetStatic(typeof(SpawnPoint), "<PlayerPalettes>k__BackingField", new List<int>());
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
        {
            (row.Name, row.Face, row.Palette) = ("P" + row.PlayerID, (int)row.PlayerID, 2);
        }
        lobby.SendNewName("Host");

        lobby.StartLobby();

        Assert.Equal("Arena", Scene);
        Assert.All(remotes, r => Assert.EndsWith("scene Arena\n", Receive(r, 3)));
        Assert.Empty(SpawnPoint.PlayerIds);
        PlayerIdentity[] players = UnityEngine.Object.FindObjectsByType<PlayerIdentity>(FindObjectsSortMode.InstanceID);
        Assert.Equal(clients + 1, players.Length);
        for (int i = 0; i <= clients; i++)
        {
            PlayerIdentity player = players[i];
            ulong id = i < clients ? (ulong)i + 1 : 0;
            float angle = i * 2 * Mathf.PI / (clients + 1);
            Vector3 expected = clients == 0 ? new Vector3(10, 0, 0) : new Vector3(10 + Mathf.Sin(angle) * 2, 0, Mathf.Cos(angle) * 2);
            Assert.True(Vector3.Distance(expected, player.transform.position) < 1e-4f);
            Assert.Equal(id, player.NetworkObject.OwnerClientId);
            Assert.True(player.NetworkObject.IsPlayerObject && player.NetworkObject.IsSpawned);
            Assert.Equal(id == 0 ? "Host" : "P" + id, player.name);
            Assert.Equal(((int)id, id == 0 ? 0 : 2), (player.FaceID, player.PaletteID));
            Assert.Equal($"Face{id}(Clone)", FaceShown(player.GetComponent<PlayerComponents>().FaceSystem).name);
        }
        Array.ForEach(remotes, r => r.Dispose());
    }

    [Fact]
    public void WithoutTheLobbyTheHostsPlayerIsToppoAndLateClientsGetPlayers()
    {
        Identity();
        GameObject prefab = PlayerBuilder.Prefab().Root;
        NetworkObject door = null;
        Engine.RegisterScene("Tutorial", () =>
        {
            Engine.Build("Tutorial Spawn", g =>
            {
                g.transform.position = new Vector3(0, 0, 5);
                Engine.Set(g.AddComponent<TutorialSpawn>(), "_playerPrefab", prefab);
            });
            Engine.Build("Late Joiner", g => Engine.Set(g.AddComponent<LateJoiner>(), "_playerPrefab", prefab));
            door = Engine.Build("Door", g => g.AddComponent<NetworkObject>()).GetComponent<NetworkObject>();
        });
        Lobby.HostScene = "Old";
        LobbySwitcher switcher = Engine.Build("Switcher", g => Engine.Set(g.AddComponent<LobbySwitcher>(), "_default", "Sandbox")).GetComponent<LobbySwitcher>();
        Engine.Frame();
        Assert.Equal("Sandbox", Lobby.HostScene);
        switcher.ChangeLobbyType("Tutorial");
        Assert.Equal("Tutorial", Lobby.HostScene);

        switcher.LoadWithoutLobby("Tutorial");
        Assert.Equal("Tutorial", Scene);
        Assert.True(Session.IsHost);
        Assert.True(door.IsSpawned && door.OwnerClientId == 0);
        PlayerIdentity toppo = UnityEngine.Object.FindObjectsByType<PlayerIdentity>(FindObjectsSortMode.None).Single();
        Assert.Equal(("Toppo", 0, 0, 0ul), (toppo.name, toppo.FaceID, toppo.PaletteID, toppo.NetworkObject.OwnerClientId));
        Assert.Equal(new Vector3(0, 0, 5), toppo.transform.position);

        using TcpClient late = Join();
        PlayerIdentity joined = UnityEngine.Object.FindObjectsByType<PlayerIdentity>(FindObjectsSortMode.InstanceID).Last();
        Assert.Equal(1ul, joined.NetworkObject.OwnerClientId);
        Assert.True(joined.NetworkObject.IsPlayerObject);
        Assert.Matches("^Late[0-9]{3}$", joined.name);
        Assert.InRange(int.Parse(joined.name.Substring(4)), 100, 998);
    }

    [Fact]
    public void LeavingShutsTheSessionDownAndReturnsToTitle()
    {
        Identity();
        Lobby lobby = null;
        PauseMenu pause = null;
        TitleScene();
        Engine.RegisterScene("Lobby", () => lobby = Lobby());
        Engine.RegisterScene("Arena", () => Engine.Build("Pause", g =>
        {
            pause = g.AddComponent<PauseMenu>();
            Engine.Set(pause, "_toggleInput", InputActionReference.Create(new InputAction("Pause")));
        }));
        SceneManager.LoadScene("Title");
        Engine.Frame();
        MainMenu menu = UnityEngine.Object.FindObjectsByType<MainMenu>(FindObjectsSortMode.None)[0];
        menu.OnStartHosting();
        Engine.Frame();
        using TcpClient remote = Join();

        lobby.LeaveLobby();
        Engine.Frame();
        Assert.Equal("Title", Scene);
        Assert.False(Session.IsListening);
        FramesUntil(() => Closed(remote));

        Session.StartHost();
        Session.SceneManager.LoadScene("Arena", LoadSceneMode.Single);
        Engine.Frame();
        pause.OnLeave();
        Engine.Frame();
        Assert.Equal("Title", Scene);
        Assert.False(Session.IsListening);
    }

    [Fact]
    public void ReturningDestroysEveryNetworkObjectAndTakesEveryoneToTheLobby()
    {
        PauseMenu pause = null;
        NetworkObject inScene = null;
        Engine.RegisterScene("Lobby", () => { });
        Engine.RegisterScene("Arena", () =>
        {
            inScene = Engine.Build("Crate", g => g.AddComponent<NetworkObject>()).GetComponent<NetworkObject>();
            Engine.Build("Pause", g =>
            {
                pause = g.AddComponent<PauseMenu>();
                Engine.Set(pause, "_toggleInput", InputActionReference.Create(new InputAction("Pause")));
            });
        });
        Session.StartHost();
        Session.SceneManager.LoadScene("Arena", LoadSceneMode.Single);
        Engine.Frame();
        using TcpClient remote = Join();
        NetworkObject kept = Engine.Build("Kept", g => g.AddComponent<NetworkObject>()).GetComponent<NetworkObject>();
        kept.transform.SetParent(Session.transform);
        kept.Spawn();

        pause.OnReturn();
        Engine.Frame();

        Assert.Equal("Lobby", Scene);
        Assert.True(kept == null && !kept.IsSpawned && inScene == null);
        Assert.Empty(UnityEngine.Object.FindObjectsByType<NetworkObject>(FindObjectsSortMode.None));
        Assert.EndsWith("scene Lobby\n", Receive(remote, 3));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void RoleViewsFollowWhetherThisPeerIsTheServer(bool host)
    {
        GameObject alternative = null, whenClient = null, serverView = null, clientView = null;
        Engine.RegisterScene("Roles", () =>
        {
            whenClient = Engine.Build("When Client", g => g.SetActive(false));
            whenClient.SetActive(false);
            alternative = Engine.Build("Host Only", g => Engine.Set(g.AddComponent<ClientAlternative>(), "_whenClient", whenClient));
            serverView = Engine.Build("Server View", g => { });
            clientView = Engine.Build("Client View", g => { });
            Engine.Build("Views", g =>
            {
                ServerDescriminator views = g.AddComponent<ServerDescriminator>();
                Engine.Set(views, "_whenServer", serverView);
                Engine.Set(views, "_whenClient", clientView);
            });
        });
        using TcpListener remoteHost = host ? null : RemoteHost();
        using TcpClient served = host ? null : Connect(remoteHost, 4, "Roles");
        if (host)
        {
            Session.StartHost();
            Session.SceneManager.LoadScene("Roles", LoadSceneMode.Single);
        }
        FramesUntil(() => Scene == "Roles");
        Engine.Frame();

        Assert.Equal(host, alternative.activeSelf);
        Assert.Equal(!host, whenClient.activeSelf);
        Assert.Equal(host, serverView.activeSelf);
        Assert.Equal(!host, clientView.activeSelf);
    }

    [Fact]
    public void ATimedFaceRevertsToTheDefaultAndTheLocalPlayersFaceIsOff()
    {
        GameObject[] faces = Identity();
        PlayerRig local = PlayerBuilder.SpawnLocal(Vector3.zero);
        Assert.False(local.Face.gameObject.activeSelf);

        GameObject other = UnityEngine.Object.Instantiate(PlayerBuilder.Prefab().Root);
        other.GetComponent<NetworkObject>().SpawnAsPlayerObject(1);
        PlayerIdentity identity = other.GetComponent<PlayerIdentity>();
        identity.SendIdentityRPC("Ann", 1, 2);
        FaceSystem face = other.GetComponent<PlayerComponents>().FaceSystem;
        Engine.Frame();
        Assert.True(face.gameObject.activeSelf);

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
        using TcpClient served = host ? null : Connect(remoteHost, 1, "Match");
        if (host)
        {
            Session.StartHost();
        }
        GameObject player = UnityEngine.Object.Instantiate(PlayerBuilder.Prefab().Root);
        player.GetComponent<NetworkObject>().SpawnAsPlayerObject(1);
        PlayerIdentity identity = player.GetComponent<PlayerIdentity>();
        Lobby lobby = Lobby();

        // To everyone, but only the server may call it.
        identity.SendIdentityRPC("Ann", 1, 1);
        Assert.Equal(host ? 1 : -1, identity.FaceID);
        // To the client named (this one), but only the server may call it.
        ShowPeers(lobby, Session.LocalClientId, (Session.LocalClientId, "Bob", 0, 0));
        Assert.Equal(host ? 1 : 0, Rows(lobby).Length);
        // To everyone but the caller: to no one here, so this peer's row keeps its name.
        lobby.SendNewName("Cy");
        Assert.All(Rows(lobby), r => Assert.Equal("Bob", r.Name));
    }

    /// <summary>Starts a client that the remote host accepts with the id and scene; returns the host's side.</summary>
    private static TcpClient Connect(TcpListener remoteHost, ulong id, string scene)
    {
        Session.StartClient();
        TcpClient served = Serve(remoteHost, id, scene);
        FramesUntil(() => Session.LocalClientId == id);
        return served;
    }
}
