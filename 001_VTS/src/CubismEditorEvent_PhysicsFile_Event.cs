using System;

namespace VTS.Core
{
    /// <summary>
    /// Sent by the editor when a .physics3.json was exported, with its path.
    /// </summary>
    [Serializable]
    public class CubismEditorEvent_PhysicsFile_Event : Live2DEditorMessageWithData<Live2DEditorMessage.PathData>
    {
        public CubismEditorEvent_PhysicsFile_Event()
        {
            Method = "NotifyExportPhysics";
            Type = TYPE_EVENT;
        }
    }
}
