using System.Collections.Generic;

using TMPro;

using UnityEngine;

using Xunit;

public class DialogTests : StandInTest
{
    private readonly List<string> _said = new List<string>();
    private readonly DialogSource _source;
    private readonly AudioSource[] _voices = new AudioSource[2];

    /// <summary>A dialog source with speakers Ada (0) and Bo (1), each with one resume line; every announced line is recorded.</summary>
    public DialogTests()
    {
        object[] speakers = new object[2];
        for (int i = 0; i < 2; i++)
        {
            string name = i == 0 ? "Ada" : "Bo";
            _voices[i] = new GameObject(name + " Voice").AddComponent<AudioSource>();
            speakers[i] = UiKit.Data(UiKit.Nested<DialogSource>("DialogSpeaker"), "Name", name, "VoiceSource", _voices[i], "ResumeLines", new[] { Line(i, name + "Resumes") });
        }
        _source = Engine.Build("Dialog", g => g.Add<DialogSource>("_speakers", UiKit.Array(UiKit.Nested<DialogSource>("DialogSpeaker"), speakers))).GetComponent<DialogSource>();
        _source.OnLineChanged += line => _said.Add(line.Subtitle);
    }

    private static DialogSource.DialogLine Line(int speaker, string subtitle, float seconds = 0.25f, float spacing = 0f)
    {
        return UiKit.Data<DialogSource.DialogLine>("Spacing", spacing, "SpeakerID", speaker, "Line", UiKit.Clip(seconds), "Subtitle", subtitle);
    }

    [Fact]
    public void ThePlayerEnteringATriggerSpeaksItsLinesOnceWithSubtitles()
    {
        PlayerRig player = UiKit.Player();
        TMP_Text[] subtitles = { UiKit.Make("Ada Line").AddComponent<TMP_Text>(), UiKit.Make("Bo Line").AddComponent<TMP_Text>() };
        UiKit.Make("Subtitles", setup: g => g.Add<Subtitles>("_toSub", _source, "_speakerSubtitles", subtitles, "_speakTimeExtension", 0.5f));
        DialogSource.DialogLine[] lines = { Line(0, "Hello", 1f, 0.5f), Line(1, "Hi", 2f) };
        BoxCollider trigger = UiKit.Trigger(5, g => g.Add<SimpleDialogTrigger>("_toSpeak", _source, "_triggeredLines", lines));
        Engine.Frame(0.25f);

        UiKit.Enter(trigger, player, 0.25f);
        Assert.Same(lines[0].Line, _voices[0].clip);
        Assert.True(_voices[0].isPlaying);
        Assert.Equal("Ada:<color=#ffffff> Hello", subtitles[0].text);

        Engine.Run(1f, 0.25f);
        Assert.False(_voices[1].isPlaying);
        Engine.Frame(0.25f);
        Assert.False(_voices[0].isPlaying);
        Assert.True(_voices[1].isPlaying);
        Assert.Equal("Bo:<color=#ffffff> Hi", subtitles[1].text);
        Assert.Equal("Ada:<color=#ffffff> Hello", subtitles[0].text);
        Engine.Frame(0.25f);
        Assert.Null(subtitles[0].text);

        UiKit.Exit(player);
        UiKit.Enter(trigger, player);
        Engine.Run(3f, 0.25f);
        Assert.Equal(new[] { "Hello", "Hi" }, _said);
        Assert.Null(subtitles[1].text);
    }

    [Theory]
    [InlineData(1, false, "A1 B1 AdaResumes A1 A2")]
    [InlineData(0, false, "A1 B1 A1 A2")]
    [InlineData(1, true, "A1 B1")]
    public void SpeakingOverAnotherSpeakerQueuesAResumeLineAndTheCutLineWhileReplacingDropsAll(int speaker, bool replace, string heard)
    {
        _source.SpeakLines(new[] { Line(0, "A1"), Line(0, "A2") });
        Engine.Frame(0.1f);
        DialogSource.DialogLine[] cutIn = { Line(speaker, "B1") };
        if (replace)
        {
            _source.ReplaceLines(cutIn);
        }
        else
        {
            _source.SpeakLines(cutIn);
        }

        Engine.Run(2f, 0.25f);
        Assert.Equal(heard, string.Join(" ", _said));
    }

    [Theory]
    [InlineData(1f, "short end")]
    [InlineData(3f, "medium end")]
    [InlineData(6f, "long end")]
    public void TheTimedTriggerPicksItsLinesByTimeEnabledThenItsDefaultLines(float waited, string heard)
    {
        PlayerRig player = UiKit.Player();
        BoxCollider trigger = UiKit.Trigger(5, g => g.Add<TimedDialogTrigger>("_toSpeak", _source,
            "_shortLines", new[] { Line(0, "short") }, "_shortTime", 2f, "_mediumLines", new[] { Line(0, "medium") }, "_longTime", 5f,
            "_longLines", new[] { Line(0, "long") }, "_defaultLines", new[] { Line(1, "end") }));
        Engine.Run(waited, 0.25f);

        UiKit.Enter(trigger, player, 0.25f);
        Engine.Run(1f, 0.25f);
        Assert.Equal(heard, string.Join(" ", _said));
    }

    [Theory]
    [InlineData(false, "wait up")]
    [InlineData(true, "")]
    public void TheInverseTriggerSpeaksOnlyIfThePlayerStaysForItsWait(bool leaves, string heard)
    {
        PlayerRig player = UiKit.Player();
        BoxCollider trigger = UiKit.Trigger(5, g => g.Add<InverseDialogTrigger>("_toSpeak", _source,
            "_waitTime", 2f, "TriggeredLines", new[] { Line(0, "wait up") }));
        UiKit.Enter(trigger, player);
        Engine.Run(1.5f, 0.25f);
        if (leaves)
        {
            UiKit.Exit(player);
            UiKit.Enter(trigger, player);
        }

        Engine.Run(3f, 0.25f);
        Assert.Equal(heard, string.Join(" ", _said));
    }
}
