using System;

using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

using Xunit;

public class TypingTerminalTests : StandInTest
{
    private TMP_InputField _input;
    private TMP_Text _log;
    private readonly TMP_Text _reply;
    private InputAction _enter;

    public TypingTerminalTests()
    {
        _reply = UiKit.Make("Reply", setup: g => g.Step<ShowText>("_setTo", "unknown command")).GetComponent<TMP_Text>();
    }

    /// <summary>A terminal whose input lowers itself as typed, answering each response by name (name, event or null, skips concat).</summary>
    private void Terminal(string log, params object[] responses)
    {
        ShowText invalid = _reply.GetComponent<ShowText>();
        _log = UiKit.Make("Log", setup: g => g.AddComponent<TMP_Text>().text = log).GetComponent<TMP_Text>();
        Type option = UiKit.Nested<TypingTerminal>("ResponseOption");
        object[] options = new object[responses.Length / 3];
        for (int i = 0; i < options.Length; i++)
        {
            options[i] = UiKit.Data(option, "Response", responses[3 * i], "Event", responses[3 * i + 1], "SkipConcat", responses[3 * i + 2]);
        }
        InputActionReference enter = UiKit.Key(out _enter, "Enter");
        TypingTerminal terminal = UiKit.Make("Input", setup: g => g.Add<TypingTerminal>("_enterInput", enter, "_concatinated", _log,
            "_validResponses", UiKit.Array(option, options), "_invalidResponsePath", invalid)).GetComponent<TypingTerminal>();
        _input = terminal.GetComponent<TMP_InputField>();
        _input.onValueChanged.AddListener(_ => terminal.OnChangeCommand());
    }

    private UnityEvent Says(string text)
    {
        UnityEvent said = new UnityEvent();
        said.AddListener(() => _reply.text = text);
        return said;
    }

    [Fact]
    public void ATypedCommandRunsItsResponseAndJoinsTheLog()
    {
        Terminal("> <br>", "open", Says("doors open"), false);

        _input.text = "OPEN";
        Assert.Equal("open", _input.text);
        _enter.Perform();
        Assert.Equal("doors open", _reply.text);
        Assert.Equal("> open<br>", _log.text);

        _input.text = "Dance";
        _enter.Perform();
        Assert.Equal("unknown command", _reply.text);
        Assert.Equal("> opendance<br>", _log.text);
    }

    [Theory]
    [InlineData("clear", "> <br>", "cleared", "> <br>")]
    [InlineData("look", "> <br>", "unknown command", "> look<br>")]
    [InlineData("open", ">", "first", ">open")]
    public void TheFirstMatchRunsAnEventlessMatchIsInvalidAndSkippedOnesStayOutOfTheLog(string typed, string log, string reply, string logged)
    {
        Terminal(log, "clear", Says("cleared"), true, "look", null, false, "open", Says("first"), false, "open", Says("second"), false);

        _input.text = typed;
        _enter.Perform();
        Assert.Equal(reply, _reply.text);
        Assert.Equal(logged, _log.text);
    }
}
