// Stand-in for uLipSync's TextureCreator: draws MFCC data as a texture (one column per sample, one row per
// coefficient); no drawing here, the texture only gets the size.
using UnityEngine;

namespace uLipSync
{
    public static partial class TextureCreator
    {
        public static Texture2D CreateMfccTexture(Texture2D texture, MfccData data, float min, float max)
        {
            int width = Mathf.Max(1, data.mfccCalibrationDataList.Count);
            int height = data.mfccCalibrationDataList.Count > 0 && data.mfccCalibrationDataList[0].array != null ? Mathf.Max(1, data.mfccCalibrationDataList[0].array.Length) : 1;
            if (texture != null && texture.width == width && texture.height == height)
            {
                return texture;
            }
            return new Texture2D(width, height);
        }
    }
}
