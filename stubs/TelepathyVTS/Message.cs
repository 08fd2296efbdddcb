// Stand-in for the TelepathyVTS library's Message: one queued event of a connection.
namespace TelepathyVTS
{
    public partial struct Message
    {
        public readonly int connectionId;
        public readonly EventType eventType;
        public readonly byte[] data;

        public Message(int connectionId, EventType eventType, byte[] data)
        {
            this.connectionId = connectionId;
            this.eventType = eventType;
            this.data = data;
        }
    }
}
