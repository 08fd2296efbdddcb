using System;

public static class TimeHelper
{
    public static long UnixTimestamp()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    public static long UnixTimestampMilliseconds()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    public static float MillisecondsToSeconds(long milliseconds)
    {
        return milliseconds / 1000f;
    }

    public static DateTime CurrentUTC()
    {
        return DateTime.UtcNow;
    }

    public static DateTime CurrentLocalTime()
    {
        return DateTime.Now;
    }

    public static string GetLongDateString()
    {
        DateTime now = DateTime.Now;
        return now.ToLongDateString() + ", " + now.ToLongTimeString();
    }
}
