// Stand-in for the Steamworks (Facepunch) Ugc.Item: a workshop item's data; without Steam subscribing and
// voting do nothing.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks.Ugc
{
    public partial struct Item
    {
        public PublishedFileId Id;
        public string Title;
        public string Description;
        public string[] Tags;
        public Dictionary<string, string> KeyValueTags;
        public Friend Owner;
        public string PreviewImageUrl;
        public string Directory;
        public string Url;
        public bool IsBanned;
        public bool IsSubscribed;
        public uint VotesUp;
        public uint VotesDown;
        public float Score;
        public ulong NumSubscriptions;
        public ulong NumUniqueWebsiteViews;
        public ulong NumComments;
        public DateTime Created;
        public DateTime Updated;
        public AdditionalPreview[] AdditionalPreviews;

        public Item(PublishedFileId id) : this()
        {
            Id = id;
        }

        public Task<bool> Subscribe() => Task.FromResult(false);

        public Task<Result?> Vote(bool up) => Task.FromResult<Result?>(Result.NotLoggedOn);

        public Task<UserItemVote?> GetUserVote() => Task.FromResult<UserItemVote?>(null);
    }
}
