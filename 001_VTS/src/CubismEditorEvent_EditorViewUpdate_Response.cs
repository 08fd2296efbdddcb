using System;

namespace VTS.Core
{
    /// <summary>
    /// Whether the editor accepted the view change notifications.
    /// </summary>
    [Serializable]
    public class CubismEditorEvent_EditorViewUpdate_Response : Live2DEditorMessageWithData<Live2DEditorMessage.AcceptedData>
    {
        public CubismEditorEvent_EditorViewUpdate_Response()
        {
            Method = "NotifyChangeEditMode";
            Type = TYPE_RESPONSE;
        }
    }
}
