// Stand-in for the Steamworks (Facepunch) Ugc.UserItemVote.
namespace Steamworks.Ugc
{
    public partial struct UserItemVote
    {
        public bool VotedUp;
        public bool VotedDown;
        public bool VoteSkipped;
    }
}
