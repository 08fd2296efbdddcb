using System;

namespace VTS.Core
{
    /// <summary>
    /// Turns the editor's physics export notifications on or off.
    /// </summary>
    [Serializable]
    public class CubismEditorEvent_PhysicsFile_Request : Live2DEditorMessageWithData<Live2DEditorMessage.EnableData>
    {
        public CubismEditorEvent_PhysicsFile_Request()
        {
            Method = "NotifyExportPhysics";
            Type = TYPE_REQUEST;
        }
    }
}
