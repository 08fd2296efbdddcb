/*
 * Shape of BTTV emote-list JSON: shared and channel entry lists, each entry holding an ID, chat
 * code and image type.
 */
using System;
using System.Collections.Generic;


public class EmoteListPayload_BTTV
{
    public List<EmoteListPayload_BTTV_EmoteEntry> sharedEmotes;
    public List<EmoteListPayload_BTTV_EmoteEntry> channelEmotes;


    public class EmoteListPayload_BTTV_EmoteEntry
    {
        public String id;
        public String code;
        public String imageType;
        public String userId;
    }
}
