// Stand-in for the TelepathyVTS library's EventType: what a queued Message reports.
namespace TelepathyVTS
{
    public enum EventType
    {
        Connected,
        Data,
        Disconnected
    }
}
