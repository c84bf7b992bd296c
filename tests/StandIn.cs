using System;
using System.Globalization;
using System.IO;
using System.Reflection;

using Unity.Netcode;
using Unity.Netcode.Transports.UTP;

using UnityEngine;

using Xunit;

// The stand-in has one engine, one clock and one network session: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: a reset stand-in with its data folder in a temporary directory.
/// </summary>
public abstract class StandInTest : IDisposable
{
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
    private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

    protected StandInTest()
    {
        Engine.Reset();
        Application.persistentDataPath = DataPath;
    }

    public virtual void Dispose()
    {
        CultureInfo.CurrentCulture = _culture; // a test may have changed it, even one that failed
        Engine.Reset();
        if (Directory.Exists(DataPath))
        {
            Directory.Delete(DataPath, true);
        }
    }

    /// <summary>Sets a static field of a game class, which keeps its value across tests.</summary>
    protected static void SetStatic(Type type, string field, object value)
    {
        type.GetField(field, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);
    }

    /// <summary>The NetworkManager's object as the start makes it, kept across scene loads; its transport uses a free port.</summary>
    public static NetworkManager MakeNetworkManager()
    {
        NetworkManager manager = null;
        Engine.Build("NetworkManager", g =>
        {
            g.AddComponent<UnityTransport>().ConnectionData.Port = FreePort();
            manager = g.AddComponent<NetworkManager>();
        });
        return manager;
    }

    /// <summary>A port on 127.0.0.1 that nothing listens on now.</summary>
    public static ushort FreePort()
    {
        System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        ushort port = (ushort)((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
