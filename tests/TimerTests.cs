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
        MakeNetworkManager().StartHost();
        using TcpClient remote = Net.Join();
        PlayerBuilder.SpawnLocal(Vector3.zero);
        NetworkObject kept = Engine.Build("Kept", g => g.AddComponent<NetworkObject>()).GetComponent<NetworkObject>();
        kept.transform.SetParent(NetworkManager.Singleton.transform);
        kept.Spawn();
        Material warn = new Material { name = "Warn" }, over = new Material { name = "Over" };
        Timer timer = UiKit.Make("Timer", setup: g => g.Add<Timer>("_totalSeconds", 10f)).GetComponent<Timer>();
        Image screen = UiKit.Make("Game Over", setup: g =>
        {
            g.AddComponent<Image>().color = new Color(1, 1, 1, 0);
            g.Add<GameOver>("_gameTimer", timer, "_warnEffect", warn, "_timeRemainingForWarn", 6f, "_gameOverEffect", over,
                "_timeRemainingForGameover", 3f, "_timeRemainingForLobbyReturn", 1f);
        }).GetComponent<Image>();
        TMP_Text shown = timer.GetComponent<TMP_Text>();

        Engine.Frame(0.5f);
        Assert.Equal("00:10", shown.text);
        Assert.Equal(0f, screen.color.a);
        Engine.Run(4.5f, 0.5f);
        Assert.Equal("00:05", shown.text);
        Assert.Equal((Color.white, warn), (screen.color, screen.material));
        Engine.Run(3f, 0.5f);
        Assert.Equal("00:02", shown.text);
        Assert.Same(over, screen.material);
        Assert.NotEqual("Lobby", SceneManager.GetActiveScene().name);

        Engine.Run(2f, 0.5f);
        Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
        Assert.True(kept == null && timer == null);
        Assert.EndsWith("scene Lobby\n", Net.Receive(remote, 3));
    }

    [Theory]
    [InlineData(125.7f, 0f, "02:05")]
    [InlineData(10f, 12f, "00:00")]
    public void TheTimerShowsMinutesAndSecondsLeftStoppingAtZero(float total, float elapsed, string shown)
    {
        Timer timer = UiKit.Make("Timer", setup: g => g.Add<Timer>("_totalSeconds", total)).GetComponent<Timer>();
        Engine.Frame(0f);
        Engine.Run(elapsed, 0.25f);
        Assert.Equal(shown, timer.GetComponent<TMP_Text>().text);
    }
}
