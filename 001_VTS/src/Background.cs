/*
 * Base for selectable backgrounds that fade a CanvasGroup between 0 and 1. Show activates the
 * object, calls Load and sets the target to 1. Hide sets the target to 0. Update smooths the alpha
 * toward the target, then unloads and deactivates once it is near 0.
 */
using UnityEngine;
using UnityEngine.Events;


public abstract class Background : MonoBehaviour
{
    public string BackgroundName;
    
    public UnityEvent BackgroundSelected;
    
    public UnityEvent BackgroundDeselected;

    protected CanvasGroup visibilityGroup;
    protected int targetVisibility;
    protected float currentVisibility;
    protected float fadeVelocity;

    protected abstract void Load();

    protected abstract void Unload();

    public virtual void Awake()
    {
        this.visibilityGroup = GetComponent<CanvasGroup>();
        // targetVisibility starts at 0, so a background begins hidden with no fade-in.
        this.currentVisibility = this.targetVisibility;
        this.visibilityGroup.alpha = this.targetVisibility;
    }

    public virtual void Update()
    {
        // SmoothDamp with a 0.2 s smooth time; fadeVelocity carries its speed between frames.
        this.currentVisibility = Mathf.SmoothDamp(this.currentVisibility, this.targetVisibility, ref this.fadeVelocity, 0.2f);
        this.visibilityGroup.alpha = this.currentVisibility;

        // Deactivating stops Update, so Unload runs once per hide rather than every frame.
        if (this.targetVisibility == 0 && (this.currentVisibility).FloatEquals(this.targetVisibility, 0.001f))
        {
            this.Unload();
            this.gameObject.SetActive(false);
        }
    }

    public void Hide()
    {
        this.targetVisibility = 0;
        if (this.BackgroundDeselected != null) this.BackgroundDeselected.Invoke();
    }

    public void Show()
    {
        // Activation must come first, because an inactive object gets no Update and could not fade
        // in.
        this.gameObject.SetActive(true);
        this.Load();
        this.targetVisibility = 1;
        if (this.BackgroundSelected != null) this.BackgroundSelected.Invoke();
    }
}
