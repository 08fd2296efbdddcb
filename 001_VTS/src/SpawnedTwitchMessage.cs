using System;
using System.Collections.Generic;
using TMPro;
using TwitchLib.Client.Enums;
using TwitchLib.Client.Models;
using UnityEngine;

/// <summary>
/// One flying chat message: lays out text, emotes and badges, moves and scales it each frame, and
/// destroys it when off-screen, too old or deleted.
/// </summary>
public class SpawnedTwitchMessage : MonoBehaviour
{
    // spawnings

    const int MAX_MSG_LIFETIME_SECS = 30 * 60; // 30 minutes:

    public Camera TwitchMessageCamera;
    public GameObject MessageEmoteTemplate;
    public TextMeshPro MainText;
    public List<Sprite> UserTypeSprites; // 0=VIP, 1=Moderator, 2=Broadcaster/Streamer, 3=VTS-user (== us!), 4=Partner, 5=Founder, 6=Artist
    public TwitchBadgeStack MessageBadgeStack;
    public AnimationCurve FlyInSpeedCurve; //flies in faster at first!
    public AnimationCurve DeleteCurve;
    public TextShakeAnimation TextShakeAnim;
    private string EMOTE_REPLACEMENT_SPACE = "         ";
    
    private bool markedForDeletion = false; // has this message been marked for deletion (example: when raid is over)
    [SerializeField]
    [Range(-1.0f, 1.0f)]
    private float shadowDistance = 0.7f;
    [SerializeField]
    private Color shadowColor = new Color(0, 0, 0, 0.65f);

    public void SetShadowProperties(float newShadowDistance, Color newShadowColor)
    {
        shadowColor = newShadowColor;
        shadowDistance = MathExtensions.ClampBetween(f: newShadowDistance, min: -1.0f, max: 1.0f);

        applyShadowProperties();
    }

    private void applyShadowProperties()
    {
        var color = shadowColor;
        var dist = shadowDistance;
        // The text underlay is pushed 10% further than the set distance but still kept within the
        // -1 to 1 range.
        var actualDistanceToUse = MathExtensions.ClampBetween(f: dist * 1.1f, min: -1.0f, max: 1.0f);

        // set the underlay for the text to behave as a shadow:
        this.MainText.fontMaterial.SetColor("_UnderlayColor", color);
        this.MainText.fontMaterial.SetFloat("_UnderlayOffsetX", actualDistanceToUse);
        // Y is negated so the shadow falls down-right for a positive distance.
        this.MainText.fontMaterial.SetFloat("_UnderlayOffsetY", -actualDistanceToUse);

        // set the shadow distance and color for the sprite renderers:
        foreach (SpriteRendererWithShadow srws in this.MessageBadgeStack.GetBadgeRenderers())
        {
            // Badges and emotes scale the same distance by 1.8 so their shadows match the text
            // underlay.
            srws.UpdateShadowDistanceMultiplier(dist * 1.8f);
            srws.SetShadowColor(color);
        }
        foreach (SpawnedTwitchMessageEmote stme in spawnedEmotes)
        {            
            stme.RendererWithShadow.UpdateShadowDistanceMultiplier(dist * 1.8f);
            stme.RendererWithShadow.SetShadowColor(color);
        }
    }

    // info:

    private Transform messageContainer;
    private Transform mainTransform;
    private float zPos;
    private RectTransform textRectTransform;
    private GameObject messageGameObject;
    private string message;
    private ChatMessage chatMessageInfo;
    private List<EmoteInTwitchMessage> emotes;
    private TwitchChatFly chatFlyController;
    private List<SpawnedTwitchMessageEmote> spawnedEmotes = new List<SpawnedTwitchMessageEmote>();
    private List<TwitchMessageAnimationType> animations = new List<TwitchMessageAnimationType>();

    // stuff:

    private float spawnTime;
    [SerializeField]
    private float lifetime;
    private int maxLifetime = MAX_MSG_LIFETIME_SECS;
    private float manualDeletionTimer;
    private float randomizedMovementSpeed = 1.0f;
    private bool doingSpeedFlyIn;
    private float randomRotation;
    private bool isPartnered;
    private bool isArtist;
    private bool subIsFounder;
    private string subBadgeID;
    private float sizeMultiplier = 1.0f;
    private float deletionSizeYMultiplier = 1.0f;
    private bool manualDeletionDestroyRightNow;

