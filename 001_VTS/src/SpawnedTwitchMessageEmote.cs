/*
 * Shows one emote next to a spawned chat message by copying the current animation frame of its
 * image into a main and a shadow sprite renderer every frame. The frame time comes from a shared
 * static clock when SyncEmotes is set, otherwise from this emote's own clock scaled by TimeScale.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpawnedTwitchMessageEmote : MonoBehaviour
{
    public SpriteRenderer MainRenderer;
    public SpriteRenderer ShadowRenderer;
    public EmoteInTwitchMessage Emote;
    public SpriteRendererWithShadow RendererWithShadow;

    //_anything shared or said_ important emote settings (like randomize spins and such)
    public static float TimeScale = 1.0f;
    /// <summary>
    /// Read by every emote while SyncEmotes is true, so animated emotes show matching frames.
    /// </summary>
    public static float SynchronizedEmoteTime = 0.0f;
    public static bool SyncEmotes = true;

    private float emoteAnimationTime_Unsynced = 0.0f;
    private float emoteAnimationTime = 0.0f;

    private void Update()
    {
        // Keeps running while synced, so turning sync off continues from this emote's own time.
        emoteAnimationTime_Unsynced = emoteAnimationTime_Unsynced + (Time.deltaTime * TimeScale);
        emoteAnimationTime = SpawnedTwitchMessageEmote.SyncEmotes ? SpawnedTwitchMessageEmote.SynchronizedEmoteTime : emoteAnimationTime_Unsynced;

        if (Emote != null && Emote.DownloadedAndReady && Emote.EmoteImage != null && Emote.EmoteImage.mainSprite != null)
        {
            // //update the emote:
            var spr = Emote.EmoteImage.GetForTime(emoteAnimationTime);
            // Sprites are assigned only when the frame changes.
            if (this.MainRenderer != null && this.MainRenderer.sprite != spr)
            {
                this.MainRenderer.sprite = spr;
            }
            if (this.ShadowRenderer != null && this.ShadowRenderer.sprite != spr)
            {
                this.ShadowRenderer.sprite = spr;
            }
        }
    }

    public SpriteRenderer GetMainRenderer()
    {
        return this.MainRenderer;
    }
}
