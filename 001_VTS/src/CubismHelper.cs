using Live2D.Cubism.Core;
using Live2D.Cubism.Framework;

/// <summary>
/// Helpers for Live2D Cubism objects.
/// </summary>
public static class CubismHelper
{
    /// <summary>
    /// The parameter's readable name from the model's display-info file. Without one, the ID when
    /// fallbackToID is set, else null.
    /// </summary>
    public static string TryToGetParameterName(CubismParameter parameter, bool fallbackToID)
    {
        if (parameter == null)
        {
            return null;
        }

        CubismDisplayInfoParameterName displayName = parameter.GetComponent<CubismDisplayInfoParameterName>();
        if (displayName != null && !string.IsNullOrWhiteSpace(displayName.Name))
        {
            return displayName.Name;
        }

        return fallbackToID ? parameter.Id : null;
    }
}
