/*
 * Shows a subtitle per speaker for each line the DialogSource starts. Each subtitle clears after
 * its clip length plus _speakTimeExtension. _speakTime is a running clock, and each speaker slot
 * stores the clock time at which to clear it.
 */
using TMPro;
using UnityEngine;

public class Subtitles : MonoBehaviour
{
    [SerializeField]
    private DialogSource _toSub;

    private string[] _voiceNames;

    [SerializeField]
    private TMP_Text[] _speakerSubtitles;
    /// <summary>
    /// -1 means nothing pending; slots start at 0, so every text is cleared on the first frame.
    /// </summary>
    private float[] _speakerTimestamps;

    private float _speakTime;
    [SerializeField]
    private float _speakTimeExtension;

    private void Start()
    {
        _toSub.OnLineChanged += OnShowNewSubtitle;

        _voiceNames = _toSub.GetSpeakerNames();
        _speakerTimestamps = new float[_speakerSubtitles.Length];
    }

    private void OnDestroy()
    {
        _toSub.OnLineChanged -= OnShowNewSubtitle;
    }

    private void Update()
    {
        _speakTime += Time.deltaTime;

        for (int i = 0; i < _speakerTimestamps.Length; ++i)
        {
            if (_speakerTimestamps[i] != -1 && _speakTime > _speakerTimestamps[i])
            {
                _speakerSubtitles[i].text = null;
                _speakerTimestamps[i] = -1;
            }
        }
    }

    private void OnShowNewSubtitle(DialogSource.DialogLine newLine)
    {
        _speakerSubtitles[newLine.SpeakerID].text = _voiceNames[newLine.SpeakerID] + ":<color=#ffffff> " + newLine.Subtitle;
        // For example, at clock 12 a 3 s clip with a 1 s extension clears at 16.
        _speakerTimestamps[newLine.SpeakerID] = _speakTime + _speakTimeExtension + newLine.Line.length;
    }
}
