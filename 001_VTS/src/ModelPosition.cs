/*
 * Holds a model's placement as four floats, built from a SavedModelPosition, formatted to one
 * decimal for display and compared with a small tolerance.
 */
using System;

[Serializable]
public class ModelPosition
{
    public float X;
    public float Y;
    public float Z;
    public float Rotation;

    public ModelPosition()
    {
    }

    public ModelPosition(SavedModelPosition savedModelPosition)
    {
        if(savedModelPosition == null)
        {
            return;
        }

        X = savedModelPosition.Position.x;
        Y = savedModelPosition.Position.y;
        // Z holds the x component of the saved scale, not a depth.
        Z = savedModelPosition.Scale.x;
        Rotation = savedModelPosition.Rotation.eulerAngles.z;
    }

    public override string ToString()
    {
        return X.ToString("0.0") + "/" + Y.ToString("0.0") + "/" + Z.ToString("0.0") + " (" + Rotation.ToString("0.0") + ")";
    }

    public bool DifferentFrom(ModelPosition otherPosition)
    {
        // A field counts as changed only if it differs by more than 0.0001, so X of 1.0 against
        // 1.00005 is not a change.
        if(Math.Abs(X - otherPosition.X) > 0.0001f || Math.Abs(Y - otherPosition.Y) > 0.0001f || Math.Abs(Z - otherPosition.Z) > 0.0001f || Math.Abs(Rotation - otherPosition.Rotation) > 0.0001f)
        {
            return true;
        }

        return false;
    }
}
