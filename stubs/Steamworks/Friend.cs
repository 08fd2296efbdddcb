// Stand-in for the Steamworks (Facepunch) Friend: a Steam user; only the logged-on user is known (by name).
using System.Threading.Tasks;

namespace Steamworks
{
    public partial struct Friend
    {
        public SteamId Id;

        public Friend(SteamId steamid)
        {
            Id = steamid;
        }

        public bool IsMe => SteamClient.IsLoggedOn && Id.Value == SteamClient.SteamId.Value;

        public bool IsFriend => false;

        public bool IsBlocked => false;

        public bool IsOnline => IsMe;

        public bool IsAway => false;

        public bool IsBusy => false;

        public bool IsSnoozing => false;

        public string Name => IsMe ? SteamClient.Name : "[unknown]";

        public Task<bool> RequestInfoAsync() => Task.FromResult(IsMe);

        public Task<Data.Image?> GetSmallAvatarAsync() => Task.FromResult<Data.Image?>(null);

        public Task<Data.Image?> GetMediumAvatarAsync() => Task.FromResult<Data.Image?>(null);

        public override string ToString() => Name;
    }
}
