using System;

namespace VTS.Core
{
    /// <summary>
    /// The editor's answer to the state check.
    /// </summary>
    [Serializable]
    public class CubismEditorStateCheckResponse : Live2DEditorMessageWithData<Live2DEditorMessage.NoData>
    {
        public CubismEditorStateCheckResponse()
        {
            Method = "GetIsApproval";
            Type = TYPE_RESPONSE;
        }
    }
}
