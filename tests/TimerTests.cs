/*
 * Runs a 61.5 s match timer beside a game-over screen whose warn, game-over and lobby-return marks
 * sit at 61, 60 and 59 s left. It steps time and checks the shown minutes and seconds, the
 * screen's color and material, the active scene and what a joined client receives.
 */
using System.Net.Sockets;

using TMPro;

using Unity.Netcode;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Xunit;

public class TimerTests : StandInTest
{
    [Fact]
    public void TheMatchTimerCountsDownWarnsEndsAndTheServerReturnsEveryoneToTheLobby()
    {
        PlayerBuilder.SpawnLocal(Vector3.zero);
        using TcpClient remote = Net.Join();
        // A spawned object parented under the network manager; the last checks expect it gone,
        // along with the timer, once the lobby loads.
        NetworkObject kept = UiKit.Make<NetworkObject>();
        kept.transform.SetParent(NetworkManager.Singleton.transform);
        kept.Spawn();
        Material warn = new(), over = new();
        Timer timer = UiKit.Make<Timer>("_totalSeconds", 61.5f);
        // A 1 s timer whose text must read 00:00 once its time is spent.
        TMP_Text shown = timer.GetComponent<TMP_Text>(), spare = UiKit.Make<Timer>("_totalSeconds", 1f).GetComponent<TMP_Text>();
        Image screen = UiKit.Make<GameOver>("_gameTimer", timer, "_warnEffect", warn, "_timeRemainingForWarn", 61f,
            "_gameOverEffect", over, "_timeRemainingForGameover", 60f, "_timeRemainingForLobbyReturn", 59f).GetComponent<Image>();
        screen.color = Color.clear;

        Engine.Frame(0.5f);
        Assert.Equal(("01:01", Color.clear), (shown.text, screen.color));
        Engine.Run(1f, 0.5f);
        Assert.Equal(("01:00", Color.white, warn), (shown.text, screen.color, screen.material));
        Engine.Run(1f, 0.5f);
        Assert.Equal(("00:59", over, "", "00:00"), (shown.text, screen.material, SceneManager.GetActiveScene().name, spare.text));
        Engine.Run(1f, 0.5f);
        Assert.Equal(("Lobby", true), (SceneManager.GetActiveScene().name, kept == null && shown == null));
        Assert.EndsWith("scene Lobby\n", Net.Receive(remote, 3));
    }
}
