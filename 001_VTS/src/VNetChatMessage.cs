/*
 * One chat entry: sender Steam ID, text, millisecond Unix time, deleted flag.
 */
using System;

[Serializable]
public class VNetChatMessage
{
	public ulong SteamID;
	public string Message = string.Empty;
	public long Time;
	public bool Deleted;
}
