using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Plays one-shot sounds from pooled PlayingSound objects and tracks which ones are playing and
/// which sources are active.
/// </summary>
public class SoundPlaybackManager : SingletonMonoBehaviour<SoundPlaybackManager>
{
    public const string LOG_TAG = "[SoundManager]";

    private Queue<PlayingSound> soundObjectPool = new Queue<PlayingSound>();
    private int currentSoundPoolSize = 0;

    public bool Debug_LogSoundPlaybackInEditor = false;
    public GameObject SoundContainer;

    private static System.Guid randomTestSoundSourceGUID = System.Guid.NewGuid();

    private static List<PlayingSound> currentlyPlayingSounds = new List<PlayingSound>();
    /// <summary>
    /// This set holds one entry per GUID; a source is removed only when its last playing sound
    /// stops.
    /// </summary>
    private static HashSet<System.Guid> activeSoundSources = new HashSet<System.Guid>(); // Check to see if sounds from a particular item/source are playing

    public int CurrentlyPlayingSoundCount = 0;

    public AudioMixerGroup soundMixer; // assigned via Inspector in Unity editor

    private static bool soundPlaybackInitialized = false;

    private void Awake()
    {
        InitializeSingleton(this);
    }

    // Start is called before the first frame update
    void Start()
    {
        if (!Application.isEditor)
        {
            Debug_LogSoundPlaybackInEditor = false;
        }

        CurrentlyPlayingSoundCount = 0;

        if(PlatformHelper.SupportsSound)
        {
            // Wait to load sounds so that if the user loads in immediately after starting the app, the main thread stall from the log
            // and sounds loading will be quite small, rather than visible as a pause while the scene loads.
            Invoke(nameof(initSoundSystem), 5.73f);
        }
    }

    private void initSoundSystem()
    {
        Debug.Log(LOG_TAG + " Sound supported. Initializing sound playback manager.");
        soundPlaybackInitialized = true;
    }

    // This is meant to be called from a button click or dropdown selection (i.e. not performance critical).
    public async void PlaySoundOnce(
        System.Guid playbackSourceUUID,
        string filePath, 
        float delay, 
        float volume, 
        float pitch, 
        float pan,
        SoundPlaybackType playbackType, 
        SoundPlaybackStarter startedBy, 
        int vNetItemID)
    {
        if(!soundPlaybackInitialized)
        {
            return;
        }

        bool fromVNetEvent = (playbackType == SoundPlaybackType.FromVNet);

        SoundDatabaseEntry chosenSoundFile = await SingletonMonoBehaviour<SoundDatabase>.Instance().GetCachedOrLoadAsync(filePath, fromVNetEvent);

        if (chosenSoundFile == null || chosenSoundFile.Clip == null)
        {
            // Load failures from VNet events are not logged, only those from local requests.
            if(playbackType != SoundPlaybackType.FromVNet)
            {
                Debug.LogError(LOG_TAG + " Failed to load sound file.");
            }

            return;
        }

        bool inPool = soundObjectPool.Count > 0;
        PlayingSound newSoundObject; // Always created if the object doesn't already exist in the pool
        bool returnToPool = false;

        if (inPool)
        {
            newSoundObject = soundObjectPool.Dequeue();
            returnToPool = true;
        }
        else
        {
            newSoundObject = getNewSoundObject();

            // Keep track of the pool size, and fill it over time, up to a max of 30 objects. New sound objects are only
            // created when a sound tries to play and the pool is empty.
            if (currentSoundPoolSize < 30)
            {
                currentSoundPoolSize += 1;
                returnToPool = true;
            }
        }

        // Initialize sound playback and, if successfully initialized, add it to the list of currently playing sounds.
        if (newSoundObject.Initialize(chosenSoundFile, 
            playbackSourceUUID, 
            playbackType, 
            startedBy, 
            vNetItemID, 
            soundMixer, 
            delay, 
            volume, 
            pitch, 
            pan, 
            SoundContainer,
            returnToPool))
        {
            currentlyPlayingSounds.Add(newSoundObject);
            activeSoundSources.Add(playbackSourceUUID);
        }

        if (Debug_LogSoundPlaybackInEditor)
        {
            Debug.Log(LOG_TAG + " Playing sound " + filePath + ": Volume " + volume + ", Delay " + delay + "s, Pitch "  + pitch + ", Pan " + pan);
        }

        CurrentlyPlayingSoundCount = currentlyPlayingSounds.Count;
    }

