/*
 * Holds static per-level lookup tables for WebcamTrackingQuality: string keys for name,
 * explanation and subtitle, a keypoint count, a blink-linking flag and a beta flag. Each extension
 * method reads one table with TryGetValue and falls back to a fixed value when the level has no
 * entry, so none of them throws for an unlisted level. Name combines two tables, adding a suffix
 * when IsBetaTracker reports the level as beta. TrackingQualityLevelsSorted builds the list of
 * selectable levels from platform checks, and DefaultLevel returns a fixed level.
 */
using System.Collections.Generic;

public static class WebcamTrackingQualityExtensions
{
    /// <summary>
    /// Level_5 is returned by DefaultLevel; the sorted list adds it unconditionally, so the default
    /// is present on every platform.
    /// </summary>
    private static readonly WebcamTrackingQuality defaultLevel = WebcamTrackingQuality.Level_5;

    private static readonly Dictionary<WebcamTrackingQuality, string> qualityLevelExplanations = new Dictionary<WebcamTrackingQuality, string>()
    {
        { WebcamTrackingQuality.Level_0,  "quality_level_0_explanation"},
        { WebcamTrackingQuality.Level_1,  "quality_level_1_explanation"},
        { WebcamTrackingQuality.Level_2,  "quality_level_2_explanation"},
        { WebcamTrackingQuality.Level_3,  "quality_level_3_explanation"},
        { WebcamTrackingQuality.Level_4,  "quality_level_4_explanation"},
        { WebcamTrackingQuality.Level_5,  "quality_level_5_explanation"},
        { WebcamTrackingQuality.Level_6, "quality_level_6_explanation"},
        { WebcamTrackingQuality.Level_7, "quality_level_7_explanation"},
        { WebcamTrackingQuality.Level_8, "quality_level_8_explanation"}
    };

    /// <summary>
    /// Only Level_8 has a non-empty key; SubTitle turns the empty ones into string.Empty instead of
    /// passing them to L.GetString.
    /// </summary>
    private static readonly Dictionary<WebcamTrackingQuality, string> qualityLevelSubTitles = new Dictionary<WebcamTrackingQuality, string>()
    {
        { WebcamTrackingQuality.Level_0,  ""},
        { WebcamTrackingQuality.Level_1,  ""},
        { WebcamTrackingQuality.Level_2,  ""},
        { WebcamTrackingQuality.Level_3,  ""},
        { WebcamTrackingQuality.Level_4,  ""},
        { WebcamTrackingQuality.Level_5,  ""},
        { WebcamTrackingQuality.Level_6,  ""},
        { WebcamTrackingQuality.Level_7,  ""},
        { WebcamTrackingQuality.Level_8,  "beta_warning_general"}
    };
    
    private static readonly Dictionary<WebcamTrackingQuality, string> qualityLevelNames = new Dictionary<WebcamTrackingQuality, string>()
    {
        { WebcamTrackingQuality.Level_0,  "quality_level_0_name"},
        { WebcamTrackingQuality.Level_1,  "quality_level_1_name"},
        { WebcamTrackingQuality.Level_2,  "quality_level_2_name"},
        { WebcamTrackingQuality.Level_3,  "quality_level_3_name"},
        { WebcamTrackingQuality.Level_4,  "quality_level_4_name"},
        { WebcamTrackingQuality.Level_5,  "quality_level_5_name"},
        { WebcamTrackingQuality.Level_6, "quality_level_6_name"},
        { WebcamTrackingQuality.Level_7, "quality_level_7_name"},
        { WebcamTrackingQuality.Level_8, "quality_level_8_name"}
    };

    /// <summary>
    /// Counts returned by Points; Level_6 and Level_8 share 126, and Levels 1 to 5 share 68.
    /// </summary>
    private static readonly Dictionary<WebcamTrackingQuality, int> qualityLevelTrackingPoints = new Dictionary<WebcamTrackingQuality, int>()
    {
        { WebcamTrackingQuality.Level_0,  30},
        { WebcamTrackingQuality.Level_1,  68},
        { WebcamTrackingQuality.Level_2,  68},
        { WebcamTrackingQuality.Level_3,  68},
        { WebcamTrackingQuality.Level_4,  68},
        { WebcamTrackingQuality.Level_5,  68},
        { WebcamTrackingQuality.Level_6,  126},
        { WebcamTrackingQuality.Level_7,  478},
        { WebcamTrackingQuality.Level_8,  126},
    };

    /// <summary>
    /// Levels 0 to 4 link blinks with eye openness, Level_5 and above do not; read by LinkBlinks.
    /// </summary>
    private static readonly Dictionary<WebcamTrackingQuality, bool> qualityLevelLinkEyes = new Dictionary<WebcamTrackingQuality, bool>()
    {
        { WebcamTrackingQuality.Level_0,  true},
        { WebcamTrackingQuality.Level_1,  true},
        { WebcamTrackingQuality.Level_2,  true},
        { WebcamTrackingQuality.Level_3,  true},
        { WebcamTrackingQuality.Level_4,  true},
        { WebcamTrackingQuality.Level_5,  false },
        { WebcamTrackingQuality.Level_6,  false},
        { WebcamTrackingQuality.Level_7,  false},
        { WebcamTrackingQuality.Level_8,  false},
    };

    /// <summary>
    /// Only Level_8 is marked beta here, which is what drives the suffix in Name.
    /// </summary>
    private static readonly Dictionary<WebcamTrackingQuality, bool> isBeta = new Dictionary<WebcamTrackingQuality, bool>()
    {
        { WebcamTrackingQuality.Level_0,  false},
        { WebcamTrackingQuality.Level_1,  false},
        { WebcamTrackingQuality.Level_2,  false},
        { WebcamTrackingQuality.Level_3,  false},
        { WebcamTrackingQuality.Level_4,  false},
        { WebcamTrackingQuality.Level_5,  false },
        { WebcamTrackingQuality.Level_6,  false},
        { WebcamTrackingQuality.Level_7,  false},
        { WebcamTrackingQuality.Level_8,  true}
    };

