/*
 * Holds one bone's ID, number, rotation, translation and normalized Euler angles.
 */
using System.Net.Sockets;

using UnityEngine;

public struct MocopiBoneData
{
    public MocopiBoneID BoneID;
    public short BoneNumber;
    public Quaternion Rotation;
    public Vector3 Translation;
    public Vector3 EulerNormalized;
}
