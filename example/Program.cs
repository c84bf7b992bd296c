// The start: does the engine's part and no more. It makes the NetworkManager's object, registers
// the builders of the Startup and Title scenes, loads Startup and runs frames for a few seconds
// of game time (or until the game quits), printing each scene as it loads.
using System;

using Unity.Netcode;
using Unity.Netcode.Transports.UTP;

using UnityEngine;

public static class Example
{
    public static int Main()
    {
        Engine.Reset();
        Engine.SceneLoaded += sceneName => Console.WriteLine("Scene loaded: " + sceneName);

        Engine.Build("NetworkManager", manager =>
        {
            manager.AddComponent<UnityTransport>();
            manager.AddComponent<NetworkManager>();
        });

        Engine.RegisterScene("Startup", () => Engine.Build("Startup", startup => startup.AddComponent<Startup>()));
        Engine.RegisterScene("Title", () => Engine.Build("Main Menu", menu => menu.AddComponent<MainMenu>()));

        UnityEngine.SceneManagement.SceneManager.LoadScene("Startup");
        Engine.Run(3f);
        Console.WriteLine($"Ran {Time.time:0.00} s of game time; active scene: {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}");
        return 0;
    }
}
