using System.Collections.Generic;
using System.IO;
using System.Text;

public static class SoundConstants {

    /// <summary>
    /// Number of bytes to use for the sound IDs sent over the N/ETworking messages.
    /// </summary>
    public const int BYTE_LEN_VNET_SOUND_ID = sizeof(ulong);

    /// <summary>
    /// Value for the sound ID where no sound would be played and is ignored.
    /// Must be the same number of bytes as BYTE_LEN_VNET_SOUND_ID.
    /// </summary>
    public static readonly byte[] NO_VNET_SOUND_ID = new byte[BYTE_LEN_VNET_SOUND_ID];

    // --- General Constants ---
    public const int MAX_SOUND_OBJECT_POOL_SIZE = 30;

    // --- URLs ---
    public const string SOUND_MANUAL_URL_BASE = "https://docs.example/wiki/Sound";
    public const string SOUND_MANUAL_URL_PLAY_NORMAL = "https://docs.example/wiki/Sound#normal-desktop-audio-playback";
    public const string SOUND_MANUAL_URL_VBAN = "https://docs.example/wiki/Sound#send-audio-directly-into-obs-via-vban";
    public const string SOUND_MANUAL_HOTKEY_HELP_URL = "https://docs.example/wiki/Sound#sound-hotkeys";
    public const string SOUND_MANUAL_PARAMETER_HELP_URL = "https://docs.example/wiki/Sound#parameter-sound-triggers";
    public const string SOUND_MANUAL_ITEM_LOAD_UNLOAD_HELP_URL = "https://docs.example/wiki/Sound#item-loadunload-sound-effects";

    // --- Auto Stop Constants ---
    public const float AUTOSTOP_FADE_OUT_MIN = 0f;
    public const float AUTOSTOP_FADE_OUT_MAX = 3f;
    public const float AUTOSTOP_FADE_OUT_DEFAULT = 2f;

    // --- Anti-Repeat Constants ---
    public const float ANTI_REPEAT_DECAY = 0.38f;

    // --- Sound Hotkey Constants ---
    public const float MAX_SOUND_HOTKEY_DELAY_SECONDS = 10f;
    public const float SOUND_HOTKEY_DEFAULT_VOLUME = 80f;

    // --- Per File Constants ---
    public const float PER_FILE_PITCH_MIN = 0.3f;
    public const float PER_FILE_PITCH_MAX = 2f;
    public const float PER_FILE_PITCH_DEFAULT = 1f;

    public const float PER_FILE_VOLUME_MIN = 0f;
    public const float PER_FILE_VOLUME_MAX = 100f;
    public const float PER_FILE_VOLUME_DEFAULT = 100f;

    // --- Common Slider Ranges ---
    public const float PITCH_SMALLEST = 0.1f;    // One tenth pitch speed
    public const float PITCH_BIGGEST = 3f;      // Three times faster normal speed
    public const int PLAY_EVERY_X_MIN = 1;      // Min play every x times
    public const int PLAY_EVERY_X_MAX = 20;     // Max play every x times

    // --- Defaults ---
    public const int PLAY_EVERY_X_DEFAULT = 1;
    public const int PLAYBACK_CHANCE_DEFAULT = 100;
    public const bool DEFAULT_USE_PLAYBACK_CONDITION = false;
    public static MinMaxValues DEFAULT_PLAYBACK_CONDITION_VALUE_MIN_MAX = new MinMaxValues(10, 20);
    public static MinMaxValues DEFAULT_PARAM_MIN_MAX = new MinMaxValues(-30, 30);
    public static MinMaxValues DEFAULT_PARAM_RANGE_MIN_MAX = new MinMaxValues(-30, -20);
    public const bool DEFAULT_ITEM_SOUNDS_SPAWN_DESPAWN = false;
    public const string DEFAULT_SOUND_TRIGGER_NAME_PREFIX = "Sound Trigger";
    public const bool DEFAULT_REVERSE = false;
    public const bool DEFAULT_ALLOW_OVERLAP = true;
    public const bool DEFAULT_VOLUME_CUTOFF_ON = false;
    public const int DEFAULT_VOLUME_CUTOFF = 0;

    public const int MAX_ECHO_COUNT = 10;
    public const bool DEFAULT_ECHO_ON = false;
    public const int DEFAULT_ECHO_COUNT = 3;
    public const float DEFAULT_ECHO_DELAY_SECONDS = 0.3f;
    /// <summary>
    /// Each echo repetition drops the volume by this many percent.
    /// </summary>
    public const int DEFAULT_ECHO_VOLUME_FALLOFF = 30; // 30% Volume falloff each repetition
    public const bool DEFAULT_RANDOMIZE_ECHO_FILE = false;

    public const bool DEFAULT_MODIFIER_VELOCITY_VOLUME_ON = false;
    public const float DEFAULT_MODIFIER_VELOCITY_VOLUME = 0f;
    public const bool DEFAULT_MODIFIER_VELOCITY_PITCH_ON = false;
    public const float DEFAULT_MODIFIER_VELOCITY_PITCH = 0f;

