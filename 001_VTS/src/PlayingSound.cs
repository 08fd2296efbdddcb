/*
 * Plays one audio clip on its own GameObject and reports its progress. Initialize configures an
 * AudioSource, clamps volume, pitch and pan, and either starts playback at once or leaves a delay
 * for Update to count down. Update detects when playback ends, fades the volume out once the sound
 * is marked deleted, then destroys the object or deactivates it and hands it back to the shared
 * SoundPlaybackManager pool. Stopping tells the manager through PlaybackDone and, when the sound
 * had not finished, sends a cancel message during an active collaboration session.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering;

public class PlayingSound : MonoBehaviour
{
    // Play Backwards Approach: https://forum.unity.com/threads/reversing-audio-clip-linear.152331/

    private const string AUDIO_OBJECT_PREFIX = "Audio";
    private const string AUDIO_POOL_NAME = "AUDIO_POOL";
    private const float DEFAULT_FADE_OUT_SPEED = 7f;

    [SerializeField]
    private SoundDatabaseEntry soundInfo;
    [SerializeField]
    private SoundPlaybackType playbackType;
    [SerializeField]
    private SoundPlaybackStarter playbackStartedBy;
    [SerializeField]
    private bool waitingForPlaybackToStart = false;
    /// <summary>
    /// True when the clamped pitch is negative; playback then starts near the clip's end and
    /// percentComplete is inverted.
    /// </summary>
    private bool playingBackwards = false;
    [SerializeField]
    private float playbackDelay;
    [SerializeField]
    private float volume = 1f;
    [SerializeField]
    private float pitch = 1f;
    [SerializeField]
    private float pan = 0f;
    [SerializeField]
    private float percentComplete = 0f;

    private GameObject mainSoundObject;
    private AudioSource playbackAudioSource;
    private System.Guid soundSourceUUID;
    private AudioMixerGroup playbackMixer;
    /// <summary>
    /// Stays -1 while the object sits in the pool, and sendStopSound_VNet sends nothing for -1.
    /// </summary>
    private int playbackID = -1;
    private bool playbackStarted = false;
    /// <summary>
    /// Set once a stop is requested; Update then fades the sound out, and later stop calls return
    /// early.
    /// </summary>
    private bool isDeleted = false;
    private bool pooled = false;
    /// <summary>
    /// Set by returnToPool so the next Initialize reactivates the reused object.
    /// </summary>
    private bool wasDeactivated = false;

    private float fadeOutSpeed = DEFAULT_FADE_OUT_SPEED;

    [SerializeField]
    private int startedByVNetItemID = -1;

    /// <summary>
    /// Shared by every instance; since it starts at -1, the first sound gets ID 0.
    /// </summary>
    private static int playbackIDCounter = -1;
    private static SoundPlaybackManager playbackManager = null;
    private static CollabState collabState = null;

    public bool Initialize(
        SoundDatabaseEntry soundToPlay,
        System.Guid soundPlaybackSourceID,
        SoundPlaybackType soundPlaybackType,
        SoundPlaybackStarter soundStartedBy,
        int vNetItemID,
        AudioMixerGroup soundMixer,
        float delay,
        float soundVolume,
        float soundPitch,
        float soundPan,
        GameObject soundContainer,
        bool returnToPool)
    {
        // The manager and collaboration state are static, so they are looked up on the first
        // Initialize of any instance and then shared.
        if (playbackManager == null)
        {
            playbackManager = SingletonMonoBehaviour<SoundPlaybackManager>.Instance();
            collabState = SingletonMonoBehaviour<CollabState>.Instance();
        }

        mainSoundObject = gameObject;
        startedByVNetItemID = vNetItemID;

        if (playbackAudioSource == null)
        {
            // Create additional components for this object.
            playbackAudioSource = mainSoundObject.AddComponent<AudioSource>();
        }

        // If validation below fails, the fade then starts from 0 and the object is removed on the
        // next Update.
        playbackAudioSource.volume = 0f;
        pooled = returnToPool;

        if (wasDeactivated)
        {
            wasDeactivated = false;
            mainSoundObject.SetActive(true);
        }

        if (soundToPlay == null || soundContainer == null)
        {
            Debug.LogError(SoundPlaybackManager.LOG_TAG + " Failed to initialize sound playback: sound object is null.");
            StopPlayingImmediately(-1f);
            return false;
        }

        soundSourceUUID = soundPlaybackSourceID;
        playbackMixer = soundMixer;

        soundInfo = soundToPlay;
        playbackType = soundPlaybackType;
        playbackStartedBy = soundStartedBy;
        volume = MathExtensions.ClampBetween(soundVolume, 0f, 1f);
        pitch = MathExtensions.ClampBetween(soundPitch, -3f, 3f); // Playback Speed
        pan = MathExtensions.ClampBetween(soundPan, -1f, 1f);

        // A pitch of exactly 0 becomes 0.01, and a positive pitch such as 0.05 is raised to 0.1.
        if(pitch == 0f)
        {
            pitch = 0.01f;
        }
        else if(pitch < 0f)
        {
            // For -0.05 the result is -0.1, for -5 it is -3.
            pitch = MathExtensions.ClampBetween(pitch, -3f, -0.1f);
        }
        else if(pitch > 0f)
        {
            pitch = MathExtensions.ClampBetween(pitch, 0.1f, 3f);
        }

        mainSoundObject.transform.SetParent(soundContainer.transform);
        if (Application.isEditor) { mainSoundObject.name = PlayingSound.AUDIO_OBJECT_PREFIX + "_" + soundInfo.FileNameWithoutExtension; }

        playbackAudioSource.loop = false;
        playbackAudioSource.playOnAwake = false;
        playbackAudioSource.clip = soundToPlay.Clip;
        playbackAudioSource.volume = volume;
        playbackAudioSource.pitch = pitch;
        playbackAudioSource.panStereo = pan;
        playbackAudioSource.dopplerLevel = 0;
        playbackAudioSource.outputAudioMixerGroup = playbackMixer;

        float startingTime = 0f;
        playingBackwards = pitch < 0;

        // With a 2 s clip the start time is 1.9999 s, just inside the clip.
        if (playingBackwards)
        {
            // Start at the end of the clip.
            startingTime = MathExtensions.ClampBetween(soundToPlay.Clip.length - 0.0001f, 0f, float.MaxValue);
        }

        playbackAudioSource.time = startingTime;

        playbackID = playbackIDCounter += 1;
        percentComplete = 0f;
        playbackStarted = true; // Done this frame to prevent cleanup

        // Delays up to 0.001 s play immediately; longer ones are capped at 10 s (15 becomes 10)
        // and are counted down in Update.
        if (delay <= 0.001f)
        {
            waitingForPlaybackToStart = false;
            playbackDelay = -1f;
            playbackAudioSource.Play();
            startPlaySound_VNet();
        }
        else
        {
            waitingForPlaybackToStart = true;
            playbackDelay = MathExtensions.ClampBetween(delay, 0f, 10f);
        }

        return true;
    }

    private void Update()
    {
        // The early return keeps the end-of-playback check below from treating a not-yet-started
        // source as finished.
        if (!isDeleted && playbackDelay > 0f)
        {
            playbackDelay -= Time.deltaTime;

            if (playbackDelay <= 0f)
            {
                waitingForPlaybackToStart = false;
                playbackDelay = -1f;
                playbackAudioSource.Play();
                startPlaySound_VNet();
            }

            return;
        }

        // Once playback ends, we get rid of this object
        if (playbackStarted == true && playbackAudioSource.isPlaying == false && mainSoundObject != null)
        {
            // Setting 1 here makes StopPlayingImmediately skip the network cancel message for a
            // sound that ended on its own.
            percentComplete = 1;
            StopPlayingImmediately();
        }

        if (isDeleted && mainSoundObject != null)
        {
            // A sound is marked to be removed; begin the fade out.

            // Fade out
            playbackAudioSource.volume = MathExtensions.Clamp01(playbackAudioSource.volume - (Time.deltaTime * fadeOutSpeed));

            if (playbackAudioSource.volume <= 0.000001f)
            {
                // Completely faded out; destroy it.
                if (!pooled)
                {
                    Destroy(mainSoundObject);
                    mainSoundObject = null;
                }
                else
                {
                    returnToPool();
                }
            }
        }

        if (isDeleted == false && 
            playbackAudioSource != null && 
            playbackAudioSource.clip != null)
        {
            // The lower bound keeps the division below from dividing by zero for an empty clip.
            float soundClipLengthSeconds = MathExtensions.ClampBetween(playbackAudioSource.clip.length, 0.00001f, float.MaxValue);
            percentComplete = MathExtensions.ClampBetween(playbackAudioSource.time / soundClipLengthSeconds, 0, 1);

            if(playingBackwards)
            {
                // For a backwards sound at time 1.5 s of a 2 s clip, 0.75 becomes 0.25 complete.
                percentComplete = 1f - percentComplete;
            }

        }
    }

    public bool IsWaitingForPlaybackToStart()
    {
        if (isDeleted)
        {
            return false;
        }

        return waitingForPlaybackToStart;
    }

    /// <summary>
    /// Stopping marks the sound deleted and lets Update fade it out. A negative argument keeps the
    /// current fade speed; 0 gives 100 per second, and 0.5 s gives 2 per second. The clamp limits a
    /// fade to at most 10 s, so 20 s becomes a speed of 0.1.
    /// </summary>
    public void StopPlayingImmediately(float fadeOutSeconds = -1f)
    {
        if (isDeleted)
        {
            return;
        }

        if(fadeOutSeconds >= 0f)
        {
            fadeOutSpeed = (fadeOutSeconds > 0) ? (1f / fadeOutSeconds) : (100f);
        }

        fadeOutSpeed = MathExtensions.ClampBetween(fadeOutSpeed, 0.1f, 100);
        isDeleted = true;
        // The manager removes this sound from its playing list right away, even though the fade
        // still runs for a few frames.
        playbackManager.PlaybackDone(this);

        if (percentComplete != 1f)
        {
            sendStopSound_VNet(fadeOutSeconds);
        }
    }

    public SoundPlaybackType GetPlaybackType()
    {
        return playbackType;
    }

    public System.Guid GetSourceID()
    {
        return soundSourceUUID;
    }

    /// <summary>
    /// The comparison ignores surrounding whitespace and letter case; any null name gives false.
    /// </summary>
    public bool UsesThisFile(string fileNameWithExtensionToCheck)
    {
        if (fileNameWithExtensionToCheck == null || soundInfo == null || soundInfo.FileNameWithExtension == null)
        {
            return false;
        }

        return fileNameWithExtensionToCheck.Trim().Equals(soundInfo.FileNameWithExtension.Trim(), System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Resets the playback state so that a later Initialize can reuse this object and its
    /// AudioSource without adding a new component.
    /// </summary>
    private void returnToPool()
    {
        playbackAudioSource.clip = null;
        playbackAudioSource.Stop();
        soundInfo = null;
        playbackStarted = false;
        isDeleted = false;
        playbackID = -1;
        fadeOutSpeed = DEFAULT_FADE_OUT_SPEED;

        GameObject tokenToDisable = mainSoundObject;

        if (Application.isEditor) 
        { 
            mainSoundObject.name = AUDIO_POOL_NAME; 
        }

        // Clearing the reference stops the end and fade checks in Update until Initialize assigns
        // it again.
        mainSoundObject = null;

        wasDeactivated = true;
        tokenToDisable.SetActive(false);
        playbackManager.ReturnToPool(this);
    }

    /// <summary>
    /// Only desktop builds in an active collaboration session send this message. Built-in sounds
    /// and sounds that were themselves started by a network message are not sent.
    /// </summary>
    private void startPlaySound_VNet()
    {
        if (!PlatformHelper.IsDesktop)
        {
            return;
        }

        if (!collabState.IsActive() || soundInfo.IsBuiltInSound || playbackType == SoundPlaybackType.FromVNet)
        {
            return;
        }

        SingletonMonoBehaviour<MessageHandler_SoundEffects>.Instance().SoundPlaybackStarted(
            playbackID,
            soundInfo.SoundID,
            playbackStartedBy,
            startedByVNetItemID,
            volume,
            pitch,
            pan);
    }

    private void sendStopSound_VNet(float fadeOutSeconds)
    {
        if (!PlatformHelper.IsDesktop)
        {
            return;
        }

        // A playbackID of -1 means the object was already reset for the pool, so there is no
        // playback to cancel.
        if (!collabState.IsActive() ||
            soundInfo == null ||
            soundInfo.IsBuiltInSound ||
            playbackType == SoundPlaybackType.FromVNet ||
            playbackID == -1)
        {
            return;
        }

        SingletonMonoBehaviour<MessageHandler_SoundEffects>.Instance().SoundPlaybackCanceled(playbackID, fadeOutSeconds);
    }
}
