/*
 * Shows one repair task's name, location, caption, instructions and requirement icons, and listens
 * to that task's state changes so the panel hides itself once the task stops being problematic.
 * Only one task is listened to at a time: showing a new task unsubscribes the previous one.
 */
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A feature of the task menu that contains information on one task.
/// </summary>
public class TaskInfo: MonoBehaviour {
    private RepairTask _currentTask;
    [SerializeField]
    private TMP_Text _nameLocationText;
    
    [SerializeField]
    private TMP_Text _captionText;
    
    [SerializeField]
    private TMP_Text _instructionsText;
    
    [SerializeField]
    private Image[] _requirementsImages;

    /// <summary>
    /// Displays information about a new task on the screen.
    /// </summary>
    /// <param name="task">New task to display information on</param>
    public void ShowNewInfo(RepairTask task) {
        gameObject.SetActive(true);
        if (_currentTask != null) {
            _currentTask.OnTaskStateChange -= OnShownTaskCompleted;
        }
        _currentTask = task;
        task.OnTaskStateChange += OnShownTaskCompleted;
        _nameLocationText.text = $"{task.ListedName} in {task.ListedLocation}";
        _captionText.text = task.ListedCaption;
        StringBuilder instructionsCompile = new StringBuilder();
        // Each instruction becomes its own line with a "> " prefix, so ["A", "B"] gives "> A" and
        // "> B" on separate lines.
        foreach (string instruction in task.ListedInstructions) {
            instructionsCompile.Append("> ");
            instructionsCompile.AppendLine(instruction);
        }
        
        _instructionsText.text = instructionsCompile.ToString();
        // Requirement flags are read by image index, so ListedRequirements needs at least as many
        // entries as there are images; unmet requirements are drawn at 20% alpha.
        for (int i = 0; i < _requirementsImages.Length; i++) {
            if (task.ListedRequirements[i]) {
                _requirementsImages[i].color = Color.white;
            } else {
                _requirementsImages[i].color = new Color(1, 1, 1, 0.2f);
            }
        }
    }

    private void OnShownTaskCompleted(RepairTask changing) {
        if (!changing.IsProblematic) {
            gameObject.SetActive(false);
            _currentTask.OnTaskStateChange -= OnShownTaskCompleted;
            _currentTask = null;
        }
    }
}
