/*
 * Lists every currently problematic task as a vertical stack of entries, rebuilding the whole list
 * when the menu is enabled and whenever any task changes state. Each entry gets the shared info
 * area, so clicking it shows that task's details.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Displays the task list menu.
/// </summary>
public class TaskList: ActiveMenu {
    [SerializeField]
    private MechTasks _tasksSource;

    [SerializeField]
    private GameObject _entry;

    [SerializeField]
    private RectTransform _listRect;

    private float _entryHeight;

    /// <summary>
    /// Info display of the task list.
    /// </summary>
    [SerializeField]
    private TaskInfo _infoArea;
    private List<GameObject> _existingEntries = new();

    protected override void Start() {
        base.Start();
        RectTransform entryRect = _entry.GetComponent<RectTransform>();
        // Row spacing is the entry prefab's height minus its anchored y; for example, height 40 at
        // y -5 gives 45 per row.
        _entryHeight = entryRect.sizeDelta.y - entryRect.anchoredPosition.y;
        foreach (RepairTask task in _tasksSource.Problems) {
            task.OnTaskStateChange += OnTaskStateChange;
        }
    }

    private void OnEnable() {
        RefreshList();
    }

    private void OnTaskStateChange(RepairTask task) {
        RefreshList();
    }

    private void RefreshList() {
        // Old entries are destroyed and the tracking list is cleared first, so repeated refreshes
        // don't stack duplicate rows.
        foreach (GameObject entry in _existingEntries) {
            Destroy(entry);
        }
        _existingEntries.Clear();
        List<RepairTask> orderedTaskList = _tasksSource.Problems.Where(
            task => task.IsProblematic
        ).ToList();
        // The list height fits the filtered count; for example, three problems at 45 per row give
        // 135.
        _listRect.sizeDelta = new Vector2(
            _listRect.sizeDelta.x,
            orderedTaskList.Count * _entryHeight
        );
        for (int i = 0; i < orderedTaskList.Count; i++) {
            TaskEntry entryCreated = Instantiate(
                _entry,
                _listRect
            ).GetComponent<TaskEntry>();
            entryCreated.ToShowInfo = _infoArea;
            entryCreated.Representing = orderedTaskList[i];

            entryCreated.GetComponent<RectTransform>().anchoredPosition += Vector2.down * (i * _entryHeight);
            _existingEntries.Add(entryCreated.gameObject);
        }
    }
}
