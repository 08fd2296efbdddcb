/// <summary>
/// Holds the app name and time conversion factors, with a day taken as 86400 seconds.
/// </summary>
public class GeneralConstants
{
    public const string APP_NAME = "VTube Studio";

    public const int SECONDS_PER_DAY = 24 * 60 * 60;
    public const int SECONDS_PER_MINUTE = 60;
}
