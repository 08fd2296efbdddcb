/*
 * Turns one raw emote-list JSON response from BTTV, 7TV or FFZ into ExtraEmote objects. Some
 * responses are not the top-level shape the payload classes expect, so the text is wrapped in an
 * object under the expected field name before Newtonsoft.Json parses it. Each mapped entry gets a
 * chat name, an image ID, a resolution and an animation type. Every emote from a global list is
 * marked as allowed for local-only use. Any exception during parsing or mapping discards the whole
 * response and yields the shared empty list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;


public static class ExtraEmoteJSONDeserializer
{
    private static readonly List<ExtraEmote> EXTRA_EMOTES_EMPTY = new List<ExtraEmote>();

    /// <summary>
    /// Image types match case-insensitively, so "PNG" and "png" both count as static.
    /// </summary>
    const StringComparison comp = StringComparison.OrdinalIgnoreCase;


    public static List<ExtraEmote> GetEmotes(String jsonText, EmoteSource source, bool userEmotes)
    {
        // Input that is too short or blank returns the shared empty list without parsing. The
        // caller only reads its count and iterates it.
        if (jsonText == null || jsonText.Length < 16 || StringHelper.IsNullOrEmptyOrWhitespace(jsonText))
        {
            return EXTRA_EMOTES_EMPTY;
        }

        try
        {
            // Global lists (userEmotes false) get true here; user lists get false.
            bool allowedForLocalOnly = !userEmotes;
            List<ExtraEmote> extraEmotes = new List<ExtraEmote>();

            switch (source)
            {
                case EmoteSource.SRC_BTTV:
                {
                    EmoteListPayload_BTTV e;
                    List<EmoteListPayload_BTTV.EmoteListPayload_BTTV_EmoteEntry> emoteEntries = new List<EmoteListPayload_BTTV.EmoteListPayload_BTTV_EmoteEntry>();

                    if (userEmotes)
                    {
                        // The user response is already an object with sharedEmotes and
                        // channelEmotes. The global response is parsed as a bare array, so it is
                        // wrapped to fill sharedEmotes.
                        e = JsonConvert.DeserializeObject<EmoteListPayload_BTTV>(jsonText);
                    }
                    else
                    {
                        e = JsonConvert.DeserializeObject<EmoteListPayload_BTTV>("{ \"sharedEmotes\": " + jsonText + " }");
                    }

                    if (e != null && e.sharedEmotes != null && e.sharedEmotes.Count > 0)
                    {
                        foreach (EmoteListPayload_BTTV.EmoteListPayload_BTTV_EmoteEntry emoteEntry in e.sharedEmotes)
                        {
                            if (emoteEntry != null)
                            {
                                emoteEntries.Add(emoteEntry);
                            }
                        }
                    }

                    // Channel entries are appended after shared ones. If both hold the same code,
                    // the channel entry is added to the table later and ends up stored.
                    if (e != null && e.channelEmotes != null && e.channelEmotes.Count > 0)
                    {
                        foreach (EmoteListPayload_BTTV.EmoteListPayload_BTTV_EmoteEntry emoteEntry in e.channelEmotes)
                        {
                            if (emoteEntry != null)
                            {
                                emoteEntries.Add(emoteEntry);
                            }
                        }
                    }

                    if (emoteEntries != null && emoteEntries.Count > 0)
                    {
                        foreach (var emoteEntry in emoteEntries)
                        {
                            EmoteAnimationType emoteAnimationType = EmoteAnimationType.Unknown;
                            // Any image type other than png or gif stays Unknown, but the emote is
                            // still kept.
                            if (emoteEntry.imageType.Equals("png", comp))
                            {
                                emoteAnimationType = EmoteAnimationType.Normal;
                            }
                            else if (emoteEntry.imageType.Equals("gif", comp))
                            {
                                emoteAnimationType = EmoteAnimationType.Animated;
                            }
                            else
                            {
                                emoteAnimationType = EmoteAnimationType.Unknown;
                            }

                            // BTTV and 7TV entries always get resolution 3, so the check below in
                            // effect only tests that the code and ID are present.
                            int resolution = 3;

                            if (resolution > 0 && (emoteEntry.code != null && emoteEntry.id != null))
                            {
                                ExtraEmote emote = new ExtraEmote(EmoteSource.SRC_BTTV, emoteEntry.code, emoteEntry.id, resolution, emoteAnimationType, allowedForLocalOnly);
                                extraEmotes.Add(emote);
                            }
                        }
                    }
                } break;
                case EmoteSource.SRC_7TV:
                {
                    EmoteListPayload_7TV e;
                    // A user response carries emote_set as a field, while the global response is
                    // the emote set itself, so the global text is wrapped under emote_set.
                    if (userEmotes)
                    {
                        e = JsonConvert.DeserializeObject<EmoteListPayload_7TV>(jsonText);
                    }
                    else
                    {
                        e = JsonConvert.DeserializeObject<EmoteListPayload_7TV>("{ \"emote_set\": " + jsonText + " }");
                    }

                    if (e != null && e.emote_set != null && e.emote_set.emotes != null && e.emote_set.emotes.Count > 0)
                    {
                        foreach (EmoteListPayload_7TV.Emote emoteEntry in e.emote_set.emotes)
                        {
                            // Animation comes straight from data.animated, so 7TV emotes are never
                            // Unknown.
                            EmoteAnimationType emoteAnimationType = emoteEntry.data.animated ? EmoteAnimationType.Animated : EmoteAnimationType.Normal;

                            int resolution = 3;

                            if (resolution > 0 && (emoteEntry.data.name != null && emoteEntry.data.id != null && emoteEntry.id != null && emoteEntry.name != null))
                            {
                                // The table key is this set's name for the emote, not data.name,
                                // so an emote listed under a different name in this set matches
                                // that name. data.name and the entry id must be non-null above,
                                // but are otherwise unused.
                                String code2 = emoteEntry.name;
                                String id2 = emoteEntry.data.id;

                                ExtraEmote emote = new ExtraEmote(EmoteSource.SRC_7TV, code2, id2, resolution, emoteAnimationType, allowedForLocalOnly);
                                extraEmotes.Add(emote);
                            }
                        }
                    }
                }
                break;
                case EmoteSource.SRC_FFZ:
                {
                    EmoteListPayload_FFZ e;
                    // FFZ global and user responses are both parsed as bare arrays and wrapped
                    // into sharedEmotes; userEmotes only changes the local-only flag.
                    e = JsonConvert.DeserializeObject<EmoteListPayload_FFZ>("{ \"sharedEmotes\": " + jsonText + " }");

                    if (e != null && e.sharedEmotes != null && e.sharedEmotes.Count > 0)
                    {
                        foreach (EmoteListPayload_FFZ.EmoteListPayload_FFZ_EmoteEntry emoteEntry in e.sharedEmotes)
                        {
                            EmoteAnimationType emoteAnimationType = EmoteAnimationType.Unknown;
                            if (emoteEntry.imageType.Equals("png", comp))
                            {
                                emoteAnimationType = EmoteAnimationType.Normal;
                            }
                            else if (emoteEntry.imageType.Equals("gif", comp))
                            {
                                emoteAnimationType = EmoteAnimationType.Animated;
                            }
                            else
                            {
                                emoteAnimationType = EmoteAnimationType.Unknown;
                            }

                            // Picks the largest size with a usable URL, checking 4x first. For
                            // example, with x4 missing and x3 set, the resolution is 3. If no URL
                            // is usable it stays -1 and the entry is skipped.
                            int resolution = -1;
                            if (emoteEntry.images.x4 != null && !StringHelper.IsNullOrEmptyOrWhitespace(emoteEntry.images.x4))
                            {
                                resolution = 4;
                            }
                            else if (emoteEntry.images.x3 != null && !StringHelper.IsNullOrEmptyOrWhitespace(emoteEntry.images.x3))
                            {
                                resolution = 3;
                            }
                            else if (emoteEntry.images.x2 != null && !StringHelper.IsNullOrEmptyOrWhitespace(emoteEntry.images.x2))
                            {
                                resolution = 2;
                            }
                            else if (emoteEntry.images.x1 != null && !StringHelper.IsNullOrEmptyOrWhitespace(emoteEntry.images.x1))
                            {
                                resolution = 1;
                            }

                            if (resolution > 0 && (emoteEntry.code != null && emoteEntry.id != null))
                            {
                                ExtraEmote emote = new ExtraEmote(EmoteSource.SRC_FFZ, emoteEntry.code, emoteEntry.id, resolution, emoteAnimationType, allowedForLocalOnly);
                                extraEmotes.Add(emote);
                            }
                        }
                    }
                }
                break;
            }

            if (extraEmotes != null && extraEmotes.Count > 0)
            {
                return extraEmotes;
            }
            else
            {
                return EXTRA_EMOTES_EMPTY;
            }
        }
        catch (Exception)
        {
            return EXTRA_EMOTES_EMPTY;
        }
    }
}
