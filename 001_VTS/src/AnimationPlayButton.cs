/*
 * Keeps a play/pause toggle and a progress value and mirrors both to the animator's "Play" bool
 * and "Progress" float, so the button's look follows state set by clicks or callers.
 */
using UnityEngine;

public class AnimationPlayButton : MonoBehaviour
{
private const float DEFAULT_PROGRESS_ZERO = 0f;

private bool playing;

private float progress;
public Animator PlayButtonAnimator;

private void Start()
{
PlayButtonAnimator.SetFloat("Progress", 0f);
}

public void ButtonClicked()
{
playing = !playing;
PlayButtonAnimator.SetBool("Play", playing);
}

public void SetProgress(float newProgress)
{
// Clamped to 0..1 before reaching the animator.
progress = Mathf.Clamp01(newProgress);
PlayButtonAnimator.SetFloat("Progress", progress);
}

public void ResetProgress()
{
SetProgress(0f);
}

public bool IsPlaying()
{
return playing;
}

public float GetProgress()
{
return progress;
}

public void SetPlaying(bool newPlayingState)
{
playing = newPlayingState;
PlayButtonAnimator.SetBool("Play", playing);
}
}
