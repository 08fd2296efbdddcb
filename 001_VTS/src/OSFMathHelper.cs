using UnityEngine;

/// <summary>
/// Turns the tracker's camera-space head rotation into the avatar's: the tracker looks at the face, so
/// yaw and roll are mirrored and the face's forward axis is flipped.
/// </summary>
public static class OSFMathHelper
{
    public static Quaternion CorrectOSFQuaternion(Quaternion rotation)
    {
        Quaternion mirrored = new Quaternion(rotation.x, -rotation.y, -rotation.z, rotation.w);
        return mirrored * Quaternion.Euler(180f, 0f, 0f);
    }
}
