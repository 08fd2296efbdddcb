/// <summary>
/// How tracking parameters are computed; stored by number in the config. The setting's default
/// is the first mode, which takes min/max from the tracker's blendshapes.
/// </summary>
public enum ParameterCalcMode
{
    MIN_MAX_BLENDSHAPE = 0
}
