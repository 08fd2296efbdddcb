public static class LogHelper
{
    public const string VNetPrefix = "[VNet]";
}