    private static List<Tuple<float, float>> lastRandomPlacements01Timestamped = new List<Tuple<float, float>>();


    // functions

    public void Initialize(TwitchChatFly chatFly, Transform container, GameObject mainMessageObject, string rawMessage, ChatMessage chatMessage, List<EmoteInTwitchMessage> emotesInMessage, List<TwitchMessageAnimationType> messageAnimations)
    {
        this.chatFlyController = chatFly;
        this.messageContainer = container;
        this.messageGameObject = mainMessageObject;
        this.message = rawMessage;
        this.chatMessageInfo = chatMessage;
        this.emotes = emotesInMessage;
        this.mainTransform = this.messageGameObject.transform;
        this.textRectTransform = this.MainText.gameObject.GetComponent<RectTransform>(); // the rect transform of the MainText object

        // set start parameters
        this.spawnTime = Time.time;
        this.lifetime = 0.0f;
        // Fixed once at spawn, so changing the fly-in setting only affects new messages.
        this.doingSpeedFlyIn = chatFly.DoSpeedFlyIn();
        this.subIsFounder = checkFounder();
        this.isArtist = CheckArtist(this.chatMessageInfo);
        this.subBadgeID = getSubBadgeID();
        this.isPartnered = chatMessage == null ? false : chatMessage.IsPartner;

        // Copied into an owned list so later changes to the caller's list do not alter this
        // message.
        this.animations.Clear();
        if (messageAnimations != null)
            foreach (var item in messageAnimations)
            {
                this.animations.Add(item);
            }

        // set stuff
        this.setMessageAndChangeSize(this.message);
        this.randomizePlacement();

        // set emotes
        this.addEmotes();

        // set sub/mod/broadcaster/founder(first/unique) badge
        this.setBadges();

        // set text animations
        this.setTextAnimations();

        // disable the emote template, otherwise it will show up in the help message "press H":
        this.MessageEmoteTemplate.SetActive(false);

        // makes sure all of our stuff is visible
        messageGameObject.SetActive(true);

        // Run after addEmotes so the spawned emotes also get the shadow settings.
        this.SetShadowProperties(shadowDistance, shadowColor);

        // Clamp so curves hold their end values when evaluated before 0 or past their last key.
        this.FlyInSpeedCurve.preWrapMode = WrapMode.ClampForever;
        this.FlyInSpeedCurve.postWrapMode = WrapMode.ClampForever;
        this.DeleteCurve.preWrapMode = WrapMode.ClampForever;
        this.DeleteCurve.postWrapMode = WrapMode.ClampForever;

        // set check deletion:
        float checkDeleteMaxSpeed = 10.0f;
        float checkDeleteMinSpeed = 0.5f;
        // Faster fly speed starts the first off-screen check sooner: multiplier 0 waits 10 s, 10
        // waits 0.5 s. The repeat interval is then between 1.11 and 1.91 s.
        float checkDeleteInverseMultiplier = MathExtensions.MapAndClamp(this.chatFlyController.GetFlySpeedMultiplier(), 0, 10, checkDeleteMaxSpeed, checkDeleteMinSpeed);
        InvokeRepeating("checkIfOffScreenAndDelete", checkDeleteInverseMultiplier, 0.01f + UnityEngine.Random.Range(1.1f, 1.9f));
    }

    private void setTextAnimations()
    {
        if (this.animations.Contains(TwitchMessageAnimationType.TextShake))
        {
            this.TextShakeAnim.enabled = true;
        }
        else
        {
            this.TextShakeAnim.enabled = false;
            // The component is destroyed when unused, so later code must not rely on TextShakeAnim
            // existing.
            Destroy(this.TextShakeAnim);
        }
    }

    /// <summary>
    /// Returns the value of the "subscriber" badge, or null when the message has no such badge.
    /// </summary>
    private string getSubBadgeID()
    {
        if (this.chatMessageInfo == null || this.chatMessageInfo.Badges == null || this.chatMessageInfo.Badges.Count == 0)
            return null;

        foreach (KeyValuePair<string, string> item in this.chatMessageInfo.Badges)
        {
            if (item.Key.Equals("subscriber", StringComparison.CurrentCultureIgnoreCase))
            {
                return item.Value;
            }
        }
        return null;
    }

