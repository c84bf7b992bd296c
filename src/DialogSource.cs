/*
 * Plays voice lines through per-speaker AudioSources and reports each newly started line through
 * OnLineChanged. The queue is kept reversed, so its last element is the line now playing. Update
 * pops that line once its clip length plus Spacing has elapsed and starts the next. SpeakLines
 * stacks new lines on top of what is playing, while ReplaceLines discards the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DialogSource : MonoBehaviour
{
    [Serializable]
    private struct DialogSpeaker
    {
        [field: SerializeField]
        public string Name { get; private set; }
        [field: SerializeField]
        public AudioSource VoiceSource { get; private set; }
        [field: SerializeField]
        public DialogLine[] ResumeLines { get; private set; }
    }

    [Serializable]
    public class DialogLine
    {
        [field: SerializeField]
        public float Spacing { get; private set; }
        [field: SerializeField]
        public int SpeakerID { get; private set; }
        [field: SerializeField]
        public AudioClip Line { get; private set; }
        [field: SerializeField]
        public string Subtitle { get; private set; }
    }

    [SerializeField]
    private DialogSpeaker[] _speakers;

    public Action<DialogLine> OnLineChanged { get; set; }

    /// <summary>
    /// Reversed order: index Count-1 is the playing line, and index 0 plays last.
    /// </summary>
    private List<DialogLine> _queuedLines = new List<DialogLine>();
    private float _lineWait;

    private void Update()
    {
        if (_queuedLines.Count > 0)
        {
            _lineWait += Time.deltaTime;
            var current = _queuedLines.Last();
            if (current != null)
            {
                // For example, a 2.5 s clip with 0.5 Spacing advances after 3 s.
                if (_lineWait >= current.Line.length + current.Spacing)
                {
                    _queuedLines.RemoveAt(_queuedLines.Count - 1);
                    if (_queuedLines.Count > 0)
                    {
                        var line = _queuedLines.Last();
                        _lineWait = 0.0f;
                        _speakers[line.SpeakerID].VoiceSource.clip = line.Line;
                        _speakers[line.SpeakerID].VoiceSource.Play();
                        OnLineChanged(line);
                    }
                }
            }
        }
    }

    public void SpeakLines(DialogLine[] lines)
    {
        // When a different speaker cuts in, one of the interrupted speaker's ResumeLines is queued
        // beneath the new lines. For example, queue [C2, C1] with C1 playing and new lines [N1,
        // N2] becomes [C2, C1, R, N2, N1]. It plays N1, N2 and R, then C1 again from its start,
        // then C2.
        if (_queuedLines.Count > 0 && _queuedLines.Last().SpeakerID != lines[0].SpeakerID)
        {
            var speaker = _speakers[_queuedLines.Last().SpeakerID];
            _queuedLines.Add(speaker.ResumeLines.PickRandom());
        }

        var appendedLines = _queuedLines.Concat(lines.Reverse());
        _queuedLines = appendedLines.ToList();

        // lines must be non-empty, and its first entry starts at once on that speaker's source.
        var line = lines[0];
        _lineWait = 0.0f;
        _speakers[line.SpeakerID].VoiceSource.clip = line.Line;
        _speakers[line.SpeakerID].VoiceSource.Play();
        OnLineChanged(line);
    }

    public void ReplaceLines(DialogLine[] lines)
    {
        _queuedLines = lines.Reverse().ToList();
        var line = lines[0];
        _lineWait = 0.0f;
        _speakers[line.SpeakerID].VoiceSource.clip = line.Line;
        _speakers[line.SpeakerID].VoiceSource.Play();
        OnLineChanged(line);
    }

    public string[] GetSpeakerNames()
    {
        return _speakers.Select(speaker => speaker.Name).ToArray();
    }
}
