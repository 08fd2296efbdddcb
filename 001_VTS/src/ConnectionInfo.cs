/*
 * Immutable record of one network connection: Mirror connection object, connection ID, address,
 * localhost flag and Steam ID, all set once by the constructor.
 */
using System;
using Mirror;

[Serializable]
public class ConnectionInfo
{
    public bool IsLocalhost { get; }
    public string Address { get; }
    public ulong SteamID { get; }
    public NetworkConnection Connection { get; }
    public int ConnectionID { get; } = -1;
    
    public ConnectionInfo(NetworkConnection connection, int connectionId, string address, bool localhost, ulong id)
    {
        IsLocalhost = localhost;
        ConnectionID = connectionId;
        Address = address;
        SteamID = id;
        Connection = connection;
    }
}
