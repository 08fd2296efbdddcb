using System;
using System.Linq;

public static class CommandLineArgs
{
    public const string NO_STEAM_ARGUMENT = "-nosteam";

    public static bool StartedInNoSteamMode()
    {
        return Environment.GetCommandLineArgs().Any(arg => string.Equals(arg.TrimStart('-'), NO_STEAM_ARGUMENT.TrimStart('-'), StringComparison.OrdinalIgnoreCase));
    }
}
