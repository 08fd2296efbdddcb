// Stand-in for the Steamworks (Facepunch) Data.PublishedFileId: a workshop item id.
namespace Steamworks.Data
{
    public partial struct PublishedFileId
    {
        public ulong Value;

        public static implicit operator PublishedFileId(ulong value) => new PublishedFileId { Value = value };

        public static implicit operator ulong(PublishedFileId value) => value.Value;

        public override string ToString() => Value.ToString();
    }
}
