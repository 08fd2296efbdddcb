// Stand-in for the engine's humanoid animation types HumanPose and HumanTrait (UnityEngine): a pose keeps body
// position/rotation and muscle values; HumanTrait gives the muscle count and a uniform +-60 degree default range
// for every muscle (the engine's per-muscle table is not reproduced).
namespace UnityEngine
{
    public partial struct HumanPose
    {
        public Vector3 bodyPosition;
        public Quaternion bodyRotation;
        public float[] muscles;
    }

    public partial class HumanTrait
    {
        public static int MuscleCount { get { return 95; } }
        public static int BoneCount { get { return 55; } }

        public static float GetMuscleDefaultMin(int i)
        {
            return -60f;
        }

        public static float GetMuscleDefaultMax(int i)
        {
            return 60f;
        }
    }
}
