using System;

namespace VTS.Core
{
    /// <summary>
    /// Sent by the editor when a .moc3 was exported, with its path.
    /// </summary>
    [Serializable]
    public class CubismEditorEvent_Moc3File_Event : Live2DEditorMessageWithData<Live2DEditorMessage.PathData>
    {
        public CubismEditorEvent_Moc3File_Event()
        {
            Method = "NotifyExportMoc3";
            Type = TYPE_EVENT;
        }
    }
}
