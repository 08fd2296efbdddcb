using System;

namespace VTS.Core
{
    /// <summary>
    /// Whether the editor accepted the model export notifications.
    /// </summary>
    [Serializable]
    public class CubismEditorEvent_Moc3File_Response : Live2DEditorMessageWithData<Live2DEditorMessage.AcceptedData>
    {
        public CubismEditorEvent_Moc3File_Response()
        {
            Method = "NotifyExportMoc3";
            Type = TYPE_RESPONSE;
        }
    }
}