    public void StopPreviewSound(string filePath)
    {
        // The null check is repeated before the whitespace check; either one returns early.
        if (filePath == null || StringHelper.IsNullOrEmptyOrWhitespace(filePath))
        {
            return;
        }

        string fileNameWithExtension = System.IO.Path.GetFileName(filePath);

        List<PlayingSound> soundsToCancel = new List<PlayingSound>();

        // Candidates are collected first because StopPlayingImmediately removes entries from
        // currentlyPlayingSounds during iteration.
        foreach (var sound in currentlyPlayingSounds)
        {
            if (fileNameWithExtension != null &&
                sound.GetPlaybackType() == SoundPlaybackType.Preview &&
                sound.UsesThisFile(fileNameWithExtension))
            {
                soundsToCancel.Add(sound);
            }
        }

        foreach (var sound in soundsToCancel)
        {
            sound.StopPlayingImmediately();
        }
    }

    // Called by PlayingSound when its playback is stopped.
    public void PlaybackDone(PlayingSound playingSound)
    {
        if(playingSound == null)
        {
            return;
        }

        ListHelper.RemoveIfContained(currentlyPlayingSounds, playingSound, true);
        System.Guid sourceID = playingSound.GetSourceID();
        if (!currentlyPlayingSounds.Any(p => p != null && p.GetSourceID() == sourceID))
        {
            activeSoundSources.Remove(sourceID);
        }

        CurrentlyPlayingSoundCount = currentlyPlayingSounds.Count;
    }

    private static PlayingSound getNewSoundObject()
    {
        GameObject newGameObject = new GameObject();
        PlayingSound newSoundPlaybackObj = newGameObject.AddComponent<PlayingSound>();

        return newSoundPlaybackObj;
    }

    public void StopAllSounds()
    {
        // Iterates over a copy, since each stop removes the sound from the list.
        foreach (var sound in currentlyPlayingSounds.ToList())
        {
            if (sound == null)
            {
                continue;
            }

            sound.StopPlayingImmediately();
        }
    }

    public bool IsSoundFromSourcePlaying(System.Guid sourceIDToCheck)
    {
        // HashSet lookup is very fast
        return activeSoundSources.Contains(sourceIDToCheck);
    }

    public void StopSoundsFromSource(System.Guid sourceID, float fadeOutSeconds = -1)
    {
        for (int i = currentlyPlayingSounds.Count - 1; i >= 0; i--) // Go backwards since we're removing items from list during the process
        {
            PlayingSound p = currentlyPlayingSounds[i];

            if (p == null)
            {
                continue;
            }
            
            if(p.GetSourceID() == sourceID)
            {
                p.StopPlayingImmediately(fadeOutSeconds);
            }
        }
    }

    public void PlayTestSoundNow()
    {
        SoundDatabaseEntry soundEntry = SingletonMonoBehaviour<SoundDatabase>.Instance().GetRandomBuiltInSound();

        if (soundEntry == null)
        {
            return;
        }

        // The test sound never uses the pool and never adds its source to activeSoundSources.
        PlayingSound newSoundObject = getNewSoundObject();

        int vNetItemID = -1;
        float delay = 0f;
        float volume = 1f;
        float pitch = 1f;
        float pan = 0f;

        bool usePool = false;

        if (newSoundObject.Initialize(soundEntry,
            SoundPlaybackManager.randomTestSoundSourceGUID,
            SoundPlaybackType.Preview,
            SoundPlaybackStarter.System,
            vNetItemID,
            soundMixer,
            delay,
            volume,
            pitch,
            pan,
            SoundContainer,
            usePool))
        {
            currentlyPlayingSounds.Add(newSoundObject);
        }

        CurrentlyPlayingSoundCount = currentlyPlayingSounds.Count;
    }

    /// <summary>
    /// Called only by PlayingSound after the object is deactivated; entries are not checked for
    /// duplicates.
    /// </summary>
    public void ReturnToPool(PlayingSound playingSound)
    {
        soundObjectPool.Enqueue(playingSound);
    }
}
