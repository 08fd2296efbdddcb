using System;

namespace VTS.Core
{
    /// <summary>
    /// Turns the editor's model export notifications on or off.
    /// </summary>
    [Serializable]
    public class CubismEditorEvent_Moc3File_Request : Live2DEditorMessageWithData<Live2DEditorMessage.EnableData>
    {
        public CubismEditorEvent_Moc3File_Request()
        {
            Method = "NotifyExportMoc3";
            Type = TYPE_REQUEST;
        }
    }
}
