using System;

namespace VTS.Core
{
    /// <summary>
    /// Checks that the editor still accepts this program.
    /// </summary>
    [Serializable]
    public class CubismEditorStateCheckRequest : Live2DEditorMessageWithData<Live2DEditorMessage.NoData>
    {
        public CubismEditorStateCheckRequest()
        {
            Method = "GetIsApproval";
            Type = TYPE_REQUEST;
        }
    }
}
