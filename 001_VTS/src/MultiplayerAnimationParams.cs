/*
 * Holds static references to the nineteen Live2D parameters that the multiplayer scene writes,
 * looked up by exact parameter Id on a model. InitializeWithModel passes each model parameter
 * through registerParameter, then sets Ready only if every reference is non-null. Writers check
 * Ready before using any of these fields.
 */
using Live2D.Cubism.Core;
using UnityEngine;

public static class MultiplayerAnimationParams
{
    /// <summary>
    /// False until a call to InitializeWithModel finds all nineteen parameters; an early false
    /// return for a null or empty model leaves it unchanged.
    /// </summary>
    public static bool Ready = false;
    
    /// <summary>
    /// Each field stays null until a parameter with the matching Id is found; the fields are static
    /// and never cleared, so a reference found on an earlier model remains set through later calls.
    /// </summary>
    public static CubismParameter EarthPositionX;
    public static CubismParameter EarthPositionY;
    public static CubismParameter EarthSize;

	public static CubismParameter AkariPlanetPositionX;
	public static CubismParameter AkariPlanetPositionY;
	public static CubismParameter AkariPlanetSize;

	public static CubismParameter FrogPlanetPositionX;
	public static CubismParameter FrogPlanetPositionY;
	public static CubismParameter FrogPlanetSize;
	
	public static CubismParameter CatWhitePositionX;
	public static CubismParameter CatWhitePositionY;
	public static CubismParameter CatWhiteSize;
	public static CubismParameter CatWhiteHelmetReflection;
	
	public static CubismParameter CatBlackPositionX;
	public static CubismParameter CatBlackPositionY;
	public static CubismParameter CatBlackSize;
	public static CubismParameter CatBlackHelmetReflection;
	
	public static CubismParameter EyeLOpen;
	public static CubismParameter EyeROpen;

    private static void registerParameter(CubismParameter param)
    {
        // Parameters without an Id are skipped before the switch.
        if (null == param || null == param.Id)
        {
            return;
        }

        var idString = param.Id;
        // Matching is exact and case-sensitive; unknown Ids are ignored, and if two parameters
        // share an Id, the one later in the loop wins.
        switch (idString)
        {
	        case "ParamEarthPositionX":
		    EarthPositionX = param; break;
	        case "ParamEarthPositionY":
		    EarthPositionY = param; break;
	        case "ParamEarthSize":
		    EarthSize = param; break;
	        case "ParamAkariPlanetPositionX":
		    AkariPlanetPositionX = param; break;
	        case "ParamAkariPlanetPositionY":
		    AkariPlanetPositionY = param; break;
	        case "ParamAkariPlanetSize":
		    AkariPlanetSize = param; break;
	        case "ParamFrogPlanetPositionX":
		    FrogPlanetPositionX = param; break;
	        case "ParamFrogPlanetPositionY":
		    FrogPlanetPositionY = param; break;
	        case "ParamFrogPlanetSize":
		    FrogPlanetSize = param; break;
	        case "ParamCatWhitePositionX":
		    CatWhitePositionX = param; break;
	        case "ParamCatWhitePositionY":
		    CatWhitePositionY = param; break;
	        case "ParamCatWhiteSize":
		    CatWhiteSize = param; break;
	        case "ParamCatWhiteHelmetReflection":
		    CatWhiteHelmetReflection = param; break;
	        case "ParamCatBlackPositionX":
		    CatBlackPositionX = param; break;
            case "ParamCatBlackPositionY":
		    CatBlackPositionY = param; break;
            case "ParamCatBlackSize":
		    CatBlackSize = param; break;
            case "ParamCatBlackHelmetReflection":
		    CatBlackHelmetReflection = param; break;
            case "ParamEyeLOpen":
		    EyeLOpen = param; break;
            case "ParamEyeROpen":
		    EyeROpen = param; break;
        }
    }

    public static bool InitializeWithModel(CubismModel model)
    {
        // Returns before the loop and before Ready is assigned, so Ready keeps its previous value
        // in these cases.
        if (null == model || null == model.Parameters || 0 == model.Parameters.Length)
        {
            return false;
        }

        foreach (var param in model.Parameters)
        {
            registerParameter(param);
        }

        // Recomputed from all the fields, including ones set by earlier calls, not only those
        // found in this call.
        Ready = checkFullyInitialized();

        return Ready;
    }

    private static bool checkFullyInitialized()
    {
        // All nineteen references must be non-null; a single missing parameter makes the whole set
        // not ready.
        return null != EarthPositionX
               && null != EarthPositionY
               && null != EarthSize
               && null != AkariPlanetPositionX
               && null != AkariPlanetPositionY
               && null != AkariPlanetSize
               && null != FrogPlanetPositionX
               && null != FrogPlanetPositionY
               && null != FrogPlanetSize
               && null != CatWhitePositionX
               && null != CatWhitePositionY
               && null != CatWhiteSize
               && null != CatWhiteHelmetReflection
               && null != CatBlackPositionX
               && null != CatBlackPositionY
               && null != CatBlackSize
               && null != CatBlackHelmetReflection
               && null != EyeLOpen
               && null != EyeROpen;
    }
}
