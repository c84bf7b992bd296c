/*
 * Helpers for network tests. They reach the NetworkManager singleton, its UnityTransport port and
 * the active scene, and pump frames until a condition holds or five seconds pass. They also open
 * raw loopback TCP connections that act as a remote client or host exchanging newline-ended text
 * lines. Builders recreate the Title menu, an IdentityManager with four palettes and three faces,
 * and a Lobby with its row prefab, writing non-public fields and nested types through reflection.
 * ShowPeers and Local reach into the lobby's private RPC and entry state.
 */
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
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Network test helpers.
public static class Net
{
	public static NetworkManager Session => NetworkManager.Singleton;
	public static string ActiveScene => SceneManager.GetActiveScene().name;
	public static UnityTransport Transport => Session.GetComponent<UnityTransport>();

	public static T[] Found<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.InstanceID);

	public static void FramesUntil(Func<bool> done)
	{
		// The deadline is wall-clock time; the assert fails the test on the first check past it
		// while done is still false.
		DateTime end = DateTime.UtcNow.AddSeconds(5);
		while (!done())
		{
			Assert.True(DateTime.UtcNow < end, "timed out");
			Thread.Sleep(1);
			Engine.Frame();
		}
	}

	// A remote client, run until the host has accepted it.
	public static TcpClient Join()
	{
		// Counted before connecting, so the wait looks for one more connected id.
		int before = Session.ConnectedClientsIds.Count;
		TcpClient client = new TcpClient();
		client.Connect(IPAddress.Loopback, Transport.ConnectionData.Port);
		FramesUntil(() => Session.ConnectedClientsIds.Count > before);
		return client;
	}

	/// <summary>
	/// Reads byte by byte, one char per byte, until count newlines have arrived; the 5000 ms
	/// ReceiveTimeout bounds each blocking read.
	/// </summary>
	public static string Receive(TcpClient client, int count)
	{
		client.ReceiveTimeout = 5000;
		string text = "";
		while (text.Count(c => c == '\n') < count)
			text += (char)client.GetStream().ReadByte();
		return text;
	}

	public static TcpListener RemoteHost()
	{
		// Listens on the transport's own port, so a client started afterwards connects here.
		TcpListener host = new TcpListener(IPAddress.Loopback, Transport.ConnectionData.Port);
		host.Start();
		return host;
	}

	// Accepts the client (started by start), sends its id and scene, waits for the scene.
	public static TcpClient Serve(TcpListener host, ulong id, string scene, Func<bool> start = null)
	{
		start?.Invoke();
		// Pending must already be true, so start has to make the client connect before Serve
		// accepts it.
		Assert.True(host.Pending());
		TcpClient client = host.AcceptTcpClient();
		// For example, Serve(host, 3, "Lobby") sends "id 3\nscene Lobby\n" and then waits for
		// Lobby to load.
		client.GetStream().Write(Encoding.UTF8.GetBytes($"id {id}\nscene {scene}\n"));
		FramesUntil(() => ActiveScene == scene);
		return client;
	}

	// Loads Title with its main menu.
	public static MainMenu TitleScene()
	{
		// Registers a factory so that loading Title builds a main menu whose connect-fail path is
		// a disabled BehaviourPath.
		Engine.RegisterScene("Title", () => Engine.Build("Main Menu", g => Engine.Set(g.AddComponent<MainMenu>(), "_pathConnectFail", Path(g))));
		SceneManager.LoadScene("Title");
		Engine.Frame();
		// Single throws unless exactly one main menu exists.
		return Found<MainMenu>().Single();
	}

	// A scene object holding a T with the given serialized fields.
	public static T Build<T>(params (string field, object value)[] fields) where T : Component
	{
		return Engine.Build(typeof(T).Name, g =>
		{
			T component = g.AddComponent<T>();
			Array.ForEach(fields, f => Engine.Set(component, f.field, f.value));
		}).GetComponent<T>();
	}

	public static BehaviourPath Path(GameObject on)
	{
		BehaviourPath path = on.AddComponent<BehaviourPath>();
		path.enabled = false;
		return path;
	}

	/// <summary>
	/// Primary(0) is (0.1, 0, 0) and Primary(3) is (0.4, 0, 0); each index gets its own red or
	/// green level.
	/// </summary>
	public static Color Primary(int i) => new Color(0.1f * (i + 1), 0, 0);
	public static Color Secondary(int i) => new Color(0, 0.1f * (i + 1), 0);

	// Palettes (Primary(i), Secondary(i)), i < 4; faces Face0..2 with a recoloured image.
	public static GameObject[] Identity()
	{
		Type paletteType = typeof(IdentityManager).GetNestedType("IdentityPalette", BindingFlags.NonPublic);
		// The array is typed to the non-public IdentityPalette so that it matches the manager's
		// field.
		Array palettes = Array.CreateInstance(paletteType, 4);
		for (int i = 0; i < 4; i++)
		{
			object palette = Activator.CreateInstance(paletteType);
			Engine.Set(palette, "Primary", Primary(i));
			Engine.Set(palette, "Secondary", Secondary(i));
			palettes.SetValue(palette, i);
		}
		GameObject[] faces = Enumerable.Range(0, 3).Select(i =>
		{
			GameObject face = Engine.Prefab(new GameObject("Face" + i));
			Part(face.transform, "Tint").AddComponent<Image>().gameObject.AddComponent<IdentityRecolor>();
			return face;
		}).ToArray();
		Build<IdentityManager>(("_palettes", palettes), ("_faces", faces));
		Engine.Frame();
		return faces;
	}

	public static (string name, Color tint) FaceShown(Component holder)
	{
		// The holder must have exactly one child, which is the face shown.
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

	// The Lobby as its scene holds it (rows 40 high); setup adds children.
	public static Lobby Lobby(Action<GameObject> setup = null)
	{
		GameObject row = Engine.Prefab(new GameObject("Row"));
		row.AddComponent<RectTransform>().sizeDelta = new Vector2(300, 40);
		row.AddComponent<LobbyEntry>();
		Part(row.transform, "Name").AddComponent<TMP_Text>();
		Part(row.transform, "Face").AddComponent<FaceDisplay>();
		return Engine.Build("Lobby", g =>
		{
			g.AddComponent<NetworkObject>();
			Lobby lobby = g.AddComponent<Lobby>();
			Engine.Set(lobby, "_othersList", Part(g.transform, "Others").AddComponent<RectTransform>());
			Engine.Set(lobby, "_othersPrefab", row);
			setup?.Invoke(g);
		}).GetComponent<Lobby>();
	}

	public static LobbyEntry[] Rows(Lobby lobby) => Engine.Get<Transform>(lobby, "_othersList").GetComponentsInChildren<LobbyEntry>();

	// What the lobby last sent for the local player.
	public static T Local<T>(Lobby lobby, string field) => Engine.Get<T>(Engine.Get<object>(lobby, "_localEntry"), field);

	// The server's ShowPeersRPC to one client.
	public static void ShowPeers(Lobby lobby, ulong to, params (ulong id, string name, int face, int palette)[] peers)
	{
		Type entryType = typeof(Lobby).GetNestedType("UnbuiltEntry", BindingFlags.NonPublic);
		Array entries = Array.CreateInstance(entryType, peers.Length);
		for (int i = 0; i < peers.Length; i++)
		{
			// UnbuiltEntry is built through a constructor that takes the peer id; the sent fields
			// are filled afterwards.
			object entry = Activator.CreateInstance(entryType, peers[i].id);
			Engine.Set(entry, "SentName", peers[i].name);
			Engine.Set(entry, "SentFace", peers[i].face);
			Engine.Set(entry, "SentPalette", peers[i].palette);
			entries.SetValue(entry, i);
		}
		// Calls the private RPC directly, with RpcParams aimed at the single client to.
		typeof(Lobby).GetMethod("ShowPeersRPC", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(lobby, new object[] { entries, (RpcParams)lobby.RpcTarget.Single(to, RpcTargetUse.Temp) });
	}

	// Client 1's player object.
	public static PlayerIdentity RemotePlayer()
	{
		GameObject player = UnityEngine.Object.Instantiate(PlayerBuilder.Prefab().Root);
		// Spawned as the player object of client 1.
		player.GetComponent<NetworkObject>().SpawnAsPlayerObject(1);
		return player.GetComponent<PlayerIdentity>();
	}
}
