// Stand-in for the Steamworks (Facepunch) Ugc.PublishResult.
using Steamworks.Data;

namespace Steamworks.Ugc
{
    public partial struct PublishResult
    {
        public Result Result;
        public PublishedFileId FileId;
        public bool NeedsWorkshopAgreement;

        public bool Success => Result == Result.OK;
    }
}
