/*
 * Shows a single on-screen compass whose arrow points in a requested direction, with optional
 * text, and hides it after a timeout. ShowDirection activates the component and container, sets
 * the target angle, turns the animator flag on and schedules hideDelayed. Update eases the arrow
 * toward the target each frame. Once the flag is off and the visibility group's alpha reaches
 * zero, Update disables the component and deactivates the container. Awake starts it disabled, so
 * Update runs only after a ShowDirection call.
 */
using System;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class GenericCompass : SingletonMonoBehaviour<GenericCompass> {
    [Range(-360f, 360f)] public float test_Value;
    public GenericCompassZeroPoint test_BaseZeroPoint;
    public GenericCompassDirection test_BaseDirection;
    public string test_Name;

    public RectTransform DirectionArrowTransform;
    public Animator CompassAnimator;
    public TextMeshProUGUI DirectionText;
    public CanvasGroup CompassVisibilityGroup;
    public GameObject CompassContainer;

    const string LOG_TAG = "[DirectionIndicator]";
    const string ANIMATOR_ON_TAG = "on";
    private float targetAngle;
    private bool currentlyTesting;

    private FadeQuaternion compassDirectionFade = new FadeQuaternion(0.08f, 0);
    #region standard unity methods

    void Awake() {
        InitializeSingleton();

        base.enabled = false;
    }

    void Start() {
    }

    public void ShowDirection(float timeout, float direction, GenericCompassZeroPoint zeroIsCompassDirection, GenericCompassDirection movementDirection, string text) {
        base.enabled = true;
        this.CompassContainer.SetActive(true);

        float zeroTarget = (float)zeroIsCompassDirection;
        // The direction is scaled by the movement enum's integer value, then the zero point is
        // subtracted. C# % keeps the dividend's sign, so the result lies strictly between -360 and
        // 360. For example, a multiplier of 1 and a zero point of 90 turn direction 450 into 0.
        this.targetAngle = ((direction * (int)movementDirection) - zeroTarget) % 360f;
        this.compassDirectionFade.SetTargetQuaternionZ(this.targetAngle);

        this.CompassAnimator.SetBool(ANIMATOR_ON_TAG, true);

        if (text == null || StringHelper.IsNullOrEmptyOrWhitespace(text)) {
            this.DirectionText.text = string.Empty;
        } else {
            this.DirectionText.text = text;
        }

        // Cancelling first restarts the hide timer, so repeated calls extend the display. Invoke
        // finds the method by name string, so renaming hideDelayed would silently stop hiding.
        this.CancelInvoke("hideDelayed");
        this.Invoke("hideDelayed", timeout.ClampBetween(0.14352f, 10f));
    }

    /// <summary>
    /// Only clears the flag. Deactivation waits in Update until the visibility group's alpha is
    /// zero.
    /// </summary>
    void hideDelayed() {
        this.CompassAnimator.SetBool(ANIMATOR_ON_TAG, false);
    }

    void Update() {
        if (this.currentlyTesting) {
            // In test mode the compass is reshown every frame with a 1 second timeout, so it stays
            // visible.
            this.ShowDirection(1, this.test_Value, this.test_BaseZeroPoint, this.test_BaseDirection, this.test_Name);
        }

        this.compassDirectionFade.SetTargetQuaternionZ(this.targetAngle);
        this.compassDirectionFade.Update();
        this.DirectionArrowTransform.localRotation = this.compassDirectionFade.Value;


        if (!this.CompassAnimator.GetBool(ANIMATOR_ON_TAG) && this.CompassVisibilityGroup.alpha <= 0) {
            base.enabled = false;
            this.CompassContainer.SetActive(false);
        }
    }

    [EditorCools.Button()] public void TestCompass() {
        this.currentlyTesting = !this.currentlyTesting;

        // Toggling off passes 0.1, which the clamp raises to 0.14352 seconds.
        this.ShowDirection(this.currentlyTesting ? 10 : 0.1f, this.test_Value, this.test_BaseZeroPoint, this.test_BaseDirection, this.test_Name);
    }

    #endregion
}
