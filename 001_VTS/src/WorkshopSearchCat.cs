/*
 * Animates the Workshop search cat, on desktop only. ActivateCat shows the cat parts, enables its
 * animator and rolls for a halo. DeactivateCat hides them 0.9 s later, and activating again within
 * that time cancels the pending hide. While the cat is active, Update eases the eyes toward the
 * mouse's horizontal position, or toward random points while the cat is hovered, using SmoothDamp.
 */
using System;
using UnityEngine;

public class WorkshopSearchCat : MonoBehaviour
{
    [SerializeField] private const string 
        RANDOM_TRACKER_ID_HALO = "workshop_cat_halo", 
        RANDOM_TRACKER_ID_HALO_CRAB = "workshop_cat_halo_crab";
    
    public Animator WorkshopCatAnimator;
    public Animator WorkshopCatHaloAnimator;

    public GameObject EyeBlinkOverlay;
    public GameObject CatPartTop;
    public GameObject CatPartBottom;
    public GameObject Halo;
    public GameObject HaloCrab;

    private bool catActive = false;
    private bool hovering = false;
    public float currentEyeLeftRight = 0.5f;
    private float eyeLeftRightTarget = 0.5f;
    private float eyeLeftRightVelocity = 0;
    private float eyeLeftRightSpeed = 0.2f;

    [SerializeField] private RandomTracker haloRandomTracker;
    [SerializeField] private RandomTracker crabRandomTracker;

    void Start()
    {
        haloRandomTracker = RandomHelper.InitRandomTracker(RANDOM_TRACKER_ID_HALO, 0.010f, 0.01f, 0.1f, 50).Item2;
        crabRandomTracker = RandomHelper.InitRandomTracker(RANDOM_TRACKER_ID_HALO_CRAB, 0f, 0.1f, 0.1f).Item2;

        DeactivateCat();
    }

    void Update()
    {
        if (catActive)
        {
            // Mouse x as a fraction of screen width, shifted left by 0.1 and mapped into the 0.1
            // to 0.9 range, so the eyes never reach the extreme ends.
            float xPosNormalized = Input.mousePosition.x / Screen.width;
            float randomLookAtDefaultLeftRight = MathExtensions.MapAndClamp(xPosNormalized - 0.1f, 0f, 1f, 0.1f, 0.9f);

            // While hovered, the cat picks a new random target every frame with a shorter
            // smoothing time (0.1 instead of 0.19), so the eyes move quickly.
            eyeLeftRightSpeed = hovering ? 0.1f : 0.19f;
            eyeLeftRightTarget = hovering ? UnityEngine.Random.Range(0.1f, 0.9f) : randomLookAtDefaultLeftRight;
            currentEyeLeftRight = Mathf.SmoothDamp(currentEyeLeftRight, eyeLeftRightTarget, ref eyeLeftRightVelocity, eyeLeftRightSpeed);
            WorkshopCatAnimator.SetFloat("LeftRight", currentEyeLeftRight);
        }
    }

    public void ClickedCat()
    {
        WorkshopCatAnimator.SetBool("Hide", true);
    }

    public void ShowCat()
    {
        WorkshopCatAnimator.SetBool("Hide", false);
    }

    /// <summary>
    /// The hover start waits 0.1425 s and any later hover event cancels it, so a brief pass over
    /// the cat never starts the shake and sweat; ending the hover clears them at once.
    /// </summary>
    public void CatHover(bool startedHovering)
    {
        CancelInvoke("startHoveringDelayed");

        if (startedHovering)
        {
            Invoke("startHoveringDelayed", 0.1425f);
        }
        else
        {
            hovering = false;
            WorkshopCatAnimator.SetFloat("Shake", 0f);
            WorkshopCatAnimator.SetBool("Sweat", false);
        }
    }

    private void startHoveringDelayed()
    {
        hovering = true;
        WorkshopCatAnimator.SetFloat("Shake", 1f);
        WorkshopCatAnimator.SetBool("Sweat", true);
    }

    public void ActivateCat()
    {
        if (PlatformHelper.IsDesktop)
        {
            CancelInvoke("deactivateCatDelayed");
            CatPartTop.SetActive(true);
            CatPartBottom.SetActive(true);
            WorkshopCatAnimator.enabled = true;
            catActive = true;

            checkHaloAndCrab();
        }
    }

    private void checkHaloAndCrab()
    {
        Halo.SetActive(false);
        HaloCrab.SetActive(false);

        // The crab is rolled only after a successful halo roll, so it never appears without the
        // halo and its tracker is consulted only then.
        bool haloRoll = RandomHelper.RollFor(haloRandomTracker);
        bool crabRoll = haloRoll && RandomHelper.RollFor(crabRandomTracker);

        if (haloRoll)
        {
            Halo.SetActive(true);
        
            if (crabRoll)
                HaloCrab.SetActive(true);
        }
    }

    public void DeactivateCat()
    {
        if (PlatformHelper.IsDesktop)
        {
            CancelInvoke("deactivateCatDelayed");
            Invoke("deactivateCatDelayed", 0.9f);
        }
    }

    /// <summary>
    /// Also resets CrabFalling, so the crab-falling state does not carry into the next activation.
    /// </summary>
    private void deactivateCatDelayed()
    {
        CatPartTop.SetActive(false);
        CatPartBottom.SetActive(false);
        WorkshopCatHaloAnimator.SetBool("CrabFalling", false);
        WorkshopCatAnimator.enabled = false;
        catActive = false;
        hovering = false;
    }

    public void ClickedCrab()
    {
        WorkshopCatHaloAnimator.SetBool("CrabFalling", true);
    }
}
