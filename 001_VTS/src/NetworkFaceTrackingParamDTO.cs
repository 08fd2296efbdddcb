using static FaceTrackingParamInfo;


[System.Serializable]
public class NetworkFaceTrackingParamDTO
{
    public FaceTrackingParam p;
    public float v;

    // Key is an enum, serialized as an int.

    public NetworkFaceTrackingParamDTO(FaceTrackingParam param, float value)
    {
        this.p = param;
        this.v = value;
    }
}
