using System;

namespace VTS.Core
{
    /// <summary>
    /// Turns the editor's view change notifications on or off.
    /// </summary>
    [Serializable]
    public class CubismEditorEvent_EditorViewUpdate_Request : Live2DEditorMessageWithData<Live2DEditorMessage.EnableData>
    {
        public CubismEditorEvent_EditorViewUpdate_Request()
        {
            Method = "NotifyChangeEditMode";
            Type = TYPE_REQUEST;
        }
    }
}
