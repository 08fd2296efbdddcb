// Stand-in for the Steamworks (Facepunch) Ugc.Editor: the item settings chain as given; without Steam a
// submit fails with NotLoggedOn.
using System;
using System.IO;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks.Ugc
{
    public partial struct Editor
    {
        public PublishedFileId FileId;

        public Editor(PublishedFileId fileId)
        {
            FileId = fileId;
        }

        public static Editor NewCommunityFile => new Editor();

        public Editor WithTitle(string t) => this;
        public Editor WithDescription(string t) => this;
        public Editor WithChangeLog(string t) => this;
        public Editor WithTag(string tag) => this;
        public Editor WithContent(DirectoryInfo t) => this;
        public Editor WithContent(string folderName) => this;
        public Editor WithPreviewFile(string t) => this;
        public Editor WithPublicVisibility() => this;
        public Editor WithPrivateVisibility() => this;
        public Editor WithFriendsOnlyVisibility() => this;
        public Editor AddKeyValueTag(string key, string value) => this;
        public Editor RemoveKeyValueTags(string key) => this;

        public Task<PublishResult> SubmitAsync(IProgress<float> progress = null)
        {
            return Task.FromResult(new PublishResult { Result = SteamClient.IsLoggedOn ? Result.Fail : Result.NotLoggedOn, FileId = FileId });
        }
    }
}