    /// <summary>
    /// Sorted list with levels that are currently supported by the local client.
    /// </summary>
    /// <returns>The quality levels sorted.</returns>
    public static List<WebcamTrackingQuality> TrackingQualityLevelsSorted()
    {
        // Insertion order is the order callers get: platform-dependent levels first, then Level_5
        // down to Level_0, which are always included.
        List<WebcamTrackingQuality> result = new List<WebcamTrackingQuality>();

        if(PlatformHelper.IsWindows)
        {
            result.Add(WebcamTrackingQuality.Level_7);
        }

        // Both checks read the same flag, so Level_6 and Level_8 are either both present, with 6
        // before 8, or both absent. On Windows with RTX support the list is 7, 6, 8, 5, 4, 3, 2,
        // 1, 0; with neither it is 5 down to 0, six entries.
        if(PlatformHelper.SupportsRTX)
        {
            result.Add(WebcamTrackingQuality.Level_6);
        }

        if(PlatformHelper.SupportsRTX)
        {
            result.Add(WebcamTrackingQuality.Level_8);
        }

        result.Add(WebcamTrackingQuality.Level_5);
        result.Add(WebcamTrackingQuality.Level_4);

        result.Add(WebcamTrackingQuality.Level_3);
        result.Add(WebcamTrackingQuality.Level_2);
        result.Add(WebcamTrackingQuality.Level_1);
        result.Add(WebcamTrackingQuality.Level_0);

        return result;
    }

	/// <summary>
	/// Gets the explanation for this quality level.
	/// </summary>
	/// <param name="qualityLevel">Quality level.</param>
    public static string Explanation(this WebcamTrackingQuality qualityLevel)
    {
		// The table key is passed to L.GetString; a level missing from the table gets a fixed
		// English message instead.
		if(qualityLevelExplanations.TryGetValue(qualityLevel, out string explanation))
		{
            return L.GetString(explanation);
		}
        
		return "Unknown tracking quality level.";
    }

    /// <summary>
    /// Gets the subtitle for this quality level.
    /// </summary>
    /// <param name="qualityLevel">Quality level.</param>
    public static string SubTitle(this WebcamTrackingQuality qualityLevel)
    {
        // An entry whose key is empty or whitespace yields string.Empty, which differs from the
        // fixed message returned for a level with no entry at all.
        if (qualityLevelSubTitles.TryGetValue(qualityLevel, out string explanation))
        {
            if(explanation != null && (!explanation.IsNullOrEmptyOrWhitespace()))
            {
                return L.GetString(explanation);
            }
            return string.Empty;
        }

        return "Unknown tracking quality level.";
    }

    /// <summary>
    /// Gets the name for this tracking quality level.
    /// </summary>
    /// <param name="qualityLevel">Quality level.</param>
    public static string Name(this WebcamTrackingQuality qualityLevel)
    {
        if (qualityLevelNames.TryGetValue(qualityLevel, out string name))
        {
            if (qualityLevel.IsBetaTracker())
            {
                // Beta levels get two spaces and a bracketed tag from StringHelper.EmphasisNonBold
                // appended to the looked-up name; with the current tables only Level_8 gets this
                // suffix.
                return L.GetString(name) + "  " + StringHelper.EmphasisNonBold("[BETA]");
            }

            return L.GetString(name);
        }

        // Reached only for levels absent from qualityLevelNames, before the beta check runs.
        return "Unknown Tracking Quality";
    }

    /// <summary>
    /// Gets the amount of tracking points (CV keypoints) that this quality uses.
    /// </summary>
    /// <returns>The points.</returns>
    /// <param name="qualityLevel">Quality level.</param>
    public static int Points(this WebcamTrackingQuality qualityLevel)
    {
        if(qualityLevelTrackingPoints.TryGetValue(qualityLevel, out int points))
        {
            return points;
        }

        // -1 marks an unknown level, so a caller must check for it before treating the result as a
        // count.
        return -1;
    }

    /// <summary>
    /// Gets a value indicating whether the eye blinks should be linked with the eye opennes, for this given quality level.
    /// </summary>
    /// <returns><c>true</c> if this instance links eyes; otherwise, <c>false</c>.</returns>
    /// <param name="qualityLevel">Quality level.</param>
    public static bool LinkBlinks(this WebcamTrackingQuality qualityLevel)
    {
        if (qualityLevelLinkEyes.TryGetValue(qualityLevel, out bool result))
        {
            return result;
        }

        // Unknown levels default to not linking blinks.
        return false;
    }

    /// <summary>
    /// Whether the given tracker is considered beta.
    /// </summary>
    /// <returns><c>true</c> if this instance is beta tracker the specified qualityLevel; otherwise, <c>false</c>.</returns>
    /// <param name="qualityLevel">Quality level.</param>
    public static bool IsBetaTracker(this WebcamTrackingQuality qualityLevel)
    {
        if (isBeta.TryGetValue(qualityLevel, out bool result))
        {
            return result;
        }

        // Unknown levels are treated as not beta.
        return false;
    }
    
    /// <summary>
    /// Gets the default tracking level.
    /// </summary>
    /// <returns>The level.</returns>
    public static WebcamTrackingQuality DefaultLevel()
    {
        // Returns the stored field, Level_5, not the first entry of TrackingQualityLevelsSorted,
        // which can be a platform-dependent level.
        return defaultLevel;
    }
}
