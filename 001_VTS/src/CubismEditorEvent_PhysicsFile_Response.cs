using System;

namespace VTS.Core
{
    /// <summary>
    /// Whether the editor accepted the physics export notifications.
    /// </summary>
    [Serializable]
    public class CubismEditorEvent_PhysicsFile_Response : Live2DEditorMessageWithData<Live2DEditorMessage.AcceptedData>
    {
        public CubismEditorEvent_PhysicsFile_Response()
        {
            Method = "NotifyExportPhysics";
            Type = TYPE_RESPONSE;
        }
    }
}
