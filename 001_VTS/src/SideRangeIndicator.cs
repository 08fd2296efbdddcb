/*
 * Shows a vertical band over part of a side strip: it fades in, slides its edges to a requested
 * span and fades out after a timer. ShowRange sets the targets, enables the component and
 * schedules startHideRange by name with Invoke. Update then eases the alpha and both edges toward
 * their targets each frame and disables the component once the band has fully faded. Only
 * RangeImage is moved; RangeImage_B, when assigned, just follows its visibility and alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using EditorCools;

public class SideRangeIndicator : SingletonMonoBehaviour<SideRangeIndicator>
{
    public Image RangeImage;
    public Image RangeImage_B;
    public RectTransform SideRangeHolder;

    /// <summary>
    /// Inspector buttons: the full span for the default time, a thin band near the bottom, and 0.1
    /// to 0.5 for five seconds.
    /// </summary>
    [Button]
    void TestPreset1()
    {
        ShowRange(0, 1, -1);
    }
    
    [Button]
    void TestPreset2()
    {
        ShowRange(.8f, .9f, -1);
    }

    [Button]
    void TestPreset3()
    {
        ShowRange(.1f, .5f, 5);
    }

    float rangeShowTarget;
    float rangeShowVelocity;

    /// <summary>
    /// Current edges persist between shows, so a new range slides from where the last one ended;
    /// both start at 0.
    /// </summary>
    float top;
    float topTarget;
    float bottom;
    float bottomTarget;

    float topVelocity;
    float bottomVelocity;

    private void Awake()
    {
        rangeShowTarget = 0;

        RangeImage.enabled = false;
        RangeImage.gameObject.SetActive(false);
        if (RangeImage_B != null)
        {
            RangeImage_B.enabled = false;
            RangeImage_B.gameObject.SetActive(false);
        }

        SetRangeImageAlpha(0);
        SingletonMonoBehaviour<SideRangeIndicator>.InitializeSingleton(this);
        // Starts disabled so Update does nothing until ShowRange enables it.
        this.enabled = false;
    }

    void SetRangeImageAlpha(float rangeImageAlphaToSet)
    {
        Color tGhettoColor = RangeImage.color;
        tGhettoColor.a = rangeImageAlphaToSet.Clamp01();
        RangeImage.color = tGhettoColor;

        if (RangeImage_B != null)
        {
            tGhettoColor = RangeImage_B.color;
            tGhettoColor.a = rangeImageAlphaToSet.Clamp01();
            RangeImage_B.color = tGhettoColor;
        }
    }

    /// <summary>
	/// Shows the range indicator between two relative heights.
    /// </summary>
    /// <param name="_top">Clamped 0f to 1f.</param>
    /// <param name="_bottom">Clamped 0f to 1f. Swapped with _top if it is the smaller one.</param>
    /// <param name="_timeToShow">Clamped 0.1f to 20f. Zero or less shows it for 2.85f.</param>
    public void ShowRange(float _top, float _bottom, float _timeToShow)
    {
        CancelInvoke("startHideRange");
        // Cancelling first means a repeated call restarts the hide timer instead of adding a
        // second one. For example, -1 hides after 2.85 s and 50 is clamped to 20 s; renaming
        // startHideRange breaks both calls.
        Invoke("startHideRange", _timeToShow <= 0.0000001f ? 2.85f : _timeToShow.ClampBetween(0.1f, 20.0f));

        rangeShowTarget = 1;
        topTarget = _top.Clamp01();
        bottomTarget = _bottom.Clamp01();

        // Swaps so that topTarget holds the smaller fraction: (0.9, 0.1) becomes top 0.1, bottom
        // 0.9.
        if (topTarget > bottomTarget)
        {
            float t = bottomTarget;
            float o = topTarget;
            topTarget = t;
            bottomTarget = o;
        }
        
        this.enabled = true;
        RangeImage.enabled = true;
        RangeImage.gameObject.SetActive(true);
        if (RangeImage_B != null)
        {
            RangeImage_B.enabled = true;
            RangeImage_B.gameObject.SetActive(true);
        }
    }

    void startHideRange()
    {
        rangeShowTarget = 0;
    }

    void Update()
    {
        // The alpha is read back from RangeImage each frame, so that colour is the only store of
        // the fade level.
        float rangeImageAlphaToSet = RangeImage.color.a;

        rangeImageAlphaToSet = Mathf.SmoothDamp(rangeImageAlphaToSet, rangeShowTarget, ref rangeShowVelocity, .28f);

        // Snaps to zero and stops updating only after hiding has been requested; while the band is
        // shown, the alpha eases toward 1.
        if (rangeImageAlphaToSet <= 0.0001f && rangeShowTarget == 0)
        {
            rangeImageAlphaToSet = 0;

            this.enabled = false;
        }

        SetRangeImageAlpha(rangeImageAlphaToSet);

        float height = SideRangeHolder.rect.height;

        top = Mathf.SmoothDamp(top, topTarget, ref topVelocity, .11f);
        bottom = Mathf.SmoothDamp(bottom, bottomTarget, ref bottomVelocity, .11f);

        // Fractions are measured down from the top. With a height of 400, top 0.1 and bottom 0.5
        // give a top inset of 40 and a bottom inset of 200.
        float _topOff = top * height;
        float _bottomOff = (1 - bottom) * height;

        RectTransform rt = RangeImage.GetComponent<RectTransform>();
        
        //Top value
        Vector2 bottomer = rt.offsetMax;
        // A negative offsetMax.y moves the top edge down from its anchor.
        bottomer.y = -_topOff;
        rt.offsetMax = bottomer;
        //Bottom value
        Vector2 topper = rt.offsetMin;
        topper.y = _bottomOff;
        rt.offsetMin = topper;
    }
}
