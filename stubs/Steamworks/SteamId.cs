// Stand-in for the Steamworks (Facepunch) SteamId: a 64-bit Steam account id.
namespace Steamworks
{
    public partial struct SteamId
    {
        public ulong Value;

        public bool IsValid => Value != 0;

        public static implicit operator SteamId(ulong value) => new SteamId { Value = value };

        public static implicit operator ulong(SteamId value) => value.Value;

        public override string ToString() => Value.ToString();
    }
}
