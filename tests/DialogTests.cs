/*
 * Checks dialog playback end to end: one DialogSource with two speakers gets lines from a simple
 * trigger, a timed trigger, inverse triggers and direct calls, and a Subtitles component shows
 * them per speaker. The test runs with fixed frame times and records each subtitle passed to
 * OnLineChanged, then checks the whole order as one string.
 */
using System.Collections.Generic;

using TMPro;

using UnityEngine;

using Xunit;

public class DialogTests : StandInTest
{
    /// <summary>
    /// The clip holds 250 samples at 1000 Hz, 0.25 s long, and is named after its subtitle.
    /// </summary>
    private static DialogSource.DialogLine Line(int speaker, string subtitle, float spacing = 0f) =>
        UiKit.Data<DialogSource.DialogLine>("Spacing", spacing, "SpeakerID", speaker, "Line", AudioClip.Create(subtitle, 250, 1, 1000, false), "Subtitle", subtitle);

    // Lines of 1/4 s in frames of 1/8 s.
    [Fact]
    public void APlayerEnteringTriggersSpeaksTheirLinesOnceOnTheirConditionsWithSubtitles()
    {
        // Each 0.25 s line spans two frames.
        Engine.FrameTime = 0.125f;
        AudioSource[] voices = { new GameObject("Ada").AddComponent<AudioSource>(), new GameObject("Bo").AddComponent<AudioSource>() };
        // Each speaker gets a resume line named after them; Bo's shows up in the final order.
        object[] Speaker(int i) => new object[] { "Name", voices[i].name, "VoiceSource", voices[i], "ResumeLines", new[] { Line(i, voices[i].name + "Resumes") } };
        DialogSource source = UiKit.Make<DialogSource>("_speakers", UiKit.Nested<DialogSource>("DialogSpeaker", Speaker(0), Speaker(1)));
        List<string> said = new();
        source.OnLineChanged += line => said.Add(line.Subtitle);
        PlayerRig player = UiKit.Player();
        TMP_Text[] subtitles = { UiKit.Make<TMP_Text>(), UiKit.Make<TMP_Text>() };
        // The extension keeps a subtitle up 0.25 s past its line, so Ada's Hello is still shown
        // when Bo starts.
        UiKit.Make<Subtitles>("_toSub", source, "_speakerSubtitles", subtitles, "_speakTimeExtension", 0.25f);
        // Hello carries 0.25 s of spacing, so Bo's Hi waits for it.
        BoxCollider simple = UiKit.Trigger(5, g => g.Add<SimpleDialogTrigger>("_toSpeak", source, "_triggeredLines", new[] { Line(0, "Hello", 0.25f), Line(1, "Hi") }));
        // The timed trigger picks a line by how long the player has been around: after 1 s,
        // between the short and long limits, it says medium and then its default line.
        BoxCollider timed = UiKit.Trigger(-5, g => g.Add<TimedDialogTrigger>("_toSpeak", source, "_shortLines", new[] { Line(0, "short") }, "_shortTime", 0.5f,
            "_mediumLines", new[] { Line(0, "medium") }, "_longTime", 2f, "_longLines", new[] { Line(0, "long") }, "_defaultLines", new[] { Line(1, "end") }));
        // Inverse triggers wait 0.5 s.
        BoxCollider Inverse(float z, string line) => UiKit.Trigger(z, g => g.Add<InverseDialogTrigger>("_toSpeak", source, "_waitTime", 0.5f, "TriggeredLines", new[] { Line(0, line) }));
        BoxCollider left = Inverse(10, "left"), stayed = Inverse(-10, "stayed");

        UiKit.Enter(player, simple);
        // A subtitle is the speaker's name, a white colour tag and the text.
        Assert.Equal((true, "Ada:<color=#ffffff> Hello"), (voices[0].isPlaying, subtitles[0].text));
        Engine.Run(0.25f);
        Assert.False(voices[1].isPlaying);
        Engine.Frame();
        Assert.Equal((true, "Bo:<color=#ffffff> Hi", "Ada:<color=#ffffff> Hello"), (voices[1].isPlaying, subtitles[1].text, subtitles[0].text));
        Engine.Frame();
        Assert.Null(subtitles[0].text);
        UiKit.Enter(player, timed);
        Engine.Run(1f);
        // Left is entered again after leaving; its line never appears in said, while stayed,
        // entered once and held for 0.5 s, is spoken.
        UiKit.Enter(player, left);
        UiKit.Enter(player, simple);
        UiKit.Enter(player, left);
        Engine.Run(0.5f);
        UiKit.Enter(player, stayed);
        Engine.Run(0.5f);
        // SpeakLines queues a line directly; ReplaceLines then swaps in Bo's bye.
        source.SpeakLines(new[] { Line(0, "again") });
        Engine.Run(0.25f);
        source.ReplaceLines(new[] { Line(1, "bye") });
        Engine.Run(0.5f);
        Assert.Equal("Hello Hi medium end BoResumes Hi stayed again stayed bye", string.Join(" ", said));
    }
}
