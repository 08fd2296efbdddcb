using System;
using System.Collections.Generic;


public class EmoteListPayload_7TV
{
    // Response fields
    public String id;
    public EmoteSet emote_set;


    public class EmoteSet
    {
        public List<Emote> emotes;
    }

    public class Emote
    {
        public String id;

        public String name; // This is what you see in chat when writing.
        public EmoteData data;
    }

    public class EmoteData
    {
        // The ID used for the emote image.
        public String id;

        /// <summary>
        /// The emote's own name; the chat code comes from Emote.name, which can differ.
        /// </summary>
        public String name;
        public bool animated;
    }
}
