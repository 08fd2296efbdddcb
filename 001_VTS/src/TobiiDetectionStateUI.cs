/*
 * Shows whether the tracker sees the user and each eye. Each indicator is a CanvasGroup whose
 * alpha is full when the target is found and 0.65 when it is not, plus an X object that is shown
 * only when the target is not found. Start resets the shared state and all indicators to not
 * found. The setters then change the UI only when a value actually changes.
 */
using LeTai.TrueShadow;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



public class TobiiDetectionStateUI : MonoBehaviour
{
    private const float FOUND_ALPHA = 1f;
    private const float NOT_FOUND_ALPHA = 0.65f;
    
    public CanvasGroup FoundUser_User;                  // bool
    public GameObject FoundUser_User_X;
    public CanvasGroup FoundUser_Eyes_Left, FoundUser_Eyes_Right;       // bool
    public GameObject FoundUser_Eyes_X_Left, FoundUser_Eyes_X_Right;

    /// <summary>
    /// The last applied states are static, so they are shared by every instance, and Start resets
    /// them to false along with the visuals.
    /// </summary>
    private static bool FoundUser_User_State = false;
    private static bool FoundUser_Eyes_State_Left = false, FoundUser_Eyes_State_Right = false;




    private void Awake()
    {
    }

    // Initialize UI based on program state
    private void Start()
    {
        // Disable user position UI bools
        FoundUser_User_State = false;
        FoundUser_Eyes_State_Left = false;
        FoundUser_Eyes_State_Right = false;

        FoundUser_User.alpha = NOT_FOUND_ALPHA;
        FoundUser_User_X.SetActive(true);
        FoundUser_Eyes_Left.alpha = NOT_FOUND_ALPHA;
        FoundUser_Eyes_X_Left.SetActive(true);
        FoundUser_Eyes_Right.alpha = NOT_FOUND_ALPHA;
        FoundUser_Eyes_X_Right.SetActive(true);
    }


    /// <summary>
    /// Compares against the stored state and touches the UI only on a change. For example, repeated
    /// true calls after the first one do nothing.
    /// </summary>
    public void SetFound_User(bool foundState)
    {
        if (foundState != FoundUser_User_State)
        {
            FoundUser_User_State = foundState;
            FoundUser_User.alpha = foundState ? FOUND_ALPHA : NOT_FOUND_ALPHA;
            FoundUser_User_X.SetActive(!foundState);
        }
    }
    /// <summary>
    /// The left and right eyes are checked separately, so one eye can change while the other stays
    /// as it is.
    /// </summary>
    public void SetFound_Eye(bool foundStateLeft, bool foundStateRight)
    {
        if (foundStateLeft != FoundUser_Eyes_State_Left)
        {
            FoundUser_Eyes_State_Left = foundStateLeft;
            FoundUser_Eyes_Left.alpha = foundStateLeft ? FOUND_ALPHA : NOT_FOUND_ALPHA;
            FoundUser_Eyes_X_Left.SetActive(!foundStateLeft);
        }
        if (foundStateRight != FoundUser_Eyes_State_Right)
        {
            FoundUser_Eyes_State_Right = foundStateRight;
            FoundUser_Eyes_Right.alpha = foundStateRight ? FOUND_ALPHA : NOT_FOUND_ALPHA;
            FoundUser_Eyes_X_Right.SetActive(!foundStateRight);
        }
    }
}