    public static bool CheckArtist(ChatMessage chatMessageToCheckForArtist)
    {
        if (chatMessageToCheckForArtist != null && chatMessageToCheckForArtist.Badges != null && chatMessageToCheckForArtist.Badges.Count > 0)
        {
            foreach (KeyValuePair<string, string> item in chatMessageToCheckForArtist.Badges)
            {
                string artistBadgeId = "artist-badge";

                if (item.Key != null && item.Key.Equals(artistBadgeId, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true; // is artist
                }
            }
        }
        return false;
    }

    public static bool CheckIsVTS(ChatMessage chatMessageToCheckForVTS)
    {
        if (chatMessageToCheckForVTS != null && chatMessageToCheckForVTS.UserId != null)
        {
            string vtsID = "100000001";
            return StringHelper.EQ(vtsID, chatMessageToCheckForVTS.UserId);
        }
        return false;
    }

    private bool checkFounder()
    {
        if (this.chatMessageInfo == null || this.chatMessageInfo.Badges == null || this.chatMessageInfo.Badges.Count == 0)
            return false;

        foreach (KeyValuePair<string, string> item in this.chatMessageInfo.Badges)
        {
            if (item.Key.Equals("founder", StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Badges are added lowest priority first so the stack ends with the highest one; a null
    /// message adds no badges and leaves the template in place.
    /// </summary>
    private void setBadges()
    {
        // NOTE: since mods are usually subscribed or VIP and streamer is usually a mod, the order of these matters! (assigns the highest one last)
        if (this.chatMessageInfo == null)
            return;

        // use badge 0: if we are from vtuber studio and we're the first message we dont have any other badge:
        Sprite firstBadgeSprite = null;

        // use these badges in order of priority from lowest to highest:
        Sprite subscriberBadge = null; //all subs [I think]
        Sprite vipModStreamerBadge = null; //diamond badge or sword badge or star/other
        Sprite subFounderBadge = null; //founder (he has a different badge from other subs)
        Sprite partnerBadge = null;
        Sprite artistBadge = null;

        // founder sprite:
        // choose the founder sprite for later use:
        subFounderBadge = this.subIsFounder ? UserTypeSprites[5] : null; // founder sprite is index 5 !!

        // if not a founder, retrieve the subscriber badge instead:
        if (subFounderBadge == null)
            subscriberBadge = TwitchChannelBadges.GetSubBadgeWithID(this.subBadgeID);
        else
            subscriberBadge = subFounderBadge;

        // check if we should take the VTS sprite:
        if (CheckIsVTS(chatMessageInfo))
        {
            firstBadgeSprite = this.UserTypeSprites[3]; // we have VTS sprite at index 3
        }

        // check if we should take VIP/Mod/Streamer sprite..
        if (chatMessageInfo.IsBroadcaster)
            vipModStreamerBadge = this.UserTypeSprites[2]; // at index 2
        else if (chatMessageInfo.IsModerator)
            vipModStreamerBadge = this.UserTypeSprites[1]; // index 1
        else if (chatMessageInfo.IsVip)
            vipModStreamerBadge = this.UserTypeSprites[0]; // index 0

        // choose the partner sprite:
        if (chatMessageInfo.IsPartner)
            partnerBadge = UserTypeSprites[4]; // Partner sprite is index 4 !!

        // choose the artist sprite:
        artistBadge = this.isArtist ? this.UserTypeSprites[6] : null; // Artist sprite is index 6 !

        // Null sprites are also passed in; the stack receives all five slots in a fixed order.
        MessageBadgeStack.InitStack();
        MessageBadgeStack.AddBadge(new TwitchBadgeInfo(partnerBadge, "Partner"));
        MessageBadgeStack.AddBadge(new TwitchBadgeInfo(firstBadgeSprite, "VTubeStudio"));
        MessageBadgeStack.AddBadge(new TwitchBadgeInfo(artistBadge, "Artist"));
        MessageBadgeStack.AddBadge(new TwitchBadgeInfo(vipModStreamerBadge, "Special"));
        MessageBadgeStack.AddBadge(new TwitchBadgeInfo(subscriberBadge, "Subscriber"));
        MessageBadgeStack.DeleteTemplate();
    }

    /// <summary>
    /// Sizes the text rect to the preferred width plus a small padding; null text leaves it
    /// unchanged.
    /// </summary>
    private void setMessageAndChangeSize(string message)
    {
        if (message == null)
            return;

        // set the provided string
        this.MainText.text = message;

        // ok, update the text's mesh!: 
        this.MainText.ForceMeshUpdate();

        // set the RectTransform width to the preferred text width
        const float PADDING = 0.1f;
        var textWidth = this.MainText.preferredWidth + PADDING;
        this.textRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, textWidth);
    }

    void Update()
    {
        // update lifetime
        lifetime = MathExtensions.ClampBetween(Time.time - spawnTime, 0.0f, int.MaxValue);

        // update size
        sizeMultiplier = MathExtensions.MapAndClamp(this.chatFlyController.GetScaleMultiplier(), min: 0, giveMin: 0.5f, max: 2, giveMax: 1.5f);

        // update Z scale (depth)
        this.updateScale();

        // movement
        
        // MovementSpeedMultiplier ranges from [0, 10]
        float MovementSpeedMultiplier = this.chatFlyController.GetFlySpeedMultiplier();
        // speedup is a multiplier on flyspeed
        float speedUp = MovementSpeedMultiplier <= 1.0f ? MovementSpeedMultiplier : 1.0f + (MovementSpeedMultiplier - 1.0f) * 0.5f;
        // flyTime is the difference in % time particle takes to fly from left to right
        float flyTime = MathExtensions.MapAndClamp(MovementSpeedMultiplier, 0.2f, 10.0f, 2.2f, 0.3f);
        // During fly-in, the speed boost follows the curve over time scaled by flyTime and shrinks
        // as speedUp grows; without fly-in it stays 1.
        float flySpeedMultiplier = (!doingSpeedFlyIn) ? 1.0f : (1.0f + (FlyInSpeedCurve.Evaluate(1.2f * lifetime * (1.0f * (1 / flyTime))) * (1.0f / speedUp)));

        float randomRotation01 = this.chatFlyController.GetRandomRotationRange() * randomRotation;
        
        float baseRotation = this.chatFlyController.GetBaseRotation();
        float actualRotation = baseRotation + randomRotation01;
        mainTransform.localRotation = Quaternion.Euler(0f, 0f, actualRotation);
        float minTotalSpeed = 1.0f;
        float speedRandom01 = this.chatFlyController.GetFlySpeedRandom();
        // Moves leftward along the message's own rotation, 16 units per second before the speed
        // factors.
        mainTransform.localPosition += (mainTransform.localRotation * new Vector3(-16, 0f, 0f)) * Time.deltaTime * Mathf.Lerp(minTotalSpeed, randomizedMovementSpeed, speedRandom01) * MovementSpeedMultiplier * flySpeedMultiplier;
        
        if (markedForDeletion)
        {
            doDeletionFadeOut();
        }
    }
    
    /// <summary>
    /// Places a new message right of the view at a random height, depth and tilt, spreading heights
    /// away from recent messages.
    /// </summary>
    private void randomizePlacement()
    {
        float orthographicSize = this.TwitchMessageCamera.orthographicSize;
        float aspect = this.TwitchMessageCamera.aspect;
        float width = orthographicSize * aspect;

        Vector3 localPos = mainTransform.localPosition;

        zPos = RandomHelper.RandomFloat01Inclusive();
        randomRotation = RandomHelper.RandomFloatInclusive(-1.0f, 1.0f);

        float randomRotation01 = this.chatFlyController.GetRandomRotationRange() * randomRotation;
        float baseRotation = this.chatFlyController.GetBaseRotation();

        float actualRotation = baseRotation + randomRotation01;
        mainTransform.localRotation = Quaternion.Euler(0f, 0f, actualRotation);

        // get the minimum and maximum y height of the view of the orthographic camera:
        float minY = -orthographicSize + 1.93f;
        // A 1.93 margin keeps messages from starting against the top or bottom edge.
        float maxY = orthographicSize - 1.93f;

        // get the center of the spread!
        float spreadCenter01 = SingletonMonoBehaviour<TwitchChatFly>.Instance().GetYStartRangeCenter(); 
        float flyInRangeWidth = SingletonMonoBehaviour<TwitchChatFly>.Instance().GetYStartRangeWidth();

        // these are used as the points to lerp to:
        float minYStartWithSpread = (spreadCenter01 * maxY) + (minY * flyInRangeWidth);
        float minYStart = MathExtensions.ClampBetween(f: minYStartWithSpread, min: minY, max: maxY);
        float maxYStartWithSpread = (spreadCenter01 * maxY) + (maxY * flyInRangeWidth);
        float maxYStart = MathExtensions.ClampBetween(f: maxYStartWithSpread, min: minY, max: maxY);
        
        var yPos = 0.0f;

        // Find lowest distance oldPos to newPos

        // choose several random points within the world and remember their distances
        // from multiple other points that were already chosen before
        // this gives the points attached to them a lower chance of being chosen again 
        // (applies to all of the previously chosen points)

        // choose random position for the y axis in the world with maximum distance from any previously chosen positions:
        float chosenNewPos = 0.0f;
        float distancesToNewChosenPos = Single.MinValue;
        const int numChoices = 2;
        // Of two random candidates, the one with the larger summed square-root distance from
        // recent placements wins. Example: one recent spot at 0.5 rates 0.9 at 0.632 and 0.6 at
        // 0.316, so 0.9 is chosen.
        for (int i=0; i<numChoices; i++)
        {
            // pick between 0.0 and 1.0. this is remapped to inside the world below
            var randomNewChoice = UnityEngine.Random.Range(0.0001f, 0.9999f); // float random position within the 2d-view:

            float distances = 0f;
            foreach (Tuple<float, float> oldPosTuple in lastRandomPlacements01Timestamped)
            {
                var timeSinceTheyWerePlaced = Time.time - oldPosTuple.Item2;
                const float totalTimeUntilTheyAreNoLongerConsidered = 12f;
                // Placements older than 12 seconds no longer push new messages away.
                if (timeSinceTheyWerePlaced > totalTimeUntilTheyAreNoLongerConsidered)
                    continue; // this place is allowed to be chosen again!
                var distanceBetweenOldPosAndNewPrevChosenPos = Mathf.Sqrt(Mathf.Abs(oldPosTuple.Item1 - randomNewChoice));
                distances += distanceBetweenOldPosAndNewPrevChosenPos;
            }

            if (distances > distancesToNewChosenPos)
            {
                distancesToNewChosenPos = distances;
                chosenNewPos = randomNewChoice;
            }
        }
        lastRandomPlacements01Timestamped.Add(new Tuple<float, float>(chosenNewPos, Time.time));
        // Only the last five placements are remembered and shared by all messages.
        if (lastRandomPlacements01Timestamped.Count > 5)
            lastRandomPlacements01Timestamped.RemoveAt(0);

        // we've chosen a random point in the world with maximum distance from all previous chosen points:

        yPos = MathExtensions.ClampBetween(Mathf.Lerp(minYStart, maxYStart, chosenNewPos), minY, maxY);

        // x-position is always the end position:
        localPos.x = width + UnityEngine.Random.Range(15.0f, 20.0f);
        localPos.y = yPos;
        // z-position is a random depth between 0 /*back*/ and 1 /*front*/
        localPos.z = 1.0f - zPos;

        // offset the height by the rotation:
         localPos.y += actualRotation * 0.890f;

        // update the scale of the object:
        updateScale();

        // for the other random effects: we'd prefer a reasonable movement speed even when randomizing
        randomizedMovementSpeed = MathExtensions.MapAndClamp(zPos, 0.0f, 1.0f, 0.4f, 1.8f);

        // update the actual position of the transform
        mainTransform.localPosition = localPos;
    }

    /// <summary>
    /// Size combines depth, the random scale setting and the global size; the Y scale also includes
    /// the deletion squash.
    /// </summary>
    private void updateScale()
    {
        float zSizeOfObjectWithOrthographicCameraInMind = MathExtensions.MapAndClamp(zPos, 0.0f, 1.0f, 0.7f, 1.5f);
        float zSizeLerped = Mathf.Lerp(/*math: this is size when we're in the middle of zPlacemnt:*/ 1.1f, zSizeOfObjectWithOrthographicCameraInMind, this.chatFlyController.GetScaleRandom());
        float zSize = zSizeLerped * sizeMultiplier;

        mainTransform.localScale = new Vector3(zSize, zSize * deletionSizeYMultiplier, 1.0f);
    }

    /// <summary>
    /// Replaces each ready emote's name with a fixed run of spaces, places an emote object over
    /// that spot, then sets the styled text.
    /// </summary>
    private void addEmotes()
    {
        string taggedMessage = this.message;

        // tag the username as well:
        string username = this.chatMessageInfo.DisplayName;

        string tagColor = this.getColorForUser(this.chatMessageInfo);
        string unstyledUser = username + ":  ";

        // styled version of the username to put BEFORE the text
        string beginningTag = "<color=" + tagColor + ">" + username + "</color>:  ";

        // unstyled version of the username to put
        taggedMessage = username + ":  " + taggedMessage;

        // Emote indices are relative to the raw message, so the "name:  " prefix length is added
        // to them.
        int spaceUsernameFirstIndex = username.Length + ":  ".Length;
        int emoteReplacementSpace = EMOTE_REPLACEMENT_SPACE.Length;
        int charOffsetCounter = 0;

        int numemotes = this.emotes.Count;
        float animationTimeOffsetMultiplier = MathExtensions.MapAndClamp(numemotes, 0, 100, 0.4f, 5.0f);
        // Emote animations are staggered so the whole message spans 0.4 to 5 seconds, spread
        // evenly across its emotes.
        float animationTimeOffsetPerEmote = (numemotes == 0) ? 0.0f : animationTimeOffsetMultiplier / numemotes;
        float animationTimeOffsetBase = RandomHelper.RandomFloat01Inclusive() * 0.1f + 0.0001f;

        int equalId = 0;

        foreach (EmoteInTwitchMessage emote in this.emotes)
        {
            if (!emote.DownloadedAndReady)
                continue;

            int index = emote.EmoteIndexInMessage + spaceUsernameFirstIndex;
            int nameLen = emote.EmoteNameLength;

            // Emotes are assumed to come in order of position; charOffsetCounter corrects later
            // indices for earlier replacements.
            if (index < 0)
                continue; // invalid index (invalid information)

            Sprite mainSprite = emote.EmoteImage.mainSprite;

            // instantiate emote object from the template:
            GameObject emoteObject = GameObject.Instantiate(this.MessageEmoteTemplate, this.MessageEmoteTemplate.transform.parent);
            var spawnedTwitchMessageEmote = emoteObject.GetComponent<SpawnedTwitchMessageEmote>();

            spawnedTwitchMessageEmote.Emote = emote;

            float yOffset = MainText.GetTextInfo(" ").characterInfo[0].bottomLeft.y;

            Vector3 currentposition; ;
            Vector3 nextposition;

            // set new position based on the text alignment and text index:
            // Measured as plain text so character indices match the string, as markup is shown literally later.
            bool richTextBefore = MainText.richText;
            MainText.richText = false;
            currentposition = MainText.GetTextInfo(taggedMessage).characterInfo[index + charOffsetCounter].bottomLeft;
            MainText.richText = richTextBefore;
            nextposition = currentposition;
            nextposition.y = yOffset; // "correct" height of the y axis:

            // Offset by half the sprite size, with height trimmed to 72%, so the emote sits
            // centred on its gap.
            Vector3 amnt = new Vector3(mainSprite.bounds.size.x, mainSprite.bounds.size.y * 0.72f, 0) / 2.0f;

            emoteObject.transform.localPosition = nextposition + amnt * emoteObject.gameObject.transform.localScale.x;

            // remove the original emote text substring/name from the message
            taggedMessage = taggedMessage.Remove(index + charOffsetCounter, nameLen);
            // insert the constant emote replacement text, which will be replaced with the emote itself
            taggedMessage = taggedMessage.Insert(index + charOffsetCounter, EMOTE_REPLACEMENT_SPACE);

            // Each replacement changes the text length by the fill width minus the name length, so
            // later indices shift by that amount.
            charOffsetCounter += emoteReplacementSpace - nameLen;

            // give the emote a time offset for animations
            float animationTimeOffset = animationTimeOffsetBase + ((equalId) * animationTimeOffsetPerEmote);
            bool spinEnabled = this.animations.Contains(TwitchMessageAnimationType.EmoteSpin);
            bool waveEnabled = this.animations.Contains(TwitchMessageAnimationType.EmoteWave);
            bool shakeEnabled = this.animations.Contains(TwitchMessageAnimationType.EmoteShake);
            emoteObject.GetComponent<TwitchEmoteAnimation>().Initialize(equalId, animationTimeOffset, spinEnabled, waveEnabled, shakeEnabled);

            // initialize and store the object:
            this.spawnedEmotes.Add(spawnedTwitchMessageEmote);
            equalId++;
        }

        // remove the username and re-add it with the proper styling:
        string emptyTagForBug = "<size=0> </size>";
        // Every "<" is wrapped in zero-size tags so chat text is not treated as rich-text markup.
        // This must run before beginningTag is added.
        taggedMessage = taggedMessage.Replace("<", emptyTagForBug + "<" + emptyTagForBug);
        // The plain username prefix is removed only after emotes are placed, because emote
        // positions were measured with it included.
        taggedMessage = taggedMessage.Remove(0, unstyledUser.Length);
        taggedMessage = beginningTag + taggedMessage;

        // hack: for some reason the mesh doesnt get updated until the next frame,
        // so we can add the following string to workaround this issue:

        // remove emote template:
        Destroy(this.MessageEmoteTemplate);

        // Trailing zero-size text is added as a workaround for the mesh not updating until the
        // next frame.
        taggedMessage = taggedMessage + "<size=0> .</size>";

        setMessageAndChangeSize(taggedMessage);
    }

    private string getColorForUser(ChatMessage msg)
    {
        string username = msg == null ? null : msg.Username;
        string colorStr = msg == null ? null : msg.ColorHex;
        Color color = TwitchColors.GetColorForMessage(username, colorStr);

        string colorStrFinal = "#" + ColorUtility.ToHtmlStringRGB(color);
        return colorStrFinal;
    }

    /// <summary>
    /// Destroys the message once past the maximum lifetime, when instant deletion is flagged, or
    /// once its right edge is 5% beyond the left of the view.
    /// </summary>
    private void checkIfOffScreenAndDelete()
    {
        // if truly off-screen or lifetime over, delete:
        if (lifetime > maxLifetime || manualDeletionDestroyRightNow)
        {
            TwitchChatFly.MessageWasDeletedCallback(this);
            Destroy(messageGameObject);
            return;
        }
        else
        {
            float orthographicSize = this.TwitchMessageCamera.orthographicSize;
            float aspect = this.TwitchMessageCamera.aspect;
            float width = orthographicSize * aspect;

            float boundsToCheck = -width * 1.05f;

            if (mainTransform.localPosition.x + textRectTransform.rect.width * mainTransform.localScale.x < boundsToCheck)
            {
                TwitchChatFly.MessageWasDeletedCallback(this);
                Destroy(messageGameObject);
                return;
            }
        }
    }

    //Fades it out
    private void doDeletionFadeOut()
    {
        if (markedForDeletion)
        {
            // The timer starts slightly negative, so the squash begins after a short random delay.
            // The message is destroyed once the timer reaches 1 second.
            this.deletionSizeYMultiplier = this.DeleteCurve.Evaluate(manualDeletionTimer);

            manualDeletionTimer += Time.deltaTime;
            this.updateScale();
            if (manualDeletionTimer >= 1.0f)
            {
                manualDeletionDestroyRightNow = true;
                checkIfOffScreenAndDelete();
            }
        }
    }

    public bool IsFromUsername(string checkUsername)
    {
        if (checkUsername != null && chatMessageInfo != null && chatMessageInfo.Username != null && checkUsername.Equals(chatMessageInfo.Username, StringComparison.CurrentCultureIgnoreCase))
        {
            return true; // it's from that user:
        }
        return false; // either we're invalid or that user isn't the chatter
    }

    public bool HasThisID(string checkMessageID)
    {
        if (checkMessageID != null && chatMessageInfo != null && chatMessageInfo.Id != null && checkMessageID.Equals(chatMessageInfo.Id, StringComparison.CurrentCultureIgnoreCase))
        {
            return true; // it's the same message (by ID):
        }
        return false; // either we're invalid or it's not the same message
    }

    public string GetID()
    {
        return chatMessageInfo.Id;
    }

    //Returns whether or not it worked
    public bool DeleteNow(bool instantDelete = false)
    {
        if (this.markedForDeletion)
            return false;

        manualDeletionTimer = RandomHelper.RandomFloatInclusive(-0.79f, 0.0f-0.02f);
        markedForDeletion = true;
        manualDeletionDestroyRightNow = instantDelete;

        // An instant delete is destroyed right away; otherwise the fade runs in Update.
        checkIfOffScreenAndDelete();

        return true;
    }

    [EditorCools.Button]
    private void TestDestroyMessageInEditor()
    {
        bool inPlaytime = Application.isPlaying && Application.isEditor;
        if (inPlaytime && lifetime > 0.1f && this.gameObject.activeSelf)
            DeleteNow(false);
    }
}
