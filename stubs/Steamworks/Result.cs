// Stand-in for the Steamworks (Facepunch) Result codes the project names.
namespace Steamworks
{
    public enum Result
    {
        None = 0,
        OK = 1,
        Fail = 2,
        NoConnection = 3,
        AccessDenied = 15,
        Timeout = 16,
        NotLoggedOn = 21,
        PSNTicketInvalid = 78
    }
}
