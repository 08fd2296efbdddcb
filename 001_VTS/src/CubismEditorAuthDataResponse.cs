using System;

namespace VTS.Core
{
    /// <summary>
    /// The editor's answer to the registration, with the token to store.
    /// </summary>
    [Serializable]
    public class CubismEditorAuthDataResponse : Live2DEditorMessageWithData<CubismEditorAuthDataResponse.AuthData>
    {
        public CubismEditorAuthDataResponse()
        {
            Method = "RegisterPlugin";
            Type = TYPE_RESPONSE;
        }

        [Serializable]
        public class AuthData
        {
            public string Token;
        }
    }
}