    public const bool VNET_SOUND_ON_SEND = true;
    public const int VNET_SOUND_VOL_SEND = 100;
    public const bool VNET_SOUND_ON_RECEIVE = true;
    public const int VNET_SOUND_VOL_RECEIVE = 80;

    public const string NO_SOUND_FILES_PUSHDOWN_ID = "info_pushdown_no_sound_files_found";

    // --- Volume by size / pan by position ---
    public const int VOLUME_BY_SIZE_RANGE_MIN = 0;
    public const int VOLUME_BY_SIZE_RANGE_MAX = 100;
    public const int PAN_BY_POSITION_RANGE_MIN = -150;
    public const int PAN_BY_POSITION_RANGE_MAX = 150;
    public const bool DEFAULT_VOLUME_BY_DISTANCE_ON = false;
    public const int DEFAULT_VOLUME_BY_DISTANCE_MIN = 20;
    public const int DEFAULT_VOLUME_BY_DISTANCE_MAX = 80;
    public const bool DEFAULT_PAN_BY_POSITION_ON = false;
    public const int DEFAULT_PAN_BY_POSITION_MIN = -90;
    public const int DEFAULT_PAN_BY_POSITION_MAX = 90;
    /// <summary>
    /// Smallest allowed gap between the minimum and maximum pan values.
    /// </summary>
    public const int PAN_BY_POSITION_MINIMUM_RANGE_WIDTH = 10;

    // Sound Playback
    public readonly static string SOUND_ITEM_INDICATOR = StringHelper.SizePercent(StringHelper.EmphasisTranspA("<b>♬</b> "), 103);

    /// <summary>
    /// Opens the model folder, or the subfolder holding the most sound files if that is not the
    /// base folder.
    /// </summary>
    public static void OpenSoundFolder(VTubeStudioModel vtsModel) {
        string? soundBasePath = GetSoundFileBasePathForModel(vtsModel);

        if (soundBasePath != null) {
            List<string> soundFiles = SoundDatabase.GetAllSoundFileNamesInFolder(vtsModel, true);

            // Track all sub directories and count how many sound files they have in them
            Dictionary<string, int> dictionarySubDirSoundCounts = new Dictionary<string, int>(System.StringComparer.InvariantCultureIgnoreCase);

            foreach (string soundFile in soundFiles) {
                string directory = Path.GetDirectoryName(soundFile);

                if (directory != null) {
                    if (!dictionarySubDirSoundCounts.TryGetValue(directory, out int currentCount)) {
                        currentCount = 0;
                    }
                    dictionarySubDirSoundCounts[directory] = currentCount + 1;
                }
            }

            // Find the directory with the most sound files
            string baseKey = soundBasePath.TrimEnd(Path.DirectorySeparatorChar);
            string mostSoundDirectory = baseKey;
            // Starting at -1 means any counted folder wins; with no sound files the base folder
            // stays selected.
            int highestCount = -1;

            foreach (var kvp in dictionarySubDirSoundCounts) {
                if (kvp.Value > highestCount) {
                    highestCount = kvp.Value;
                    mostSoundDirectory = kvp.Key;
                }
            }

            // Compare case insensitive to see if it was the base directory
            if (!mostSoundDirectory.Equals(baseKey, System.StringComparison.InvariantCultureIgnoreCase)) {
                soundBasePath = mostSoundDirectory;
            }

            // Handles the "Could not find any sound folder - for a model (not null)" case
            if (soundBasePath != null && soundBasePath.Length > 8) {
                OpenFolder.OpenInFileBrowser(soundBasePath);
            }
        }
    }

    /// <summary>
    /// Returns the model folder, or null when the model, its JSON or its folder is missing or
    /// blank.
    /// </summary>
    public static string? GetSoundFileBasePathForModel(VTubeStudioModel vtsModel) {
        if (vtsModel != null && vtsModel.ModelJSON != null && vtsModel.ModelJSON.ModelFolder != null) {
            string newSoundFilePath = vtsModel.ModelJSON.ModelFolder;

            // Avoid returning empty paths which would then return to "current directory" when building relative paths with Path.Combine
            if (!StringHelper.IsNullOrEmptyOrWhitespace(newSoundFilePath) && newSoundFilePath.Length > 0) {
                return newSoundFilePath;
            }
        }

        return null;
    }

    public static void WarnNoSoundFilesFound() {
        // Uses a fixed ID so repeated warnings can be recognised as the same message.
        SingletonMonoBehaviour<InfoPushdown>.Instance().Push(
            InfoPushdownType.CatQuestion,
            L.GetString("m_no_sound_files_found"),
            320,
            6.71f,
            false,
            NO_SOUND_FILES_PUSHDOWN_ID,
            true
        );
    }

    public static MinMaxValues SOUND_TRIGGER_COOLDOWN_MIN_MAX = new MinMaxValues(0, 3);
    public static MinMaxValues SOUND_TRIGGER_VELOCITY_MULTIPLIER_MIN_MAX = new MinMaxValues(0.1f, 6f);

    public const float SOUND_TRIGGER_DEFAULT_COOLDOWN = 0f;
    public const float SOUND_TRIGGER_DEFAULT_VELOCITY_MULTIPLIER = 1f;
    public const bool SOUND_TRIGGER_DEFAULT_ACTIVE = true;
}
