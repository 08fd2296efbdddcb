using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// 
//  By default, the FX Model mesh contains models in approximately metric scale. As a result, there's no need to scale the overlay model.
//
//  A face coordinate system is defined around a user's head:
//  Client apps retrieve the pose in this coordinate system by calling getCenterPose() on an ARFace object.
//  Right vector is (1.0, 0.0, 0.0).
//  Up vector is (0.0, 1.0, 0.0).
//  Back vector is (0.0, 0.0, 1.0).
//  
//  Environment
//  Client apps can obtain the pose of the AR Camera in the world coordinate space by calling getPose() on a Camera object. 
//  In this coordinate space, the Y axis points up. The driver (origin) is set at the position of the device when the user starts the camera in AR mode.
//  
//  AR vs world coordinate spaces
//  Pose objects returned by ARCore APIs generally contain values in one of two coordinate spaces:
//  World coordinate space
//  
//  World coordinate space (where an object's pose is expressed as a combination of position in the world, and its rotation relative to the world's axes)
//  In world coordinate space, gravity is always parallel to the vector (0, -9.81, 0).
//  
//  Local AR coordinate space
//      
//  Local "AR" coordinate space (where an object's pose is expressed relative to the pose of the object's AR scene).
//  In AR coordinate space, the pose of the face is updated, but its axes are fixed when it is first detected.
/// 
/// </summary>
public class ARCoreFaceTrackingData : FaceTrackingData
{
    // Indices order for arrays below is from Canonical Face Mesh.
    [NonSerialized]
    public List<Vector3> vertices;

    /// <summary>
    /// Like vertices, this list is excluded from serialization, so it stays null until code assigns
    /// it. Per the note above, index i here and in vertices refers to the same mesh point.
    /// </summary>
    [NonSerialized]
    public List<float> distances;
}
