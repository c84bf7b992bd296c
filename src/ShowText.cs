using TMPro;
using UnityEngine;

/// <summary>
/// (Path) Sets text on enable, then moves on to next path if it has one.
/// </summary>
[RequireComponent(typeof(TMP_Text))]
public class ShowText: BehaviourPath {
    [SerializeField]
    private string _setTo;

    /// <summary>
    /// Replaces the whole text rather than appending, then advances in the same frame.
    /// </summary>
    private void OnEnable() {
        GetComponent<TMP_Text>().text = _setTo;
        NextPath();
    }
}
