/*
 * Decides, on each Set call made as the quick input window opens or closes, whether a small cat
 * picture appears. While shown, a repeating random timer makes it blink. The show chance is 3%
 * plus a bonus that grows by 0.01 after each roll and resets whenever the cat shows. A successful
 * roll also keeps the cat for the next 2 to 7 openings. Clicks count as pets; at the 7th to 11th
 * pet it fades out, logs a message and stays hidden for about 64 seconds. On some vanish counts it
 * offers a link on desktop.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class QuickInputCat : SingletonMonoBehaviour<QuickInput>
{
    public const string LOG_TAG = "[Cat]";

    private const float CAT_CHANCE_BASE = 0.03f;
    private const float CAT_GONE_TIME_SECONDS = 63.7582f;

    private const string CAT_LINK = "https://meow.example/cat";

    private const int CAT_PET_LIMIT = 6;

    public RawImage CatImage;
    public Texture2D EyesOpenTexture;
    public Texture2D EyesClosedTexture;
    public GameObject CatButton;
    public GameObject CatImageMainGameObject;
    public Animator CatAnimator;
    public CanvasGroup CatCanvasGroup;

    [SerializeField]
    private bool catClickable = true;
    [SerializeField]
    private bool catGoneForABit = false;
    [SerializeField]
    private int catClickCounter = 0;

    [SerializeField]
    private float blinkChance = 0f;
    [SerializeField]
    private float catChance = 0f;
    [SerializeField]
    private int catShowTimes = 0;
    [SerializeField]
    private int catVanishCounter = 0;

    void Awake()
    {
        CatImage.enabled = false;
    }

    void Start()
    {
    }

    public void Set(bool setShown)
    {
        if(setShown == true)
        {
            // if the cat just vanished, don't show cat
            if(catGoneForABit == true)
            {
                CatImage.enabled = false;
                catShowTimes = 0;
            }
            else
            {
                CatImage.enabled = true;

                // A show streak counts down here, and only when it is used up is a new chance
                // rolled.
                if(catShowTimes <= 0)
                {
                    // Clamped to 0.01..0.81; after five misses the bonus is 0.05, so the next roll
                    // uses 0.08.
                    bool showsCat = RandomHelper.RollRandom(MathExtensions.ClampBetween(CAT_CHANCE_BASE + catChance, 0.01f, 0.81f));
                    catChance += 0.01f;

                    if(showsCat == false)
                    {
                        CatImage.enabled = false;
                    }
                    else
                    {
                        // A hit shows the cat now and for the next 2 to 7 Set(true) calls, counted
                        // down above.
                        catShowTimes = RandomHelper.RandomIntInclusive(2, 7);
                    }
                }
                else
                {
                    catShowTimes -= 1;
                }
            }
        }

        // On Set(false) the button and image object are hidden, while CatImage.enabled keeps its
        // last value.
        bool catCanShowNow = (setShown == true) && (CatImage.enabled == true);

        if(catCanShowNow == true)
        {
            // A shown cat resets the bonus chance, and a faded-out group is restored to full
            // opacity.
            catChance = 0f;

            if(CatCanvasGroup.alpha <= 0.9999999f)
            {
                CatCanvasGroup.alpha = 1f;
            }
        }

        // Each show or hide resets the pet count and restarts blinking with open eyes and a fresh
        // blink chance between 0.02 and 0.21.
        catClickCounter = 0;
        CatButton.SetActive(catCanShowNow);
        CatImageMainGameObject.SetActive(catCanShowNow);

        CancelInvoke(nameof(catAnimation));
        CancelInvoke(nameof(blinkEnd));

        CatImage.texture = EyesOpenTexture;
        blinkChance = RandomHelper.RandomFloatInclusive(0.02f, 0.21f);

        if(setShown == true)
        {
            // Ticks about every 0.21 to 0.22 seconds while shown; after Set(false) it stays
            // cancelled.
            InvokeRepeating(nameof(catAnimation), 0.3f, RandomHelper.RandomFloatInclusive(0.211f, 0.219f));
        }
    }

    private void catAnimation()
    {
        float blinkChanceAdd = 0.0017839f; // chance gets steadily higher with time

        blinkChance += blinkChanceAdd;
        // Each tick rolls 0.031 plus the chance, clamped to 0.001..0.711. A blink resets the
        // chance to 0.001..0.071, or with 10.3% odds to 0.215 for a likely quick second blink.
        if(RandomHelper.RollRandom(MathExtensions.ClampBetween(0.031f + blinkChance, 0.001f, 0.711f)) == true)
        {
            blinkChance = 0.001f + (RandomHelper.RandomFloat01Inclusive() * 0.07f);

            CatImage.texture = EyesClosedTexture;
            if(RandomHelper.RollRandom(0.103f) == true)
            {
                blinkChance = 0.215f;
            }
            // Eyes reopen after about 0.15 s, before the next tick.
            Invoke(nameof(blinkEnd), 0.149481f);
        }
        else
        {
            CatImage.texture = EyesOpenTexture;
        }
    }
    private void blinkEnd()
    {
        CatImage.texture = EyesOpenTexture;
    }

    public void Clicked()
    {
        // Clicks are ignored while the cat is hidden, cooling down, not fully opaque or gone. Each
        // accepted click starts a 1.21 s cooldown.
        if(enabled == false || CatImage.enabled == false || catClickable == false || CatCanvasGroup.alpha < 1f || catGoneForABit == true) { return; }

        catClickCounter += 1;
        catClickable = false;

        Invoke(nameof(canClickCatAgain), 1.21f);

        string meowEnd = StringHelper.RepeatString("!", catClickCounter);
        Debug.Log(LOG_TAG + " Meow" + meowEnd);

        CatAnimator.SetTrigger("Clicked");

        // The threshold is rolled anew on each click as 6 plus 1..5, so the cat leaves somewhere
        // between the 7th and 11th pet.
        if(catClickCounter >= (CAT_PET_LIMIT + RandomHelper.RandomIntInclusive(1, 5)))
        {
            catChance = 0f;
            catShowTimes = 0;
            catGoneForABit = true;
            // Dropping alpha below 1 at once makes Clicked reject further clicks during the fade.
            CatCanvasGroup.alpha -= 0.008f;

            InvokeRepeating(nameof(fadeOut), 0.04f, 0.04f);
        }
    }

    private void fadeOut()
    {
        catGoneForABit = true;
        // Fades by 0.039 every 0.04 s, so from 0.992 it reaches zero in 26 ticks, about one
        // second.
        CatCanvasGroup.alpha = MathExtensions.Clamp01(CatCanvasGroup.alpha - 0.039f);

        if(CatCanvasGroup.alpha <= 0.001f)
        {
            CatCanvasGroup.alpha = 0f;
            CancelInvoke(nameof(fadeOut));

            Debug.Log(LOG_TAG + " See you later, meow!");

            Invoke(nameof(catLog), 1.7413f);

            // catGoneForABit stays true until catIsBack runs, so Set keeps the cat hidden that
            // long.
            Invoke(nameof(catIsBack), CAT_GONE_TIME_SECONDS);
        }
    }

    private void catLog()
    {
        Debug.Log(LOG_TAG + " Oh and check this out, meow: " + CAT_LINK);

        catVanishCounter += 1;
        // The link offer appears only on the 3rd, 9th, 17th, 33rd, 61st and 129th vanish.
        if(catVanishCounter == 3 || catVanishCounter == 9 || catVanishCounter == 17 || catVanishCounter == 33 || catVanishCounter == 61 || catVanishCounter == 129)
        {
            Invoke(nameof(showCatLink), 0.87621f);
        }
    }
    private void showCatLink()
    {
        if(PlatformHelper.IsDesktop == true && PlatformHelper.SupportsWebItems == true)
        {
            WebHelper.AskBeforeOpen(CAT_LINK, false);
        }
    }

    private void catIsBack()
    {
        catGoneForABit = false;
    }

    private void canClickCatAgain()
    {
        catClickable = true;
    }
}
