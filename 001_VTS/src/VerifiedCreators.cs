/*
 * Holds a creator list set in the inspector and shows a profile-picture panel for verified
 * uploads. The panel is hidden at start and again on every update. It is shown only when the item
 * is flagged verified and a listed creator with that Steam ID has a picture; that entry is
 * returned, otherwise null.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[System.Serializable]
public class VerifiedCreatorEntry
{
    public string Name;
    public ulong SteamID64;
    public Texture2D ProfilePicture;
}

public class VerifiedCreators : MonoBehaviour
{
    public RawImage VerifiedCreatorProfilePicRawImge;
    public GameObject VerifiedCreatorPanel;
    public List<VerifiedCreatorEntry> VerifiedCreatorList;

    public void Start()
    {
        VerifiedCreatorPanel.SetActive(false);
    }

    public VerifiedCreatorEntry UpdateVerifiedCreatorPanel(ulong currentlyShownCreator, bool itemWasUploadedAsVerified)
    {
        VerifiedCreatorPanel.SetActive(false);
        if (itemWasUploadedAsVerified)
        {
            // The first matching entry with a picture wins; entries that match but have no picture
            // are skipped.
            foreach (VerifiedCreatorEntry creator in VerifiedCreatorList)
            {
                if(currentlyShownCreator == creator.SteamID64)
                {
                    if(creator.ProfilePicture != null)
                    {
                        VerifiedCreatorPanel.SetActive(true);
                        VerifiedCreatorProfilePicRawImge.texture = creator.ProfilePicture;
                        return creator;
                    }
                }
            }
        }
        return null;
    }
}
