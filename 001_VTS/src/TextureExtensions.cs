using System;
using Lean.Common;
using Michsky.UI.Heat;
using UnityEngine;

public static class TextureExtensions {
    public static string HTML_IMG_BASE64_PREFIX = "data:image/png;base64,"; // png is the default

    public enum EncodeTextureTo {
        JPG = 0,
        PNG = 1,
    }

    // encodes the texture as JPG or PNG and returns it as a Base64 string
    public static string EncodeToBase64String(this Texture2D _img, EncodeTextureTo _encodeTo = EncodeTextureTo.PNG) {
        return Convert.ToBase64String(
            _encodeTo == EncodeTextureTo.JPG
                ? _img.EncodeToJPG()
                : _img.EncodeToPNG()
        );
    }

}
