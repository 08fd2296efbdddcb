using System.Collections.Generic;

/// <summary>
/// Will allow an object to provide a method to convert ARCore <seealso cref="FaceTrackingData"/> data,
/// and use it to convert it into Live2D <seealso cref="FaceParameters"/>.
/// 
/// Recommended for use in ARCore converters.
/// </summary>
public interface IARCoreToLive2DConverter
{
    /// <summary>Initialize called before each start of tracking.</summary>
    void Init();

    /// <summary>
    /// Execute the conversion function.
    /// </summary>
    /// <param name="faceTrackingData"></param>
    /// <param name="faceParameters"></param>
    void Execute(FaceTrackingData faceTrackingData, FaceParameters faceParameters);

    /// <summary>Terminate called after any end of tracking.</summary>
    void Terminate();

    /// <summary>Translation algorithm description.</summary>
    /// <returns></returns>
    string Describe();

    /// <summary>Return a list of human friendly string describing the parameters affected.</summary>
    List<FaceTrackingParamInfo.FaceTrackingParam> OfferedParameters();
}
