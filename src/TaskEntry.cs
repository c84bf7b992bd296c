using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Information about a specific task in the task list.
/// </summary>
public class TaskEntry: MonoBehaviour {
    [SerializeField]
    private TMP_Text _taskName;

    [SerializeField]
    private TMP_Text _taskLocation;

    [SerializeField]
    private Image[] _taskRequirements;

    /// <summary>
    /// Info object to update with info when opened.
    /// </summary>
    public TaskInfo ToShowInfo { get; set; }

    /// <summary>
    /// RepairTask this object is showing.
    /// </summary>
    public RepairTask Representing { get; set; }

    /// <summary>
    /// Representing must be assigned before Start, which runs after Instantiate returns.
    /// </summary>
    private void Start() {
        _taskName.text = Representing.ListedName;
        _taskLocation.text = $"({Representing.ListedLocation})";
        // Images are only brightened, never dimmed, so the prefab's default colour marks unmet
        // requirements. ListedRequirements needs at least as many entries as there are images.
        for (int i = 0; i < _taskRequirements.Length; i++) {
            if (Representing.ListedRequirements[i]) {
                _taskRequirements[i].color = Color.white;
            }
        }
    }

    public void OnClicked() {
        ToShowInfo.ShowNewInfo(Representing);
    }
}
