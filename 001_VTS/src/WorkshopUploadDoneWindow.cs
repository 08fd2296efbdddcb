/*
 * Shows a completion window for an uploaded workshop item. Show activates the GameObject, stores
 * the item's ID and name, resets the animator and turns the window on. OK turns it off, reports
 * the end of the interaction to WorkshopHelper, and two seconds later deactivates the GameObject
 * unless Show reopened it meanwhile.
 */
using Lean.Gui;
using UnityEngine;

public class WorkshopUploadDoneWindow : MonoBehaviour
{
    public LeanWindow BaseWindow;
    public RectTransform MainWindowPanel;

    public Animator UploadAnimator;

    /// <summary>
    /// turnOffUIDelayed reads this to avoid deactivating a window reopened within the delay.
    /// </summary>
    private bool on;
    private string currentWorkshopItemName;
    private ulong currentWorkshopItemID;

    // Start is called before the first frame update
    void Start()
    {
        initWindow();
    }

    private void test_Show()
    {
        Show(2785185600, "test");
    }

    private void initWindow()
    {
        this.GetComponent<CanvasGroup>().alpha = 0;

        disableWindow();

        var tf = (RectTransform) this.transform;
        tf.SetLeft(0);
        tf.SetRight(0);
        
        this.gameObject.SetActive(false);
    }

    public void Show(ulong workshopID, string workshopName)
    {
        this.gameObject.SetActive(true); // just to be sure...
            
        currentWorkshopItemID = workshopID;
        currentWorkshopItemName = workshopName;

        ResetAnimation();
        enableWindow();
    }

    public void ClickedButtonOK()
    {
        disableWindow();
        WorkshopHelper.WorkshopInteractionEnded();
        // Invoke finds the method by name, so this string must match turnOffUIDelayed.
        Invoke("turnOffUIDelayed", 2);
    }

    private void turnOffUIDelayed()
    {
        if (!on)
        {
            this.gameObject.SetActive(false);
        }
    }

    public void ClickedButtonWorkshop()
    {
        WebHelper.Open(WorkshopHelper.GetWorkshopLinkFor(currentWorkshopItemID));
    }

    private void enableWindow()
    {
        on = true;
        BaseWindow.TurnOn();
    }

    private void disableWindow()
    {
        on = false;
        BaseWindow.TurnOff();
    }

    public bool IsOn()
    {
        return on;
    }
    
    public void ResetAnimation()
    {
        UploadAnimator.SetTrigger("Reset");
    }
}
