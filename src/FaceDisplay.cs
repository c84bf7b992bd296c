/*
 * Shows the face prefab at FaceID as a child, replacing the last instance each time Recreate runs.
 */
using UnityEngine;

public class FaceDisplay : MonoBehaviour, IPaletteSource
{
    public int FaceID { get; set; }
    public virtual int PaletteID { get; set; }

    GameObject _selectedInstance;

    public void Recreate()
    {
        Destroy(_selectedInstance);
        _selectedInstance = Instantiate(IdentityManager.Faces[FaceID], transform);
    }
}
