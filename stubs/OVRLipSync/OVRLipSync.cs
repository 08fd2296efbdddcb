// Stand-in for OVRLipSync (the Oculus lipsync plugin's static API): the viseme list and the last measured
// input volume. The viseme analysis itself is native code that isn't here.
using UnityEngine;

public partial class OVRLipSync : MonoBehaviour
{
    public enum Viseme
    {
        sil,
        PP,
        FF,
        TH,
        DD,
        kk,
        CH,
        SS,
        nn,
        RR,
        aa,
        E,
        ih,
        oh,
        ou
    }

    public static readonly int VisemeCount = System.Enum.GetNames(typeof(Viseme)).Length;

    public static float volume;

    public partial class Frame
    {
        public float[] Visemes = new float[VisemeCount];
    }
}
