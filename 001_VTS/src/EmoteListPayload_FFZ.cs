/*
 * Shape of FFZ emote-list JSON: one entry list, each entry with an ID, code, image type and up to
 * four sized image URLs.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;


public class EmoteListPayload_FFZ
{
    public List<EmoteListPayload_FFZ_EmoteEntry> sharedEmotes;


    public class EmoteListPayload_FFZ_EmoteEntry
    {
        public String id;
        public String code;
        public String imageType;
        public EmoteListPayload_FFZ_EmoteURLs images;
    }

    public class EmoteListPayload_FFZ_EmoteURLs
    {
        /// <summary>
        /// These JSON keys begin with a digit, so each size is mapped onto a renamed field.
        /// </summary>
        [JsonProperty("1x")]
        public String x1;

        [JsonProperty("2x")]
        public String x2;

        [JsonProperty("3x")]
        public String x3;

        [JsonProperty("4x")]
        public String x4;
    }
}
