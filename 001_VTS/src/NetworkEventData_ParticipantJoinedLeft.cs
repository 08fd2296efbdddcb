/*
 * Event payload that carries a participant's Steam ID and whether they joined or left.
 */
using Steamworks;

public class NetworkEventData_ParticipantJoinedLeft : NetworkEventData
{
    public bool Joined;
    public ulong SteamID;
}
