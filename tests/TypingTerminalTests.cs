/*
 * Types a command into a terminal's input field and performs enter, then checks which reply ran
 * and what the log shows. The cases are an upper-case match, a match whose option skips the log,
 * and an unknown word.
 */
using TMPro;

using UnityEngine.Events;
using UnityEngine.InputSystem;

using Xunit;

public class TypingTerminalTests : StandInTest
{
    [Theory]
    [InlineData("OPEN", "> <br>", "opened", "> open<br>")]
    [InlineData("clear", "> <br>", "invalid", "> <br>")]
    [InlineData("dance", ">", "invalid", ">dance")]
    public void ATypedCommandRunsTheFirstMatchOrTheInvalidPathAndJoinsTheLog(string typed, string log, string reply, string logged)
    {
        // The invalid path is a disabled ShowText step that writes "invalid" into this text when
        // it runs.
        TMP_Text shown = UiKit.Make("Reply", setup: g => g.Step<ShowText>("_setTo", "invalid")).GetComponent<TMP_Text>();
        UnityEvent opened = new();
        opened.AddListener(() => shown.text = "opened");
        InputAction enter = new();
        TMP_Text concatenated = UiKit.Make<TMP_Text>("text", log);
        // Two options share "open"; only the first, which raises opened, is expected to answer.
        TypingTerminal terminal = UiKit.Make<TypingTerminal>("_enterInput", InputActionReference.Create(enter), "_concatinated", concatenated, "_invalidResponsePath", shown.GetComponent<ShowText>(),
            "_validResponses", UiKit.Nested<TypingTerminal>("ResponseOption",
                new object[] { "Response", "clear", "SkipConcat", true }, new object[] { "Response", "open", "Event", opened }, new object[] { "Response", "open" }));
        TMP_InputField input = terminal.GetComponent<TMP_InputField>();
        input.onValueChanged.AddListener(_ => terminal.OnChangeCommand());

        input.text = typed;
        enter.Perform();
        Assert.Equal((reply, logged), (shown.text, concatenated.text));
    }
}
