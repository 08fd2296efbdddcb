using System;

namespace VTS.Core
{
    /// <summary>
    /// Registers the program with the editor; a stored token skips the editor's permission prompt.
    /// </summary>
    [Serializable]
    public class CubismEditorAuthDataRequest : Live2DEditorMessageWithData<CubismEditorAuthDataRequest.AuthData>
    {
        public CubismEditorAuthDataRequest()
        {
            Method = "RegisterPlugin";
            Type = TYPE_REQUEST;
        }

        [Serializable]
        public class AuthData
        {
            public string Name;
            public string Icon;
            public string Path;
            public string Token;
        }
    }
}
