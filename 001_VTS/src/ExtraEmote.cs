/*
 * Describes one emote from the BTTV, 7TV or FFZ source and builds its image URL from the source,
 * ID, size and animation type when it is constructed. SwitchSevenTVToType rebuilds that URL when a
 * 7TV emote's type changes. AllowedByUserSettings maps the source and the global flag to a
 * settings flag for the feature asking. DetermineSevenTVType is a coroutine that must be driven by
 * a caller such as StartCoroutine. For 7TV emotes still marked Normal_But5thFrameStops, it
 * downloads the small PNG and switches the type to Normal or Animated from the result.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class ExtraEmote
{
    private const string bttvBaseURL = "https://cdn.betterttv.net/emote";
    private const string sevenTVBaseURL = "https://cdn.7tv.app/emote";
    private const string ffzBaseURL = "https://cdn.frankerfacez.com/emoticon";
    public readonly EmoteSource Source; //This emote's source, in case someone is dumb enough to add a new extra emote on twitch that has the same name as one we're adding.
    public readonly bool IsGlobal;
    public readonly string Name;
    public readonly string ID;
    public readonly int Size;
    /// <summary>
    /// Only the three source cases below assign this, so any other source value leaves it null.
    /// Example: BTTV with ID "abc" and Size 2 gives the BTTV base, then "/abc/2x", with no file
    /// extension.
    /// </summary>
    public string URL;//Specific for each source. Constructed in ctor.
    public EmoteAnimationType Animated;

    public ExtraEmote(EmoteSource emoteSource, string emoteName, string emoteID, int emoteSize, EmoteAnimationType emoteAnimated, bool emoteGlobal)
    {
        Source = emoteSource;
        Name = emoteName;
        ID = emoteID;
        Animated = emoteAnimated;
        Size = emoteSize;
        IsGlobal = emoteGlobal;
        switch (Source)
        {
            case EmoteSource.SRC_BTTV:
                URL = string.Format("{0}/{1}/{2}x", bttvBaseURL, ID, Size);
                break;
            case EmoteSource.SRC_7TV:
                // Normal_But5thFrameStops gets the PNG form too, so an emote whose type is not yet
                // known starts with a .png URL until DetermineSevenTVType resolves it. Size 3
                // gives "3x.png"; any other type gives "3x.gif".
                if (Animated == EmoteAnimationType.Normal || Animated == EmoteAnimationType.Normal_But5thFrameStops)
                {
                    URL = string.Format("{0}/{1}/{2}x.png", sevenTVBaseURL, ID, Size);
                }
                else
                {
                    URL = string.Format("{0}/{1}/{2}x.gif", sevenTVBaseURL, ID, Size);
                }
                break;
            case EmoteSource.SRC_FFZ:
                // The FFZ path uses the bare size with no "x", so Size 4 ends in "/4".
                URL = string.Format("{0}/{1}/{2}", ffzBaseURL, ID, Size);
                break;
        }
    }

    //Safe for anyone other than seventv, since our normal and animated URLs for bttv/ffz dont differ.
    public void SwitchSevenTVToType(EmoteAnimationType newType)
    {
        // Other sources keep their Animated value unchanged, since their URL never depends on it.
        if (Source != EmoteSource.SRC_7TV)
            return;

        Animated = newType;
        if (Animated == EmoteAnimationType.Normal || Animated == EmoteAnimationType.Normal_But5thFrameStops)
        {
            URL = string.Format("{0}/{1}/{2}x.png", sevenTVBaseURL, ID, Size);
        }
        else
        {
            URL = string.Format("{0}/{1}/{2}x.gif", sevenTVBaseURL, ID, Size);
        }
    }

    //To be the little icon people see during the emote menu
    public string GetSmall7TVPNG()
    {
        // Always asks for size 1 whatever Size holds, so the probe in DetermineSevenTVType
        // downloads the smallest image.
        return string.Format("{0}/{1}/{2}x.png", sevenTVBaseURL, ID, 1);
    }

    public bool AllowedByUserSettings(FeatureThatUsesTwitchEmotes requestingFeature)
    {
        // Each feature reads its own settings class, and IsGlobal picks between the global and
        // user flag. A user FFZ emote asked for by the dropper returns Include_FFZ_User.
        if (requestingFeature == FeatureThatUsesTwitchEmotes.TwitchEmoteDropper)
        {
            switch (Source)
            {
                case EmoteSource.SRC_BTTV:
                    return IsGlobal ? TwitchDropperIncludedEmotes.Include_BTTV_Global : TwitchDropperIncludedEmotes.Include_BTTV_User;
                case EmoteSource.SRC_7TV:
                    return IsGlobal ? TwitchDropperIncludedEmotes.Include_7TV_Global : TwitchDropperIncludedEmotes.Include_7TV_User;
                case EmoteSource.SRC_FFZ:
                    return IsGlobal ? TwitchDropperIncludedEmotes.Include_FFZ_Global : TwitchDropperIncludedEmotes.Include_FFZ_User;
                default:
                    return false;
            }
        }
        else if (requestingFeature == FeatureThatUsesTwitchEmotes.TwitchMessageScroll)
        {
            switch (Source)
            {
                case EmoteSource.SRC_BTTV:
                    return IsGlobal ? TwitchChatFlyIncludedEmotes.Include_BTTV_Global : TwitchChatFlyIncludedEmotes.Include_BTTV_User;
                case EmoteSource.SRC_7TV:
                    return IsGlobal ? TwitchChatFlyIncludedEmotes.Include_7TV_Global : TwitchChatFlyIncludedEmotes.Include_7TV_User;
                case EmoteSource.SRC_FFZ:
                    return IsGlobal ? TwitchChatFlyIncludedEmotes.Include_FFZ_Global : TwitchChatFlyIncludedEmotes.Include_FFZ_User;
                default:
                    return false;
            }
        }
        else
        {
            // Any feature other than these two gets false for every emote.
            return false;
        }
    }

    //Originally made to only be run for tier1/level 1 7tv emotes that could be either animated or not.
    //From SevenTVCheckTypeCoroutine.
    //Meant to run after all emote data is known, which is currently at [GetEmoteInfoForChat]

    public IEnumerator DetermineSevenTVType()
    {
        // Any other emote ends the coroutine at once without sending a request.
        if (Source == EmoteSource.SRC_7TV && Animated == EmoteAnimationType.Normal_But5thFrameStops)
        {
            string url = GetSmall7TVPNG();
            UnityWebRequest small7TVRequest = UnityWebRequestTexture.GetTexture(url);
            yield return small7TVRequest.SendWebRequest();
            // A connection or protocol failure counts as animated, and the coroutine stops there.
            if (small7TVRequest.result == UnityWebRequest.Result.ConnectionError || small7TVRequest.result == UnityWebRequest.Result.ProtocolError)
            {
                //Broken image, which are animated atm
                SwitchSevenTVToType(EmoteAnimationType.Animated);
                small7TVRequest.Dispose();
                yield break;
            }
            else
            {
                DownloadHandlerTexture DL = (DownloadHandlerTexture)small7TVRequest.downloadHandler;
                Texture2D image = DL.texture;
                // Normal needs a texture whose width and height both differ from 8. A 32x32 image
                // becomes Normal, while a null texture or an 8x32 one becomes Animated.
                if (image != null && image.width != 8 && image.height != 8)
                {
                    SwitchSevenTVToType(EmoteAnimationType.Normal);
                }
                else
                {
                    SwitchSevenTVToType(EmoteAnimationType.Animated);
                }
                if (image != null)
                {
                    // The texture is used only to read its size, so it is destroyed here rather
                    // than kept.
                    Object.Destroy(image);
                    small7TVRequest.Dispose();
                    DL.Dispose();
                }
            }
        }
    }

}
