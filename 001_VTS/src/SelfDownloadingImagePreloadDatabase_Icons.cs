/*
 * Maps textures to IDs from two sources and sorts file paths into icon IDs. A serialized Database
 * list holds textures keyed by enum, and its IDs are checked for duplicates on Awake. A static
 * string-keyed dictionary holds textures added at runtime through RegisterDynamic; GetTexture
 * searches the list first, then the dictionary. Awake also builds a static table that pairs each
 * file-type ID with an order number and a list of name suffixes. GetTextureIDForFileType scans
 * those suffixes to pick an ID, and GetOrderForFileType reads the number. Awake must run before
 * any of these, since it sets the static instance and creates both static collections.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

// ************
// DatabaseDeclaration (put in a separate file if the Database lists are bloated)
// ************
public class SelfDownloadingImagePreloadDatabase : MonoBehaviour
{
    //IMPORTANT: Make sure to add it to the Database list too! Duplicate detection is done on awakening for the preceding values.


    static SelfDownloadingImagePreloadDatabase instance;
    private const string DEBUG_TAB = "[SelfDownloadingImagePreloadDatabase]";

    /// <summary>
    /// For each file-type ID, Item1 is the number GetOrderForFileType returns and Item2 holds the
    /// name suffixes GetTextureIDForFileType tests. It is static, so all instances share it, and it
    /// is rebuilt whenever any instance wakes.
    /// </summary>
    static Dictionary<SelfDownloadingImagePreloadDatabaseEntryID, System.Tuple<int, List<string>>> fileTypeIcons;

    public static SelfDownloadingImagePreloadDatabase GetInstance()
    {
        // Null until some instance's Awake has run; if several instances wake, the last one is
        // returned.
        return instance;
    }

    private void Awake()
    {
        instance = this;

        // DynamicDatabase is static, so this drops every texture registered through
        // RegisterDynamic before this Awake.
        DynamicDatabase = new Dictionary<string, SelfDownloadingImagePreloadDatabaseEntry_Dynamic>();

        //duplicate detection
        List<SelfDownloadingImagePreloadDatabaseEntryID> seenKeys = new List<SelfDownloadingImagePreloadDatabaseEntryID>();
        foreach (SelfDownloadingImagePreloadDatabaseEntry data in Database)
        {
            // A duplicate is only logged; both entries stay in the list, and GetTexture returns
            // whichever comes first for that ID.
            if (seenKeys.Contains(data.ID))
            {
                Debug.LogError(string.Format("{0} Duplicate database key detected: \"{1}\".", DEBUG_TAB, data.ID));
            }
            else
            {
                seenKeys.Add(data.ID);
            }
        }

        // The order numbers here are 0 through 25, each used once, and they do not follow the
        // order the entries are written in. A new entry needs its own number, because reusing one
        // gives two types the same order.
        fileTypeIcons = new()
        {
            { SelfDownloadingImagePreloadDatabaseEntryID.Icon_File_Clip, new System.Tuple<int, List<string>>(21, new List<string>() { ".csp", ".lip", ".clip"}) },

            { SelfDownloadingImagePreloadDatabaseEntryID.Icon_File_Compressed, new System.Tuple<int, List<string>>(24, new List<string>() { ".7z", ".rar", ".zip"}) },

            { SelfDownloadingImagePreloadDatabaseEntryID.Icon_File_ImageLossy, new System.Tuple<int, List<string>>(8, new List<string>() { ".jpg", ".jpeg" }) },
            { SelfDownloadingImagePreloadDatabaseEntryID.Icon_File_ImageAnimatedLossy, new System.Tuple<int, List<string>>(9, new List<string>() { ".gif" }) },
            { SelfDownloadingImagePreloadDatabaseEntryID.Icon_File_ImagePSD, new System.Tuple<int, List<string>>(20, new List<string>() { ".psd", ".psb", ".tiff" }) },
            
            { SelfDownloadingImagePreloadDatabaseEntryID.Icon_File_ImageSAI, new System.Tuple<int, List<string>>(22, new List<string>() { ".sai", ".sai2" }) },
            { SelfDownloadingImagePreloadDatabaseEntryID.Icon_File_PDF, new System.Tuple<int, List<string>>(23, new List<string>() { ".pdf" }) },

            { SelfDownloadingImagePreloadDatabaseEntryID.Icon_File_IconVTubeCMO, new System.Tuple<int, List<string>>(3, new List<string>() { ".cmo3" }) },
            { SelfDownloadingImagePreloadDatabaseEntryID.Icon_File_IconVTubeCAN, new System.Tuple<int, List<string>>(4, new List<string>() { ".can3" }) },
            { SelfDownloadingImagePreloadDatabaseEntryID.Icon_File_IconVTubeMOC, new System.Tuple<int, List<string>>(2, new List<string>() { ".moc3" }) },

            { SelfDownloadingImagePreloadDatabaseEntryID.Icon_File_Text, new System.Tuple<int, List<string>>(19, new List<string>() { ".txt" }) },

            { SelfDownloadingImagePreloadDatabaseEntryID.Icon_File_VTubeModelConfigFile, new System.Tuple<int, List<string>>(0, new List<string>() { ".vtube.json", ".vts.json" }) },

            { SelfDownloadingImagePreloadDatabaseEntryID.Icon_File_Live2DSettingsModel, new System.Tuple<int, List<string>>(10, new List<string>() { ".model3.json" }) },
            { SelfDownloadingImagePreloadDatabaseEntryID.Icon_File_Live2DSettingsPhysics, new System.Tuple<int, List<string>>(11, new List<string>() { ".physics3.json" }) },
            { SelfDownloadingImagePreloadDatabaseEntryID.Icon_File_Live2DSettingsUserData, new System.Tuple<int, List<string>>(12, new List<string>() { ".userdata3.json" }) },
            { SelfDownloadingImagePreloadDatabaseEntryID.Icon_File_Live2DSettingsDisplayInfo, new System.Tuple<int, List<string>>(13, new List<string>() { ".cdi3.json" }) },
            { SelfDownloadingImagePreloadDatabaseEntryID.Icon_File_Live2DSettingsExpression, new System.Tuple<int, List<string>>(14, new List<string>() { ".exp3.json" }) },
            { SelfDownloadingImagePreloadDatabaseEntryID.Icon_File_Live2DSettingsExpressionMotion, new System.Tuple<int, List<string>>(15, new List<string>() { ".motion3.json" }) },
            { SelfDownloadingImagePreloadDatabaseEntryID.Icon_File_Live2DOtherJson, new System.Tuple<int, List<string>>(16, new List<string>() { ".json" }) },

            { SelfDownloadingImagePreloadDatabaseEntryID.Image_Inset_Thumbnail, new System.Tuple<int, List<string>>(5, new List<string>() {
                "texture_00.png",
                "texture_01.png",
                "texture_02.png",
                "texture_03.png",
                "texture_04.png",
                "texture_05.png",
                "texture_06.png",
                "texture_07.png",
                "texture_08.png",
                "texture_09.png",
                "texture_10.png",
                "texture_19.png",
                "texture_20.png",
                "texture_11.png",
                "texture_12.png",
                "texture_13.png",
                "texture_14.png",
                "texture_15.png",
                "texture_16.png",
                "texture_17.png",
                "texture_18.png",
                "texture_27.png",
                "texture_28.png",
                "texture_21.png",
                "texture_22.png",
                "texture_23.png",
                "texture_24.png",
                "texture_25.png",
                "texture_26.png",
                "texture_29.png",
                "texture_30.png",
                "texture_31.png",
                "texture_32.png"
            }) },

            { SelfDownloadingImagePreloadDatabaseEntryID.FileImage_PNG, new System.Tuple<int, List<string>>(7, new List<string>() { ".png", ".apng" }) },

            { SelfDownloadingImagePreloadDatabaseEntryID.Audio, new System.Tuple<int, List<string>>(18, new List<string>() {".wav", ".mp3", ".ogg"}) },

            { SelfDownloadingImagePreloadDatabaseEntryID.File_FaceFilterAI, new System.Tuple<int, List<string>>(25, new List<string>() {".xxxxxxxxxx"}) },
            { SelfDownloadingImagePreloadDatabaseEntryID.File_PmxModel, new System.Tuple<int, List<string>>(6, new List<string>() {".xxxxxxxxxx"}) },
            { SelfDownloadingImagePreloadDatabaseEntryID.File_VrmModel, new System.Tuple<int, List<string>>(17, new List<string>() {".xxxxxxxxxx"}) },
            { SelfDownloadingImagePreloadDatabaseEntryID.Video, new System.Tuple<int, List<string>>(1, new List<string>() {".xxxxxxxxxx"}) },
        };
    }

    ///Interface for whatever local image you wanna find
    public Texture2D GetTexture(string databaseEntryIDToLookFor)
    {
        if (databaseEntryIDToLookFor == null)
        {
            return null;
        }

        if (Database != null && Database.Count > 0)
        {
            foreach (SelfDownloadingImagePreloadDatabaseEntry data in Database)
            {
                // Static entries match by enum name with case ignored, so "icon_file_pdf" finds
                // Icon_File_PDF. A static match is returned before any dynamic entry with the same
                // name is checked.
                if (databaseEntryIDToLookFor.Equals(data.ID.ToString(), System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return data.Entry;
                }
            }
        }

        if (DynamicDatabase != null && DynamicDatabase.Count > 0)
        {
            SelfDownloadingImagePreloadDatabaseEntry_Dynamic dynamicEntry = null;
            // The dictionary uses its default string comparer, so case must match exactly here,
            // unlike in the list search above.
            if (DynamicDatabase.TryGetValue(databaseEntryIDToLookFor, out dynamicEntry))
            {
                return dynamicEntry.Entry;
            }
        }

        return null;
    }

    public void RegisterDynamic(string entryID, Texture2D texture)
    {
        SelfDownloadingImagePreloadDatabaseEntry_Dynamic registered = new SelfDownloadingImagePreloadDatabaseEntry_Dynamic();
        registered.ID = entryID;
        registered.Entry = texture;
        // The entry object is always built, but it is stored only when the ID has non-whitespace
        // text, the texture is non-null and the ID is new. A second registration under an existing
        // ID is ignored, so the first texture stays.
        if (entryID != null && !StringHelper.IsNullOrEmptyOrWhitespace(entryID) && texture != null && !DynamicDatabase.ContainsKey(entryID))
        {
            DynamicDatabase.Add(entryID, registered);
        }
    }

    ///Just calls the above string based method
    public Texture2D GetTexture(SelfDownloadingImagePreloadDatabaseEntryID databaseEntryID)
    {
        // Goes through the enum name, so a dynamic entry registered under an enum's name is also
        // reachable this way.
        return GetTexture(databaseEntryID.ToString());
    }

    private static Dictionary<string, SelfDownloadingImagePreloadDatabaseEntry_Dynamic> DynamicDatabase;
    /// <summary>
    /// Filled in the Inspector; GetTexture scans it linearly on every string lookup.
    /// </summary>
    public List<SelfDownloadingImagePreloadDatabaseEntry> Database;

    public SelfDownloadingImagePreloadDatabaseEntryID GetTextureIDForFileType(string pathToFile, bool isFolder)
    {
        // Folder takes priority over any path, even a null one.
        if (isFolder)
        {
            return SelfDownloadingImagePreloadDatabaseEntryID.Folder;
        }

        if (pathToFile == null || StringHelper.IsNullOrEmptyOrWhitespace(pathToFile))
        {
            return SelfDownloadingImagePreloadDatabaseEntryID.FileGeneral;
        }

        string filePathTrimmedLower = StringHelper.TrimAndLower(pathToFile);
        // The first matching suffix in the dictionary's enumeration order wins, so with
        // overlapping suffixes the result depends on that order. "a.model3.json" ends with both
        // .model3.json and .json, and "texture_05.png" ends with both a thumbnail name and .png.
        // Thumbnail names have no leading separator, so "mytexture_05.png" matches them too.
        foreach (var dictEntry in fileTypeIcons)
        {
            foreach (string extension in dictEntry.Value.Item2)
            {
                // EndsWith(string) compares using the current culture; every suffix in the table
                // is lowercase.
                if (filePathTrimmedLower.EndsWith(extension))
                {
                    return dictEntry.Key;
                }
            }
        }
        // Reached when no suffix matches, for example "readme.md".
        return SelfDownloadingImagePreloadDatabaseEntryID.FileGeneral;
    }

    public int GetOrderForFileType(SelfDownloadingImagePreloadDatabaseEntryID fileTypeID)
    {
        // Folder and FileGeneral, both of which GetTextureIDForFileType can return, have no table
        // entry, so they land here and get the large value.
        if (!fileTypeIcons.TryGetValue(fileTypeID, out System.Tuple<int, List<string>> result))
        {
            return 9999999; //Just return a large number if things go wrong. For whatever reason.
        }
        return result.Item1;
    }
}

/// <summary>
/// Serializable so the Database list can be edited and saved in the Inspector.
/// </summary>
[System.Serializable]
public class SelfDownloadingImagePreloadDatabaseEntry
{
    public SelfDownloadingImagePreloadDatabaseEntryID ID;
    public Texture2D Entry;
}

/// <summary>
/// Same shape but with a free-form string ID; used as the value type of DynamicDatabase.
/// </summary>
[System.Serializable]
public class SelfDownloadingImagePreloadDatabaseEntry_Dynamic
{
    public string ID;
    public Texture2D Entry;
}
