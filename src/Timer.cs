using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class Timer : MonoBehaviour
{
    private TMP_Text _timerDisplay;

    private float _startTime = -1;

    [SerializeField] private float _totalSeconds;

    /// <summary>Gets the amount of time left before the timer has reached it's cut-off time. Given as a fractional number of seconds.</summary>
    public float TimeRemaining
    {
        // A value of -1 means Start has not run yet, so the full duration is reported.
        get { return _startTime == -1 ? _totalSeconds : (_startTime - Time.time) + _totalSeconds; }
    }

    // Start is called before the first frame update
    void Start()
    {
        _timerDisplay = GetComponent<TMP_Text>();
        _startTime = Time.time;
    }

    // Update is called once per frame
    void Update()
    {
        // Clamped at zero, so the display stops at 00:00. For example, 125.7 s shows as "02:05".
        _timerDisplay.text = Mathf.Max(0, Mathf.FloorToInt(TimeRemaining / 60f)).ToString("D2") + ":" + Mathf.Max(0, Mathf.FloorToInt(TimeRemaining % 60f)).ToString("D2");
    }
}
