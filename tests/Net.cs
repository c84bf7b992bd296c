using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

using TMPro;

using Unity.Netcode;
using Unity.Netcode.Transports.UTP;

using UnityEngine;
using UnityEngine.UI;

using Xunit;

/// <summary>
/// Network test helpers: other peers over loopback at the transport's (free) port, and the parts of
/// the Title and Lobby scenes and the identity data that the network tests share.
/// </summary>
public static class Net
{
    /// <summary>The connect-fail path of the last Title scene built by TitleScene.</summary>
    public static BehaviourPath ConnectFail;

    public static UnityTransport Transport => NetworkManager.Singleton.GetComponent<UnityTransport>();

    /// <summary>Runs frames until done holds (failing after 5 s), as a remote peer's packets take their time.</summary>
    public static void FramesUntil(Func<bool> done)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(5);
        while (!done())
        {
            Assert.True(DateTime.UtcNow < end, "timed out waiting for the network");
            Thread.Sleep(1);
            Engine.Frame();
        }
    }

    /// <summary>A remote client: a plain connection to the host's port, run until the host has accepted it.</summary>
    public static TcpClient Join()
    {
        int before = NetworkManager.Singleton.ConnectedClientsIds.Count;
        TcpClient client = new TcpClient();
        client.Connect(IPAddress.Loopback, Transport.ConnectionData.Port);
        FramesUntil(() => NetworkManager.Singleton.ConnectedClientsIds.Count > before);
        return client;
    }

    /// <summary>The next count lines the host sent to a remote client.</summary>
    public static string Receive(TcpClient client, int count)
    {
        client.ReceiveTimeout = 5000;
        StringBuilder text = new StringBuilder();
        while (text.ToString().Count(c => c == '\n') < count)
        {
            text.Append((char)client.GetStream().ReadByte());
        }
        return text.ToString();
    }

    /// <summary>Whether the host closed this remote client's connection.</summary>
    public static bool Closed(TcpClient client)
    {
        while (client.Available > 0)
        {
            client.GetStream().ReadByte();
        }
        return client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0;
    }

    /// <summary>A host in another process, listening at the transport's port.</summary>
    public static TcpListener RemoteHost()
    {
        TcpListener host = new TcpListener(IPAddress.Loopback, Transport.ConnectionData.Port);
        host.Start();
        return host;
    }

    /// <summary>The remote host accepts the waiting client and sends it its id and the scene, as a host does.</summary>
    public static TcpClient Serve(TcpListener host, ulong id, string scene)
    {
        TcpClient client = host.AcceptTcpClient();
        client.GetStream().Write(Encoding.UTF8.GetBytes($"id {id}\nscene {scene}\n"));
        return client;
    }

    /// <summary>Registers Title as it holds the main menu: a MainMenu with its connect-fail path (kept in ConnectFail).</summary>
    public static void TitleScene(Action build = null)
    {
        Engine.RegisterScene("Title", () =>
        {
            Engine.Build("Main Menu", g =>
            {
                ConnectFail = Path(g);
                Engine.Set(g.AddComponent<MainMenu>(), "_pathConnectFail", ConnectFail);
            });
            build?.Invoke();
        });
    }

    /// <summary>A path step, disabled until the game enables it.</summary>
    public static BehaviourPath Path(GameObject on)
    {
        BehaviourPath path = on.AddComponent<BehaviourPath>();
        path.enabled = false;
        return path;
    }

    public static Color Primary(int i) => new Color(0.1f * (i + 1), 0, 0);

    public static Color Secondary(int i) => new Color(0, 0.1f * (i + 1), 0);

    /// <summary>
    /// An IdentityManager as a scene holds it, run for a frame so its palettes (Primary(i),
    /// Secondary(i)) and faces are set. Face i is a prefab "Face{i}" with a child image tinted by
    /// IdentityRecolor.
    /// </summary>
    public static GameObject[] Identity(int palettes = 4, int faces = 3)
    {
        Type paletteType = typeof(IdentityManager).GetNestedType("IdentityPalette", BindingFlags.NonPublic);
        Array list = Array.CreateInstance(paletteType, palettes);
        for (int i = 0; i < palettes; i++)
        {
            object palette = Activator.CreateInstance(paletteType);
            Engine.Set(palette, "Primary", Primary(i));
            Engine.Set(palette, "Secondary", Secondary(i));
            list.SetValue(palette, i);
        }
        GameObject[] prefabs = Enumerable.Range(0, faces).Select(i =>
        {
            GameObject face = Engine.Prefab(new GameObject("Face" + i));
            GameObject tint = Part(face.transform, "Tint");
            tint.AddComponent<Image>();
            tint.AddComponent<IdentityRecolor>();
            return face;
        }).ToArray();
        Engine.Build("Identity", g =>
        {
            IdentityManager manager = g.AddComponent<IdentityManager>();
            Engine.Set(manager, "_palettes", list);
            Engine.Set(manager, "_faces", prefabs);
        });
        Engine.Frame();
        return prefabs;
    }

    /// <summary>The one face instance under a face display or face system, and its tint.</summary>
    public static (string name, Color tint) FaceShown(Component holder)
    {
        Assert.Equal(1, holder.transform.childCount);
        Transform face = holder.transform.GetChild(0);
        return (face.name, face.GetComponentInChildren<Image>().color);
    }

    public static GameObject Part(Transform parent, string name)
    {
        GameObject part = new GameObject(name);
        part.transform.SetParent(parent, false);
        return part;
    }

    /// <summary>
    /// The Lobby as its scene holds it (a NetworkObject, the Lobby, the list its rows go under and
    /// the 40-high row prefab with a name text and a face display); setup adds the lobby's children.
    /// </summary>
    public static Lobby Lobby(Action<GameObject> setup = null)
    {
        GameObject row = Engine.Prefab(new GameObject("Row"));
        row.AddComponent<RectTransform>().sizeDelta = new Vector2(300, 40);
        row.AddComponent<LobbyEntry>();
        Part(row.transform, "Name").AddComponent<TMP_Text>();
        Part(row.transform, "Face").AddComponent<FaceDisplay>();
        Lobby lobby = null;
        Engine.Build("Lobby", g =>
        {
            g.AddComponent<NetworkObject>();
            lobby = g.AddComponent<Lobby>();
            Engine.Set(lobby, "_othersList", Part(g.transform, "Others").AddComponent<RectTransform>());
            Engine.Set(lobby, "_othersPrefab", row);
            setup?.Invoke(g);
        });
        return lobby;
    }

    /// <summary>The lobby's rows, in list order.</summary>
    public static LobbyEntry[] Rows(Lobby lobby)
    {
        return Engine.Get<Transform>(lobby, "_othersList").GetComponentsInChildren<LobbyEntry>();
    }

    /// <summary>A field of the lobby's entry for the local player (what it last sent).</summary>
    public static T Local<T>(Lobby lobby, string field)
    {
        return Engine.Get<T>(Engine.Get<object>(lobby, "_localEntry"), field);
    }
}
