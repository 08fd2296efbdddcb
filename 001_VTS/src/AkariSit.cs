/*
 * Plays a one-time click animation that cross-fades the normal image out and the clicked image in.
 */
using UnityEngine;

public class AkariSit : MonoBehaviour
{
    private bool wasClickedAlready = false;

    public Animator Animator_Normal;
    public Animator Animator_Clicked;
    public CanvasGroup CanvasGroup_Normal;
    public CanvasGroup CanvasGroup_Clicked;

    // On awake, set alphas
    private void Awake()
    {
        CanvasGroup_Normal.alpha = 1f;
        CanvasGroup_Clicked.alpha = 0f;
    }

    public void SittingAkariClicked()
    {
        // Only the first click fires the triggers; later clicks do nothing.
        if (wasClickedAlready == false)
        {
            wasClickedAlready = true;
            Animator_Normal.SetTrigger("clicked");
            Animator_Clicked.SetTrigger("clicked");
        }
    }

    // Update is called once per frame
    private void Update()
    {
        if (wasClickedAlready)
        {
            // Normal fades at 1.4 per second, about 0.7 s. Clicked gains 3.7 per second plus 0.02
            // per frame; at 60 fps that is about 0.082 per frame, so it reaches 1 in roughly 12
            // frames.
            float normAlphaVal = 0f + CanvasGroup_Normal.alpha - (Time.deltaTime * 1.4f);
            float clickedAlphaVal = 0.02f + CanvasGroup_Clicked.alpha + (Time.deltaTime * 3.7f);

            CanvasGroup_Normal.alpha = normAlphaVal.Clamp01();
            CanvasGroup_Clicked.alpha = clickedAlphaVal.Clamp01();
        }
    }
}
