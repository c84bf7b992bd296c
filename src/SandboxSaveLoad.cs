using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using TMPro;

using Unity.Netcode;

using UnityEngine;
using UnityEngine.UI;

using Random = System.Random;

public class SandboxSaveLoad : MonoBehaviour
{
    /// <summary>
    /// Transform values are copied on the main thread, because the save task cannot read Unity
    /// objects.
    /// </summary>
    private struct SavingTransform
    {
        public SavingTransform(Transform toSave)
        {
            position = toSave.position;
            rotation = toSave.rotation;
            scale = toSave.localScale;
        }
        public Vector3 position { get; }
        public Quaternion rotation { get; }
        public Vector3 scale { get; }
    }
    private string _fileName;

    public static SandboxSaveLoad Handler { get; private set; }

    [SerializeField]
    private GameObject _placedPrefab;
    /// <summary>
    /// Time in seconds of placed blocks and node-movement between <i>Save()</i>
    /// </summary>
    [SerializeField]
    private float _saveInterval;

    [SerializeField]
    private TMP_Text _savingText;

    [SerializeField]
    private float _fadeOutSpeed;

    private float _intervalRemaining;

    private Task _currentSaving;
    private string _savePath;
    /// <summary>
    /// Setting a name also restarts the save timer and rebuilds the path as
    /// persistentDataPath/Saves/&lt;name&gt;.dat.
    /// </summary>
    public string FileName
    {
        get { return _fileName; }
        set
        {
            _fileName = value;
            _intervalRemaining = _saveInterval;
            _savePath = Application.persistentDataPath + "/Saves/" + _fileName + ".dat";
        }
    }
    
    // Read saved information at FIRST
    private void Start()
    {
        // Only the server saves and loads. Clients disable this, so FixedUpdate never runs for
        // them and Handler stays unset.
        if (!NetworkManager.Singleton.IsServer)
        {
            this.enabled = false;
            return;
        }
        Handler = this;

        FileName = "Sandbox";
        if (!Directory.Exists(Application.persistentDataPath + "/Saves"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/Saves");
        }
        if (!File.Exists(_savePath))
        {
            using (StreamWriter stream = File.CreateText(_savePath))
            {
                // One default block: position 0,0,0, identity rotation 0,0,0,1 and scale 1,1,1,
                // which are ten values in Load's order.
                stream.Write("0,0,0,0,0,0,1,1,1,1");
            }
        }
        Load();
    }

    private void FixedUpdate()
    {
        // Remove time and check for save (do saving on task)
        _intervalRemaining -= Time.fixedDeltaTime;
        // With an interval of 30, a save starts every 30 seconds of fixed time.
        if (_intervalRemaining < 0)
        {
            DoSave();
        }

        // "Saving" disapearing text if task is finished
        if (_currentSaving != null && _currentSaving.IsCompleted)
        {
            Color color = _savingText.color;
            // Alpha is divided by _fadeOutSpeed per second. With speed 4 it is 0.25 after 1 s and
            // 0.0625 after 2 s. A speed of 1 or less never fades.
            color.a /= Mathf.Pow(_fadeOutSpeed, Time.fixedDeltaTime);
            _savingText.color = color;
        }
    }

    public void Load()
    {
        // Resets save-timer
        _intervalRemaining = _saveInterval;

        // Destroy any currently placed-blocks, if any exist
        foreach (GameObject toDestroy in GameObject.FindGameObjectsWithTag("PlayerBuilt"))
        {
            // Tags are looked up before the new blocks are created, so only the old blocks are
            // removed.
            Destroy(toDestroy);
        }
        
        // Go through each saved line (block), and spawn it in place with transform
        foreach (string save in File.ReadAllLines(_savePath))
        {
            // Each line must hold ten floats: position xyz, rotation xyzw, scale xyz. A line that
            // fails to parse throws, and blocks from earlier lines stay spawned. Numbers use a point
            // for decimals on every system, as Save writes them.
            float[] splits = save.Split(',').Select((string floatVal) => { return float.Parse(floatVal, CultureInfo.InvariantCulture); }).ToArray();
            Transform placed = Instantiate(_placedPrefab, new Vector3(splits[0], splits[1], splits[2]), new Quaternion(splits[3], splits[4], splits[5], splits[6])).transform;
            placed.localScale = new Vector3(splits[7], splits[8], splits[9]);
            // Spawning makes loaded blocks appear on clients too.
            placed.GetComponent<NetworkObject>().Spawn();
        }
    }
    /// <summary>
    /// The timer resets even when a save is still running, so a skipped save waits a full interval.
    /// </summary>
    public void DoSave()
    {
        // Resets save-timer
        _intervalRemaining = _saveInterval;

        // If saving code finished
        if (_currentSaving == null || _currentSaving.IsCompleted)
        {
            // Get all information of placed blocks
            SavingTransform[] savingTransforms = GameObject.FindGameObjectsWithTag("PlayerBuilt")
                                                .Select((GameObject savingObject) => {return new SavingTransform(savingObject.transform);}).ToArray();

            // Start task of saving
            _currentSaving = Task.Run(() => Save(savingTransforms));
            // The text is shown fully opaque here, and FixedUpdate fades it once the task
            // completes.
            _savingText.color = Color.white;
        }
    }

    private async Task Save(SavingTransform[] saveData)
    {
        // Write all save data-strings
        await File.WriteAllLinesAsync(_savePath, saveData.Select((SavingTransform saving) =>
        {
            // Into a string-builder
            StringBuilder endString = new StringBuilder();
            
            // Field order must match the parse order in Load. Decimals take a point, so they
            // never collide with the commas between fields.
            endString.Append(saving.position.x.ToString(CultureInfo.InvariantCulture));
            endString.Append(',');
            endString.Append(saving.position.y.ToString(CultureInfo.InvariantCulture));
            endString.Append(',');
            endString.Append(saving.position.z.ToString(CultureInfo.InvariantCulture));
            endString.Append(',');
            endString.Append(saving.rotation.x.ToString(CultureInfo.InvariantCulture));
            endString.Append(',');
            endString.Append(saving.rotation.y.ToString(CultureInfo.InvariantCulture));
            endString.Append(',');
            endString.Append(saving.rotation.z.ToString(CultureInfo.InvariantCulture));
            endString.Append(',');
            endString.Append(saving.rotation.w.ToString(CultureInfo.InvariantCulture));
            endString.Append(',');
            endString.Append(saving.scale.x.ToString(CultureInfo.InvariantCulture));
            endString.Append(',');
            endString.Append(saving.scale.y.ToString(CultureInfo.InvariantCulture));
            endString.Append(',');
            endString.Append(saving.scale.z.ToString(CultureInfo.InvariantCulture));

            return endString.ToString();
        }));
    }
}
