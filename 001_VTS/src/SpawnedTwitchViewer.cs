using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class SpawnedTwitchViewer : MonoBehaviour
{
    private const string LOG_TAG = "SpawnedTwitchViewer";

    // Lifetime constants — change these to tune behaviour, do not hardcode at call site.
    private float BASE_LIFETIME_SECONDS = 43f;
    private float RANDOM_MIN_LIFETIME_SECONDS = 10f;
    private float RANDOM_MAX_LIFETIME_SECONDS = 20f;

    // Fade-out duration: FADE_DURATION seconds to go from alpha 1 → 0.
    private const float FADE_DURATION = 1.1f;

    /// How far below the bottom camera edge a fading viewer must travel before it is destroyed.
    private const float DESTROY_BELOW_SCREEN_OFFSET = 120f;

    // Hard cap: destroy regardless of position if still visible after this many seconds.
    private const float DESTROY_HARD_TIMEOUT_EXTRA = 8f;

    // Bounciness constants — change these to tune bounce behaviour, do not hardcode at call site.
    float BOUNCINESS = 0.7f;
    private const float SPAWN_SIZE_MIN = 1.3f;
    private const float SPAWN_SIZE_MAX = 1.8f;

    // Username label constants — change these to tune label appearance, do not hardcode at call site.
    private float BASE_LABEL_OFFSET_Y = 5.3f;
    private const float LABEL_ALPHA = 0.652f;
    private const float LABEL_FONT_SIZE = 15f;
    private const int LABEL_SORTING_ORDER_OFFSET = 1000;
    private const float LABEL_Z_OFFSET = -0.01f;
    private const float LABEL_Y_OFFSET_VARIATION = 1f;
    private const float LABEL_DRAG_SCALE = 1.172f;
    private const float LABEL_DRAG_SCALE_DURATION = 0.068f;

    private static readonly string[] TwitchUsernames = new string[]
    {
        "xX_DarkSlayer_Xx",
        "CoolGamer99",
        "PixelWizard42",
        "NightOwlTV",
        "StreamQueen",
        "ProSniper2000",
        "kawaii_potato",
        "DragonRider88",
        "ChaoticNeutral",
        "VoidWalker",
        "LuckyPanda7",
        "RetroGamerDude",
        "ShadowNinja99",
        "CryptoKing420",
        "GlitchHunter",
        "MidnightCoder",
        "FluffyBunny",
        "IronFist77",
        "StarGazer21",
        "TurboCat",
        "NekoSenpai",
        "BlazeRunner",
        "FrostyMage",
        "ThunderClap9",
        "SilentArrow",
        "RagingPhoenix",
        "MemeLord500",
        "JellyBean99",
        "CosmicDrifter",
        "PixelPirate",
        "NeonKnight",
        "WildCard88",
        "ArcaneWitch",
        "SpeedDemon7",
        "LazyPanda",
        "StealthMode",
        "ChaosAgent",
        "MysticFox",
        "IceQueen",
        "SonicBoom22",
        "GhostRider",
        "CupcakeDestroyer",
        "AlphaWolf",
        "ByteNinja",
        "DoomBringer",
        "SapphireStorm",
        "ToxicAvenger",
        "ChibiDragon",
        "NachtFalke",
        "UltraMarine",
        "ZenMaster99",
        "FireStarter",
        "EpicFail420",
        "RubyRaider",
        "CryptoNerd",
        "CloudSurfer",
        "MoonChild77",
        "NinjaKat",
        "SlimShader",
        "DeltaForce",
        "QuantumLeap",
        "OmegaStrike",
        "PastelGhost",
        "VampireLord",
        "RetroWave",
        "BigBrainTime",
        "TwitchAddict",
        "SnaccAttacc",
        "KaijuFan",
        "StellarDrift",
        "GoldenEagle",
        "PlasmaBeam",
        "WitchDoctor",
        "SleepyStreamer",
        "AquaFrost",
        "LunarWolf",
        "GremlinMode",
        "HyperLink",
        "CelestialFox",
        "SavageMode",
        "NoodleArms",
        "VortexBlaze",
        "GigaChad",
        "SoftServe",
        "MechWarrior",
        "DuskHunter",
        "WarpSpeed9",
        "CherryBomb",
        "IronCurtain",
        "PrismBreaker",
        "GlowBug",
        "TurboNerd",
        "SolarFlare",
        "ObsidianBlade",
        "FuzzyLogic",
        "NullPointer",
        "BitCrusher",
        "AstroKitty",
        "BlinkTwice",
        "HexManiac",
        "iiii",
        "WWWWWWWWWWWWWWWWWWWWWWWWW",
        "WWWWWWWWWWWWWWWWWWWWWWWWW",
    };

    public Camera BounceCamera;
    public Rigidbody2D Rb;
    public CircleCollider2D Circle;
    public SpriteRenderer SpriteRendererRef;
    public TextMeshPro Label;
    public Transform LabelTransform;
    public SpriteRenderer UserBadgeSprite1;
    public SpriteRenderer UserBadgeSprite2;
    public Transform BadgeTransform;
    public TrailRenderer AttackTrail;
    public GameObject CollisionGameObject;

    private float labelYOffsetActual = 0f;

    private float lifetimeTimer = 0f;
    private float fadeTimer = 0f;
    private float actualLifetime;
    private bool isDropping = false;

    // Horizontal gap between the right edge of the badge and the label's bounding box.
    private const float BADGE_GAP = 1.42f; 

    // Label offset applied based on how many badges are currently visible.
    private const float LABEL_X_OFFSET_ONE_BADGE = 0.6f;
    private const float LABEL_X_OFFSET_TWO_BADGES = 1.2f;

    // Badge alpha (slightly translucent to match label).
    private const float BADGE_ALPHA = 0.72f;

    // Chance of showing the first badge, and of showing the second badge once the first is shown.
    private const float BADGE1_SHOW_CHANCE = 0.7f;
    private const float BADGE2_SHOW_CHANCE = 0.1f;

    // Rainbow (user_mem_rainbow) — activated only when the 2nd badge is shown.
    private const float RAINBOW_SPEED = 0.55f; // full hue cycles per second
    private const float RAINBOW_SPREAD = 0.55f; // hue spread across the label string
    private const float RAINBOW_SATURATION = 0.9f;
    private const float RAINBOW_VALUE = 0.95f;

    // Label scale blend: 0 = idle (1×), 1 = dragging (LABEL_DRAG_SCALE).
    private float labelScaleT = 0f;

    // Drag — position-only, no torque, preserves upright people.
    private bool isDragging = false;
    private Vector3 dragOffset;
    private Vector3 dragVelocity;
    private const float DRAG_SMOOTHING = 14f;
    private const float DRAG_VELOCITY_THRESHOLD = 0.01f;

    // Speed per seconds
    private const float SPIN_DECAY_BASE = 0.002f;
    private const float THROW_SPIN_FACTOR = 1.16f;
    private const float THROW_SPIN_MAX = 600f;

    // Uprighting — runs after drag is fully released and angular velocity has settled.
    private bool isUprighting = false;
    private float uprightAngularVelocity = 0f;
    private float swingAngle = 0f;
    private float swingAngleVelocity = 0f;
    private float uprightAngle = 0f;
    private const float UPRIGHT_DURATION = 0.53f; // seconds for the full smooth return to 0°
    private const float UPRIGHT_SPIN_THRESHOLD = 15f; // deg/s — start uprighting when spin drops below this
    private const float UPRIGHT_RELEASE_CARRYOVER = 0.44f; // fraction of angularVelocity preserved on release (skips settling delay)

    // Horizontal swing — pivots the character around its hands based on drag direction.
    private const float SWING_MAX_ANGLE = 20f; // degrees of max swing in either direction
    private const float SWING_SPEED_SCALE = 150f; // drag speed value mapped to max swing angle
    private const float SWING_SMOOTH_TIME = 0.07f; // seconds to ease in/out of the swing
    
    // Floor
    private const float FLOOR_Y_OFFSET = 0.68f; // Distance from the bottom of the screen to the floor.

    // Floor bounciness every Interval (different seed for each Twitch user)
    private bool isOnFloor = false;
    private float floorSettleTimer = 0f;
    private float floorJumpCooldown = 0f;
    private float actualSettleTime;
    private const float FLOOR_JUMP_SETTLE_TIME_MIN = 2f;
    private const float FLOOR_JUMP_SETTLE_TIME_MAX = 4f;
    
    private const float FLOOR_JUMP_COOLDOWN_MIN = 7f;
    private const float FLOOR_JUMP_COOLDOWN_MAX = 19f;
    
    private const float FLOOR_FRICTION = 0.92f; // Horizontal speed multiplier applied on floor bounce.
    private const float FLOOR_ANGULAR_DAMPING = 0.87f; // Angular velocity multiplier applied on floor bounce.

    private const float FLOOR_JUMP_IMPULSE_MIN = 55f;
    private const float FLOOR_JUMP_IMPULSE_MAX = 75f;
    private const float FLOOR_JUMP_ANGLE_THRESHOLD = 8f; // Degrees from upright before a jump can fire.
    private const float FLOOR_JUMP_MAX_SPIN = 400f; // Max stored angular velocity for time-based return.
    private bool isFloorJumping = false;
    private float floorJumpStartAngle = 0f; // Angle at moment of jump, used to detect 180° crossing.

    // Smaller it gets as jumps accumulate (floor contact).
    private const int FLOOR_JUMP_SHRINK_MAX_COUNT = 3;
    private const float FLOOR_JUMP_SHRINK_PER_JUMP = 0.02f;
    private int floorJumpShrinkCount = 0;
    
    // Attacking
    private const float ATTACK_JUMP_IMPULSE = 300f;
    private const float ATTACK_LAUNCH_FORCE = 500f;
    private const float ATTACK_LAUNCH_DELAY = 0.29f;
    private const float ATTACK_KILL_MIN_SPEED = 80f;
    private bool isAttacking = false;
    private bool isLaunched = false;
    private SpawnedTwitchViewer attackTarget;
    private float attackLaunchTimer;
    
    private bool fightModeActive = false;
    private float fightModeTimer = 0f;
    private const float FIGHT_MODE_INTERVAL_MIN = 1f;
    private const float FIGHT_MODE_INTERVAL_MAX = 6f;
    
    // Reference to all spawned viewers, so the attacker can find a random target.
    private static readonly List<SpawnedTwitchViewer> s_allViewers = new List<SpawnedTwitchViewer>();

    /// Spawn animation — radial wave outward from the origin viewer.
    private const float WAVE_SCREEN_CROSS_TIME = 1.61f;   // seconds to reach the far screen corner (origin → corners)
    private const float WAVE_GLOBAL_COOLDOWN = 12f; // minimum seconds between waves across all viewers
    private const float WAVE_TRIGGER_CHANCE = 0.43f;
    private static bool s_waveActive = false;
    private static Vector2 s_waveOrigin = Vector2.zero;
    private static float s_waveRadius = 0f;
    private static float s_waveSpeed = 0f;
    private static float s_waveGlobalCooldown = 0f;
    private static int s_waveLastUpdateFrame = -1;
    private bool waveTriggered = false;
    private bool hasEnteredScreen = false;

    private bool rainbowEnabled = false;
    private float rainbowTimeOffset = 0f;

    [Range(0f, 1f)]
    public float RainbowDarkness;
    public Color RainbowOverlayColor = new Color(1f, 1f, 1f, 0f);
    [Range(0f, 1f)]
    public float RainbowAlpha = 1f;


    public void Init()
    {
        s_allViewers.Add(this);

        // Lifetime is the base plus a random extra, so with the current values each viewer lives
        // between 53 and 63 seconds before it starts to fade.
        actualLifetime = BASE_LIFETIME_SECONDS + RandomHelper.RandomFloatInclusive(RANDOM_MIN_LIFETIME_SECONDS, RANDOM_MAX_LIFETIME_SECONDS);
        floorJumpCooldown = RandomHelper.RandomFloatInclusive(FLOOR_JUMP_COOLDOWN_MIN, FLOOR_JUMP_COOLDOWN_MAX);
        actualSettleTime = RandomHelper.RandomFloatInclusive(FLOOR_JUMP_SETTLE_TIME_MIN, FLOOR_JUMP_SETTLE_TIME_MAX);
        hasEnteredScreen = false;

        rainbowEnabled = false;
        // A random phase of up to one full hue cycle (about 1.8 s) keeps rainbow labels out of
        // sync with each other.
        rainbowTimeOffset = RandomHelper.RandomFloatInclusive(0f, 1f / RAINBOW_SPEED);

        float sizeFactor = RandomHelper.RandomFloatInclusive(SPAWN_SIZE_MIN, SPAWN_SIZE_MAX);
        transform.localScale = new Vector3(sizeFactor, sizeFactor, transform.localScale.z);

        if (SpriteRendererRef != null)
        {
            bool flipX = RandomHelper.RandomBool();
            if (flipX)
            {
                SpriteRendererRef.flipX = true;
            }
        }

        createLabel();
    }

    private void createLabel()
    {
        int spawnedLayer = LayerMask.NameToLayer("Live2DLayer");
        gameObject.layer = spawnedLayer;
        foreach (Transform child in transform)
        {
            child.gameObject.layer = spawnedLayer;
        }

        LabelTransform.gameObject.layer = spawnedLayer;
        labelYOffsetActual = BASE_LABEL_OFFSET_Y + RandomHelper.RandomFloatInclusive(0f, LABEL_Y_OFFSET_VARIATION);
        LabelTransform.localPosition = new Vector3(0f, labelYOffsetActual, LABEL_Z_OFFSET);

        Label.text = TwitchUsernames[RandomHelper.RandomIntInclusive(0, TwitchUsernames.Length - 1)];
        Label.fontSize = LABEL_FONT_SIZE + RandomHelper.RandomFloatInclusive(0f, 2f);
        Label.alignment = TextAlignmentOptions.Center;

        Label.color = new Color(0.75f, 0.1f, 0.35f, LABEL_ALPHA);
        Label.sortingOrder =
            (SpriteRendererRef != null ? SpriteRendererRef.sortingOrder : 0) + LABEL_SORTING_ORDER_OFFSET;

        // Configure badge visibility.
        if (BadgeTransform != null)
        {
            BadgeTransform.gameObject.layer = spawnedLayer;
            if (UserBadgeSprite1 != null)
            {
                bool show1 = UnityEngine.Random.value < BADGE1_SHOW_CHANCE;
                if (show1)
                {
                    UserBadgeSprite1.sortingOrder = Label.sortingOrder;
                    Color c1 = UserBadgeSprite1.color;
                    c1.a = BADGE_ALPHA;
                    UserBadgeSprite1.color = c1;

                    if (UserBadgeSprite2 != null)
                    {
                        bool show2 = UnityEngine.Random.value < BADGE2_SHOW_CHANCE;
                        if (show2)
                        {
                            UserBadgeSprite2.sortingOrder = Label.sortingOrder;
                            Color c2 = UserBadgeSprite2.color;
                            c2.a = BADGE_ALPHA;
                            UserBadgeSprite2.color = c2;
                            rainbowEnabled = true;
                        }
                        else
                        {
                            // Unused badges are destroyed and their fields set to null. LateUpdate
                            // reads null to mean "not shown" when it centres the label.
                            Destroy(UserBadgeSprite2.gameObject);
                            UserBadgeSprite2 = null;
                            rainbowEnabled = false;
                        }
                    }
                }
                else
                {
                    Destroy(UserBadgeSprite1.gameObject);
                    UserBadgeSprite1 = null;
                    // Badge 2 is destroyed along with badge 1.
                    if (UserBadgeSprite2 != null) Destroy(UserBadgeSprite2.gameObject);
                    UserBadgeSprite2 = null;
                    rainbowEnabled = false;
                }
            }

            positionBadge();
        }
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(1) && mouseIsOverSprite())
        {
            ExpireNow();
            return;
        }

        if (Input.GetMouseButtonDown(2) && mouseIsOverSprite())
        {
            attackRandom();
            return;
        }

        // Tick down jump cooldown every frame.
        floorJumpCooldown = Mathf.Max(0f, floorJumpCooldown - Time.deltaTime);

        // Tick down and advance the shared wave cooldown/state once per frame.
        if (s_waveLastUpdateFrame != Time.frameCount)
        {
            s_waveLastUpdateFrame = Time.frameCount;
            s_waveGlobalCooldown = Mathf.Max(0f, s_waveGlobalCooldown - Time.deltaTime);
            updateWave();
        }

        // When the wave ends, allow any viewer to start the next one.
        if (!s_waveActive)
        {
            waveTriggered = false;
        }
        updateFighting();
        updateFightMode();
        
        // Each viewer checks once: did the spawn wave reach my centre?
        if (s_waveActive && !waveTriggered && !isDropping)
        {
            if (Vector2.Distance(transform.position, s_waveOrigin) <= s_waveRadius)
            {
                waveTriggered = true;
                // Fire the jump on this very frame by zeroing the cooldown.
                floorJumpCooldown = 0f;
                // Filling the settle timer lets the wave jump skip the usual wait window. It still
                // needs the viewer on the floor, nearly still and tilted beyond the threshold.
                floorSettleTimer = actualSettleTime;
            }
        }
        
        if (BounceCamera == null)
        {
            return;
        }
        
        if (!isDropping)
        {
            lifetimeTimer += Time.deltaTime;
            if (lifetimeTimer >= actualLifetime)
            {
                isDropping = true;
                s_allViewers.Remove(this);
                if (Circle != null) Circle.enabled = false;
                // Releasing the drag before fading puts the body back to Dynamic so it can fall
                // off screen. Otherwise it would stay kinematic with its collider disabled.
                if (isDragging) OnMouseUp();
            }
        }
        else
        {
            fadeTimer += Time.deltaTime;
            // t goes from 1 to 0 over FADE_DURATION. Each renderer's alpha is t times its own
            // spawn alpha.
            float t = Mathf.Clamp01(1f - fadeTimer / FADE_DURATION);
            // Label target matches initial LABEL_ALPHA so fade doesn't make it brighter than spawn.
            if (SpriteRendererRef != null)
            {
                Color c = SpriteRendererRef.color;
                c.a = t;
                SpriteRendererRef.color = c;
            }

            if (Label != null)
            {
                Color c = Label.color;
                c.a = t * LABEL_ALPHA;
                Label.color = c;
            }

            if (UserBadgeSprite1 != null)
            {
                Color c = UserBadgeSprite1.color;
                c.a = t * BADGE_ALPHA;
                UserBadgeSprite1.color = c;
            }

            if (UserBadgeSprite2 != null)
            {
                Color c = UserBadgeSprite2.color;
                c.a = t * BADGE_ALPHA;
                UserBadgeSprite2.color = c;
            }

            float halfH = BounceCamera.orthographicSize;
            bool belowScreen = transform.position.y < -(halfH + DESTROY_BELOW_SCREEN_OFFSET);
            // Fading viewers are destroyed once they fall far below the screen. A viewer stuck on
            // something is still destroyed 8 s after fading starts.
            bool hardTimeout = lifetimeTimer >= actualLifetime + DESTROY_HARD_TIMEOUT_EXTRA;
            if (belowScreen || hardTimeout)
            {
                Destroy(gameObject);
                return;
            }
        }

        // Screen bounds stop applying once fading starts, so the viewer can fall through the
        // floor.
        if (!isDragging && !isDropping)
        {
            bounce();
        }
    }

    void LateUpdate()
    {
        if (LabelTransform == null) return;

        // Always keep the label world-upright regardless of body rotation,
        // and follow the sprite each frame (after all physics/drag updates).
        LabelTransform.rotation = Quaternion.identity;
        var pos = transform.position;
        // The offset is multiplied by the body's scale because the label's world position is set
        // directly, not as a local offset.
        pos.y += labelYOffsetActual * transform.lossyScale.y;
        pos.z = transform.position.z + LABEL_Z_OFFSET;
        
        // Shift label horizontally based on how many badges are showing so the whole
        // badge+gap+username cluster stays visually centred on the person's head.
        bool has2Badges = UserBadgeSprite2 != null;
        bool has1Badge  = UserBadgeSprite1 != null;
        float labelXOffset = has2Badges
            ? LABEL_X_OFFSET_TWO_BADGES
            : has1Badge ? LABEL_X_OFFSET_ONE_BADGE : 0f;
        pos.x += labelXOffset * transform.lossyScale.x;

        LabelTransform.position = pos;
        
        // Ease label scale toward LABEL_DRAG_SCALE while dragging, back to 1 when dropped.
        float scaleTarget = isDragging ? 1f : 0f;
        // The blend covers 0→1 in LABEL_DRAG_SCALE_DURATION seconds, so the label grows to 1.172×
        // in about 0.07 s.
        labelScaleT = Mathf.MoveTowards(labelScaleT, scaleTarget, Time.deltaTime / LABEL_DRAG_SCALE_DURATION);
        float labelScale = Mathf.Lerp(1f, LABEL_DRAG_SCALE, labelScaleT);
        LabelTransform.localScale = new Vector3(labelScale, labelScale, 1f);
        
        positionBadge();
        if (rainbowEnabled) updateRainbowLabel();
    }

    /// <summary>
    /// Places BadgeSprite so its right edge sits BADGE_GAP world units to the left of the
    /// label's first character, at the same height as the label.
    /// Called every LateUpdate so it tracks live position and scale changes.
    /// </summary>
    private void positionBadge()
    {
        if (BadgeTransform == null || Label == null) return;

        Label.ForceMeshUpdate();
        TMP_TextInfo textInfo = Label.textInfo;
        if (textInfo == null || textInfo.characterCount == 0) return;

        // Only the first character's left edge is used, so the badge position depends on the text
        // alignment and on the first glyph's bounds.
        TMP_CharacterInfo firstChar = textInfo.characterInfo[0];

        // Vertical midpoint of the left edge of the first character.
        Vector3 charLeftLocal = new Vector3(
            firstChar.bottomLeft.x,
            (firstChar.bottomLeft.y + firstChar.topLeft.y) * 0.5f,
            0f);
        Vector3 charLeftWorld = Label.transform.TransformPoint(charLeftLocal);

        // The badge's world x-scale is treated as its width, which assumes the sprite is one unit
        // wide.
        float badgeHalfW = BadgeTransform.lossyScale.x * 0.5f;

        BadgeTransform.position = new Vector3(
            charLeftWorld.x - badgeHalfW - BADGE_GAP,
            LabelTransform.position.y,
            LabelTransform.position.z);

        // Keep badge world-upright even when sprite is spinning.
        BadgeTransform.rotation = Quaternion.identity;
    }
    
    void FixedUpdate()
    {
        // Floor jump recovery: stop physics torque once the sprite has swung through upright.
        if (isFloorJumping)
        {
            // C# % keeps the sign of the dividend, so both the upper and the lower wrap are needed
            // to bring the angle into (-180, 180].
            float crossAngle = Rb.rotation % 360f;
            if (crossAngle > 180f)  crossAngle -= 360f;
            if (crossAngle < -180f) crossAngle += 360f;

            // Crossed 0 when the angle flips sign from the start.
            bool crossed180 = floorJumpStartAngle > 0f && crossAngle <= 0f
                           || floorJumpStartAngle < 0f && crossAngle >= 0f;
            if (crossed180)
            {
                Rb.angularVelocity = 0f;
                Rb.SetRotation(0f);
                isFloorJumping = false;
            }
        }
        
        if (!isDragging) return;

        Vector3 mouseWorld = getMouseWorldPos() + dragOffset;
        
        // Clamp the target position so the viewer stays fully on screen while dragging.
        float halfH = BounceCamera.orthographicSize;
        float halfW = halfH * BounceCamera.aspect;
        float radiusWorld = Circle != null ? Circle.radius * transform.lossyScale.x : 0f;
        mouseWorld.x = Mathf.Clamp(mouseWorld.x, -halfW + radiusWorld, halfW - radiusWorld);
        mouseWorld.y = Mathf.Clamp(mouseWorld.y, -halfH + FLOOR_Y_OFFSET + radiusWorld, halfH - radiusWorld);

        Vector3 prevPos = transform.position;
        
        // Decay spin globally while dragging.
        Rb.angularVelocity *= Mathf.Pow(SPIN_DECAY_BASE, Time.fixedDeltaTime);
        
        // Transition into uprighting once spin has decayed enough.
        if (!isUprighting && Mathf.Abs(Rb.angularVelocity) < UPRIGHT_SPIN_THRESHOLD)
        {
            isUprighting = true;
            uprightAngularVelocity = 0f;
            // Normalise the current angle into (-180, 180] to give SmoothDamp a clean shortest path.
            float normAngle = Rb.rotation % 360f;
            if (normAngle > 180f)  normAngle -= 360f;
            if (normAngle < -180f) normAngle += 360f;
            uprightAngle = normAngle;
            // The body's rotation is rewritten into the normalised range at the start of
            // uprighting. Otherwise several accumulated turns would be unwound on the way back to
            // 0.
            Rb.SetRotation(normAngle);
        }
        
        if (isUprighting)
        {
            // Base upright from SmoothDamp.
            uprightAngle = Mathf.SmoothDamp(uprightAngle, 0f, ref uprightAngularVelocity, UPRIGHT_DURATION, Mathf.Infinity, Time.fixedDeltaTime);
            
            // Cubic response curve: natural resistance at low speed, sharp pivot at high speed.
            // Sign is inverted so swing is always natural regardless of drag direction sign conventions.
            float linearInput = -dragVelocity.x / SWING_SPEED_SCALE;
            float cubicSwing = Mathf.Clamp(linearInput * linearInput * linearInput, -1f, 1f) * SWING_MAX_ANGLE;
            
            // Smooth the final angle toward the cubic target (eases between stillness and pivot).
            swingAngle = Mathf.SmoothDamp(swingAngle, cubicSwing, ref swingAngleVelocity, SWING_SMOOTH_TIME, Mathf.Infinity, Time.fixedDeltaTime);
            
            Rb.SetRotation(uprightAngle + swingAngle);
        }
        else
        {
            // Ease swing back to zero while still spinning so the transition into upright is clean.
            swingAngle = Mathf.SmoothDamp(swingAngle, 0f, ref swingAngleVelocity, SWING_SMOOTH_TIME, Mathf.Infinity, Time.fixedDeltaTime);
        }

        // Smoothly interpolate toward the mouse position instead of snapping.
        Vector3 nextPos = Vector3.Lerp(prevPos, mouseWorld, DRAG_SMOOTHING * Time.fixedDeltaTime);
        Vector3 residualVelocity = (nextPos - prevPos) / Time.fixedDeltaTime;
        // dragVelocity only updates on real motion, so holding the viewer still just before
        // release still throws it with the last meaningful velocity.
        if (residualVelocity.sqrMagnitude > DRAG_VELOCITY_THRESHOLD)
        {
            dragVelocity = residualVelocity;
        }

        Rb.MovePosition(nextPos);
    }

    void OnMouseDown()
    {
        // Dragging only starts on the body's collider, because OnMouseDown needs one.
        isDragging = true;
        isFloorJumping = false;

        dragOffset = transform.position - getMouseWorldPos();

        Rb.linearVelocity = Vector2.zero;
        // Kinematic stops gravity and collisions from moving the body, so FixedUpdate can drive
        // its position with MovePosition.
        Rb.bodyType = RigidbodyType2D.Kinematic;

        dragVelocity = Vector3.zero;
        isUprighting = false;
        uprightAngularVelocity = 0f;
        // The start angle is recorded so a drag begun mid-spin eases from where the body really
        // is.
        uprightAngle = Rb.rotation;
        swingAngle = 0f;
        swingAngleVelocity = 0f;
    }

    void OnMouseUp()
    {
        bool wasUprighting = isUprighting;

        isDragging = false;
        isUprighting = false;
        Rb.bodyType = RigidbodyType2D.Dynamic;
        Rb.linearVelocity = dragVelocity;
        // The throw spin runs opposite to horizontal throw speed and is capped at ±600. For
        // example, a throw at 200 units/s to the right gives -232 deg/s.
        float throwSpin = Mathf.Clamp(-dragVelocity.x * THROW_SPIN_FACTOR, -600f, 600f);
        // If the viewer was already uprighting, its physics spin is stale, so only part of the
        // upright easing speed carries over into the release spin.
        float currentSpin = wasUprighting ? uprightAngularVelocity * UPRIGHT_RELEASE_CARRYOVER : Rb.angularVelocity;
        Rb.angularVelocity = Mathf.Clamp(throwSpin + currentSpin, -600f, 600f);
    }

    Vector3 getMouseWorldPos()
    {
        Vector3 screenPos = Input.mousePosition;

        // The z of the mouse point is taken from the viewer's own depth, so the world point lands
        // on the viewer's plane.
        screenPos.z = BounceCamera.WorldToScreenPoint(transform.position).z;

        return BounceCamera.ScreenToWorldPoint(screenPos);
    }

    bool mouseIsOverSprite()
    {
        Vector2 mousePos2D = (Vector2)getMouseWorldPos();
        float radiusWorld = Circle != null ? Circle.radius * transform.lossyScale.x : 0f;
        // Hit-testing uses the circle radius and not the sprite bounds. Without a collider,
        // right-click and middle-click never hit.
        return Circle != null && Vector2.Distance(mousePos2D, (Vector2)transform.position) <= radiusWorld;
    }

    void bounce()
    {
        Vector2 velocity = Rb.linearVelocity;

        float halfH = BounceCamera.orthographicSize;
        float halfW = halfH * BounceCamera.aspect;

        float radiusWorld = Circle != null ? Circle.radius * transform.lossyScale.x : 0f;

        Vector3 pos = transform.position;
        float x = pos.x;
        float y = pos.y;

        // The ceiling only starts to bounce once the viewer has dropped below the top edge. Until
        // then a spawn above the screen can fall in freely, and the final clamp leaves its top
        // bound open.
        if (!hasEnteredScreen && y < halfH)
        {
            hasEnteredScreen = true;
        }

        if (x + radiusWorld > halfW && velocity.x > 0f)
        {
            velocity.x = -velocity.x * BOUNCINESS;
        }
        else if (x - radiusWorld < -halfW && velocity.x < 0f)
        {
            velocity.x = -velocity.x * BOUNCINESS;
        }

        if (hasEnteredScreen && y + radiusWorld > halfH && velocity.y > 0f)
        {
            velocity.y = -velocity.y * BOUNCINESS;
        }
        else if (y - radiusWorld < -halfH + FLOOR_Y_OFFSET && velocity.y < 0f)
        {
            velocity.y = -velocity.y * BOUNCINESS;
            var p = transform.position;
            // The viewer is snapped onto the floor line as well as having its velocity flipped, so
            // it cannot sink through the floor over several frames.
            p.y = -halfH + FLOOR_Y_OFFSET + radiusWorld;
            transform.position = p;

            velocity.x *= FLOOR_FRICTION;
            Rb.angularVelocity *= FLOOR_ANGULAR_DAMPING;
        }

        // The 0.5 margin counts a viewer as on the floor slightly above the clamp line, so small
        // rebounds do not reset the settle timer.
        isOnFloor = (y - radiusWorld) <= -halfH + FLOOR_Y_OFFSET + 0.5f;

        // Floor jump: only fires during the 2-4s wait window after the viewer has settled,
        // and only when the jump cooldown timer has expired.
        if (isOnFloor && !isDragging && !isDropping && floorJumpCooldown <= 0f)
        {
            bool nearlyStopped = Mathf.Abs(velocity.x) < 5f && Mathf.Abs(Rb.angularVelocity) < 10f;
            if (nearlyStopped)
            {
                // This uses fixedDeltaTime even though bounce runs from Update, so the settle time
                // passes faster or slower than real time when frame time differs from the physics
                // step.
                floorSettleTimer += Time.fixedDeltaTime;
                if (floorSettleTimer >= actualSettleTime)
                {
                    // Normalise angle into (-180, 180].
                    float floorAngle = Rb.rotation % 360f;
                    if (floorAngle > 180f)  floorAngle -= 360f;
                    if (floorAngle < -180f) floorAngle += 360f;

                    // A jump fires only when the viewer is tilted more than 8 degrees. An upright
                    // viewer just restarts its settle window and stays put, unless it was tilted
                    // by something else.
                    if (Mathf.Abs(floorAngle) > FLOOR_JUMP_ANGLE_THRESHOLD)
                    {
                        float impulse = RandomHelper.RandomFloatInclusive(FLOOR_JUMP_IMPULSE_MIN, FLOOR_JUMP_IMPULSE_MAX);

                        // Apex time from vy = v₀ − g·dt reaching 0, using gravity scaled by the body's gravity scale.
                        float gravityAccel = Mathf.Abs(Physics2D.gravity.y * Rb.gravityScale);
                        // The floor-jump impulse is written straight into velocity.y, so the apex
                        // time is v/g. For example, with an impulse of 60 and gravity scale 10 (g
                        // = 98.1), the apex comes after about 0.61 s.
                        float apexTime = impulse / gravityAccel;

                        // Angular velocity needed to reach 0° at the apex (linear resistance model).
                        float spin = Mathf.Clamp(-floorAngle / apexTime, -FLOOR_JUMP_MAX_SPIN, FLOOR_JUMP_MAX_SPIN);

                        velocity.y = impulse;
                        Rb.angularVelocity = spin;
                        isFloorJumping = true;
                        floorJumpStartAngle = floorAngle;
                        floorJumpCooldown = RandomHelper.RandomFloatInclusive(FLOOR_JUMP_COOLDOWN_MIN, FLOOR_JUMP_COOLDOWN_MAX);
                        floorSettleTimer = 0f;

                        // Fire a wave if: no wave already running, global cooldown has expired,
                        // a camera is assigned, and the WAVE_TRIGGER_CHANCE roll succeeds.
                        if (!s_waveActive && s_waveGlobalCooldown <= 0f
                            && BounceCamera != null
                            && UnityEngine.Random.value < WAVE_TRIGGER_CHANCE)
                        {
                            startJumpWave();
                        }

                        if (Circle != null && floorJumpShrinkCount < FLOOR_JUMP_SHRINK_MAX_COUNT)
                        {
                            // The collider shrinks by 2% per jump for at most 3 jumps, so the
                            // radius ends at about 0.98^3, or 94%, of its start. The sprite scale
                            // does not change.
                            Circle.radius *= (1f - FLOOR_JUMP_SHRINK_PER_JUMP);
                            floorJumpShrinkCount++;
                        }
                    }
                    else
                    {
                        // Upright already — restart the wait window so we keep bouncing.
                        floorSettleTimer = 0f;
                    }
                }
            }
            else
            {
                floorSettleTimer = 0f;
            }
        }
        else if (!isOnFloor)
        {
            floorSettleTimer = 0f;
        }

        Rb.linearVelocity = velocity;

        // Clamp position as a safety net to prevent any escape.
        var finalPos = transform.position;
        finalPos.x = Mathf.Clamp(finalPos.x, -halfW + radiusWorld, halfW - radiusWorld);
        finalPos.y = Mathf.Clamp(finalPos.y, -halfH + FLOOR_Y_OFFSET + radiusWorld,
            hasEnteredScreen ? halfH - radiusWorld : float.MaxValue);
        transform.position = finalPos;
    }

    // ----------------------------------------------------------------
    //  Spawn wave
    // ----------------------------------------------------------------

    /// <summary>
    /// Fires a radial wave from this viewer's position.
    /// Called from bounce() on an isolated floor jump that wins the probability roll.
    /// </summary>
    private void startJumpWave()
    {
        // s_waveSpeed derived from fixed-time constant; wave always takes WAVE_SCREEN_CROSS_TIME s.
        float screenQuarterDiag = BounceCamera.orthographicSize * BounceCamera.aspect * 2f;
        s_waveOrigin = (Vector2)transform.position;
        s_waveRadius = 0f;
        s_waveSpeed = screenQuarterDiag / WAVE_SCREEN_CROSS_TIME;
        s_waveActive = true;
        s_waveGlobalCooldown = WAVE_GLOBAL_COOLDOWN;
        waveTriggered = true; // origin viewer is already handled
    }

    /// <summary>Advances the shared wave radius and deactivates it once the wave has escaped the screen.</summary>
    private static void updateWave()
    {
        if (!s_waveActive) return;
        s_waveRadius += s_waveSpeed * Time.deltaTime;
        // The wave ends at 1.5× the screen width. For example, on a 16:9 screen with orthographic
        // size 5, the width is about 17.8 and the wave stops at about 26.7.
        float maxDist = s_waveSpeed * WAVE_SCREEN_CROSS_TIME * 1.5f;
        if (s_waveRadius >= maxDist)
        {
            s_waveActive = false;
        }
    }

    /// <summary>
    /// Overwrites per-vertex colours of the username Label each frame with a scrolling hue gradient,
    /// giving the mem_rainbow effect without enabling the richText property.
    /// </summary>
    private void updateRainbowLabel()
    {
        if (Label == null) return;
        // A mesh update regenerates colours from Label.color, so the rainbow has to be reapplied
        // after every rebuild. positionBadge forces one in the same LateUpdate.
        Label.ForceMeshUpdate();
        TMP_TextInfo info = Label.textInfo;
        if (info == null || info.characterCount == 0) return;

        float baseAlpha = Label.color.a;
        int charCount = info.characterCount;
        float time = Time.time + rainbowTimeOffset;

        for (int i = 0; i < charCount; i++)
        {
            TMP_CharacterInfo charInfo = info.characterInfo[i];
            if (!charInfo.isVisible) continue;

            // The hue runs from 0 at the first character to RAINBOW_SPREAD at the last, and shifts
            // 0.55 cycles per second. A single character avoids dividing by zero.
            float hue = ((charCount > 1 ? (float)i / (charCount - 1) : 0f) * RAINBOW_SPREAD + time * RAINBOW_SPEED) % 1f;
            Color col = Color.HSVToRGB(hue, RAINBOW_SATURATION, RAINBOW_VALUE);
            // Darken the base colour by RainbowDarkness.
            float multiplier = 1f - Mathf.Clamp01(RainbowDarkness);
            col.r *= multiplier;
            col.g *= multiplier;
            col.b *= multiplier;
            // Blend toward RainbowOverlayColor by its alpha.
            float blend = Mathf.Clamp01(RainbowOverlayColor.a);
            col.r = Mathf.LerpUnclamped(col.r, RainbowOverlayColor.r, blend);
            col.g = Mathf.LerpUnclamped(col.g, RainbowOverlayColor.g, blend);
            col.b = Mathf.LerpUnclamped(col.b, RainbowOverlayColor.b, blend);
            // Multiply the label's alpha with RainbowAlpha — opaque only if both are.
            float effectiveAlpha = baseAlpha * Mathf.Clamp01(RainbowAlpha);
            // These components stay within 0–1 only while the overlay colour does. LerpUnclamped
            // with a clamped blend keeps that range.
            Color32 col32 = new Color32(
                (byte)(col.r * 255f),
                (byte)(col.g * 255f),
                (byte)(col.b * 255f),
                (byte)(effectiveAlpha * 255f));

            int meshVtxIdx = charInfo.materialReferenceIndex;
            int vtxIdx = charInfo.vertexIndex;
            Color32[] vc = info.meshInfo[meshVtxIdx].colors32;
            // Each character quad has four vertices starting at vertexIndex, in the mesh chosen by
            // its material index.
            vc[vtxIdx] = col32;
            vc[vtxIdx + 1] = col32;
            vc[vtxIdx + 2] = col32;
            vc[vtxIdx + 3] = col32;
        }

        Label.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
    }

    void attackRandom()
    {
        if (isAttacking || isDropping || isDragging) return;

        // Candidates are drawn with replacement, up to twice the list size. A run of unlucky draws
        // can therefore return with no target even when a valid one exists.
        int maxAttackRetries = s_allViewers.Count * 2;
        SpawnedTwitchViewer target = null;
        
        for (int attempt = 0; attempt < maxAttackRetries; attempt++)
        {
            // The list cannot be empty here, because this viewer only leaves it after it starts
            // fading or is destroyed, and attackRandom returns early while fading.
            var candidate = s_allViewers[UnityEngine.Random.Range(0, s_allViewers.Count)];

            if (candidate == this || candidate.isDropping)
            {
                continue;
            }
            
            target = candidate;
            break;
        }

        if (target == null)
        {
            return;
        }
        attackTarget = target;
        isAttacking = true;
        attackLaunchTimer = 0f;
        
        // Cancelling the floor-jump recovery stops FixedUpdate from zeroing spin or rotation
        // during the attack hop.
        isFloorJumping = false;
        var vel = Rb.linearVelocity;
        vel.y = ATTACK_JUMP_IMPULSE;
        Rb.linearVelocity = vel;
        // The body is forced to Dynamic so the hop takes effect, even if it was kinematic.
        Rb.bodyType = RigidbodyType2D.Dynamic;
    }
    
    private void updateFighting()
    {
        if (!isAttacking) return;
        
        attackLaunchTimer += Time.deltaTime;
        if (attackLaunchTimer >= ATTACK_LAUNCH_DELAY)
        {
            // This viewer launches toward the target.
            isAttacking = false;
            // The target can start fading during the launch delay. In that case the attacker keeps
            // its upward hop and does not launch.
            if (attackTarget != null && !attackTarget.isDropping)
            {
                Vector2 dirToTarget = ((Vector2)attackTarget.transform.position - (Vector2)transform.position).normalized;
                Rb.linearVelocity = dirToTarget * ATTACK_LAUNCH_FORCE;
                isLaunched = true;
                if (AttackTrail != null) AttackTrail.emitting = true;
            }
            // Else: target was removed before launch.
            attackTarget = null;
        }
    }
    
    /// <summary>
    /// Begins the fight presence mode where a random viewer continuously falls on another for a random number of seconds between 1 seconds - 6 seconds.
    /// </summary>
    public void StartFight()
    {
        Debug.Log($"{LOG_TAG} Starting fight...");
        fightModeActive = true;
        fightModeTimer = RandomHelper.RandomFloatInclusive(FIGHT_MODE_INTERVAL_MIN, FIGHT_MODE_INTERVAL_MAX);
    }
    
    /// <summary>
    /// While in fight mode, a random viewer is chosen to be attacked on a random interval between 1 seconds - 6 seconds.
    /// </summary>
    private void updateFightMode()
    {
        if (!fightModeActive || isDropping) return;
        
        // Count living viewers.
        int aliveCount = 0;
        // The crowd is counted every frame, so fight mode ends on its own once no other live
        // viewers remain.
        foreach (var v in s_allViewers) if (!v.isDropping) aliveCount++;
        
        // Exit mode naturally when crowd dwindles to just yourself.
        if (aliveCount <= 1) 
        {
            fightModeActive = false; 
            return;
        }
        
        fightModeTimer -= Time.deltaTime;
        if (fightModeTimer <= 0f)
        {
            attackRandom();
            fightModeTimer = RandomHelper.RandomFloatInclusive(FIGHT_MODE_INTERVAL_MIN, FIGHT_MODE_INTERVAL_MAX);
        }
    }
    
    void OnCollisionEnter2D(Collision2D col)
    {
        if (!isLaunched) return;

        // A launched viewer that has slowed below the kill speed drops its launched state on any
        // contact. This means a slow graze never counts as a hit.
        if (Rb.linearVelocity.magnitude < ATTACK_KILL_MIN_SPEED)
        {
            isLaunched = false;
            if (AttackTrail != null) AttackTrail.emitting = false;
            return;
        }

        var other = col.gameObject.GetComponent<SpawnedTwitchViewer>();
        if (other != null && !other.isDropping)
        {
            isLaunched = false;
            other.isLaunched = false;

            if (AttackTrail != null) AttackTrail.emitting = false;
            if (other.AttackTrail != null) other.AttackTrail.emitting = false;

            if (CollisionGameObject != null)
            {
                Vector3 hitPos = col.contacts.Length > 0 ? (Vector3)col.contacts[0].point : transform.position;
                hitPos.z = 0f;
                GameObject hit = Instantiate(CollisionGameObject, hitPos, Quaternion.identity);
                hit.transform.SetParent(transform.parent, worldPositionStays: true);
                // This overwrites the contact point set by Instantiate, so the effect ends up at
                // the attacker's centre and not at the contact point.
                hit.transform.position = transform.position;
                hit.SetActive(true);
            }
            
            // With only two viewers left the victim always dies; otherwise the victim dies 70% of the time
            // and the attacker dies the rest of the time.
            if (s_allViewers.Count <= 2 || UnityEngine.Random.value < 0.7f)
            {
                other.ExpireNow(); // Self stays alive, other dies.
            }
            else
            {
                ExpireNow(); // Other stays alive, self dies.
            }
        }
    }

    /// <summary>Forces this viewer into the fade-out state immediately.</summary>
    public void ExpireNow()
    {
        // Setting the timer to the lifetime makes the next Update switch into the fading state.
        // Removing the viewer from the shared list here also keeps it from being picked as an
        // attack target in the frames before that.
        lifetimeTimer = actualLifetime;
        s_allViewers.Remove(this);
    }
    
    void OnDestroy()
    {
        // Removing the viewer again on destroy covers any that are destroyed without going through
        // fading. Remove on a missing item is harmless.
        s_allViewers.Remove(this);
    }
}
