/// <summary>
/// VBAN audio stream protocol values: the usual port, and the sample rates in the order of the
/// protocol's sample rate index.
/// </summary>
public static class VBANConstants
{
    public const int DEFAULT_VBAN_PORT = 6980;

    public static readonly int[] VBAN_SAMPLE_RATE_LIST =
    {
        6000, 12000, 24000, 48000, 96000, 192000, 384000,
        8000, 16000, 32000, 64000, 128000, 256000, 512000,
        11025, 22050, 44100, 88200, 176400, 352800, 705600
    };
}
