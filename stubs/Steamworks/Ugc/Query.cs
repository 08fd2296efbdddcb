// Stand-in for the Steamworks (Facepunch) Ugc.Query: the filters chain as given; without Steam no page comes back.
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks.Ugc
{
    public partial struct Query
    {
        public static Query Items => new Query();

        public Query WithTag(string tag) => this;
        public Query MatchAllTags() => this;
        public Query WithFileId(params PublishedFileId[] files) => this;
        public Query WhereSearchText(string searchText) => this;
        public Query WhereUserFavorited(SteamId user = default) => this;
        public Query WhereUserSubscribed(SteamId user = default) => this;
        public Query WhereUserVotedUp(SteamId user = default) => this;
        public Query AddRequiredKeyValueTag(string key, string value) => this;
        public Query AllowCachedResponse(int maxSecondsAge) => this;
        public Query CreatedByFriends() => this;
        public Query FavoritedByFriends() => this;
        public Query RankedByPublicationDate() => this;
        public Query RankedByTotalUniqueSubscriptions() => this;
        public Query RankedByVote() => this;
        public Query RankedByVotesUp() => this;
        public Query WithAdditionalPreviews(bool b) => this;
        public Query WithKeyValueTags(bool b) => this;
        public Query WithLongDescription(bool b) => this;

        public Task<ResultPage?> GetPageAsync(int page)
        {
            return Task.FromResult<ResultPage?>(null);
        }
    }
}
