/// <summary>
/// Scroller cell that plays an animator and keeps its progress in a shared data object, so recycled
/// cells resume where the animation was. On the first bind it marks the data as started and records
/// the animator's current state. Later binds replay the saved state hash at the saved normalized
/// time. While active, Update saves the state every frame. A click sets a trigger and schedules one
/// reset 0.2 seconds later, without stacking resets.
/// </summary>
public class RattoAnimationView : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView
{
    const int ANIMATION_LAYER = 0;
    const string RATTO_CLICKED_ANIMATION_TRIGGER_NAME = "Clicked";

    public UnityEngine.Animator RattoAnimator;

    ExpEditorData_RatCellData data;

    public void SetData(ExpEditorData_RatCellData data, int dataIndex)
    {
        this.data = data;
        this.dataIndex = dataIndex;

        if (data.AnimationStarted)
        {
            RattoAnimator.Play(data.AnimationHash, ANIMATION_LAYER, data.AnimationTime);
        }
        else
        {
            data.AnimationStarted = true;
            saveAnimatorState();
        }
    }

    public void RattoClicked()
    {
        if (!active) return;

        RattoAnimator?.SetTrigger(RATTO_CLICKED_ANIMATION_TRIGGER_NAME);

        if (!this.IsInvoking(nameof(clearRatAnimatorTrigger)))
        {
            this.Invoke(nameof(clearRatAnimatorTrigger), 0.2f);
        }
    }

    void clearRatAnimatorTrigger()
    {
        if (active)
        {
            RattoAnimator?.ResetTrigger(RATTO_CLICKED_ANIMATION_TRIGGER_NAME);
        }
    }

    void Update()
    {
        if (active)
        {
            saveAnimatorState();
        }
    }

    void saveAnimatorState()
    {
        var state = RattoAnimator.GetCurrentAnimatorStateInfo(ANIMATION_LAYER);
        this.data.AnimationHash = state.fullPathHash;
        this.data.AnimationTime = state.normalizedTime;
    }
}
