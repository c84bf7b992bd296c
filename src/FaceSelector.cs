/*
 * Lets the player cycle through faces. Start restores the saved FaceID, and each switch wraps
 * around the list, saves the choice, rebuilds the display and sends it to the parent Lobby.
 */
using UnityEngine;

public class FaceSelector : FaceDisplay
{
    Lobby _lobby;

    [SerializeField] PaletteSelector _paletteSource;

    public override int PaletteID => _paletteSource.Selected;

    void Start()
    {
        _lobby = GetComponentInParent<Lobby>();

        // GetInt returns 0 when nothing has been saved yet.
        FaceID = PlayerPrefs.GetInt("LastFace");
        Recreate();

        _lobby.SendNewFace(FaceID);
    }

    public void OnSwitchFace(bool next)
    {
        if (next)
        {
            FaceID++;
            // With 4 faces, "next" from 3 wraps to 0 and "previous" from 0 wraps to 3.
            if (FaceID >= IdentityManager.Faces.Count)
            {
                FaceID = 0;
            }
        }
        else
        {
            FaceID--;
            if (FaceID < 0)
            {
                FaceID = IdentityManager.Faces.Count - 1;
            }
        }

        PlayerPrefs.SetInt("LastFace", FaceID);
        Recreate();

        _lobby.SendNewFace(FaceID);
    }
}
