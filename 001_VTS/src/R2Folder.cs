/// <summary>
/// The storage folder of the current collab session: the hex of the session's folder ID.
/// </summary>
public static class R2Folder
{
    private const string HEADER_NAME = "X-VNet-Folder";

    public static string GetHeaderName()
    {
        return HEADER_NAME;
    }

    public static string GetHeaderValue()
    {
        CollabState state = CollabState.Instance();
        byte[] folderID = state != null ? state.GetFolderID() : null;
        return folderID == null ? "" : ByteHelper.HexStringFromByteArray(folderID);
    }
}
