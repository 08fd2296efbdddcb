/*
 * Turns the fitted Bezier splines of a recording's included parameters into a Motion3 data object,
 * then into pretty-printed JSON. TrySerialize builds the data with fromSpline, serializes it with
 * serializeMotion3Data, and reports false with a null string when the store is null, a step yields
 * null or empty output, or anything throws.
 */
using burningmime.curves;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class Motion3JSONSerializer
{
    private const bool USE_REAL_FPS = false;
    private const int DEFAULT_FPS = 60;

	/// <summary>
	/// Segment type codes written into each Segments array; only BezierSegment is used here.
	/// </summary>
	private enum CubismCurveSegmentType
	{
		LinearSegment = 0,
		BezierSegment = 1,
		SteppedSegment = 2,
		InverseSteppedSegment = 3
	}

	public static bool TrySerialize(CubismParamTimeSeriesStore store, out string serializedData)
    {
		serializedData = null;

		try
		{
			if (store == null)
			{
				return false;
			}

			Motion3JSONData motion3Data = fromSpline(store);

			if (motion3Data == null)
			{
				return false;
			}

			serializeMotion3Data(motion3Data, out serializedData);
			if (serializedData == null || serializedData.IsNullOrEmpty())
			{
				serializedData = null;
				return false;
			}
		}
		catch
		{
			serializedData = null;
			return false;
		}

		return true;
	}

    /// <summary>
    /// Generate Motion3JSONData from the fitted splines of the included parameters
    /// </summary>
    /// <param name="store">recorded parameter data</param>
    /// <returns></returns>
    private static Motion3JSONData fromSpline(CubismParamTimeSeriesStore store)
    {
		// Filter out and remove all params that are not included
		List<CubismParamTimeSeries> paramsToSave = store.parameters
			.Where(param => param.included == true)
			.ToList();

		int curveCount = paramsToSave.Count;
		Motion3JSONData motion3Data = new Motion3JSONData();
		motion3Data.Meta = new CubismMotion3MetaData();
		motion3Data.Curves = new CubismMotion3Curve[curveCount];

		int i = 0;
		int totalSegmentCount = 0;
		int totalPointCount = 0;
		// Starts below any real endpoint so the first curve sets it; if no included curve exists
		// it stays under -1 and Duration falls back to lengthSeconds.
		float actualDuration = -1024; //has to be -1024 because data can be - 1023.99999
		foreach (CubismParamTimeSeries param in paramsToSave)
		{
			Spline spline = param.curve;
			motion3Data.Curves[i] = new CubismMotion3Curve();
			motion3Data.Curves[i].Target = "Parameter";
			motion3Data.Curves[i].Id = param.paramName;
            
			List<float> segments = new List<float>();

			bool first = true;
			// Samples per second: 300 raw samples over 5 seconds give 60, and dividing spline x by
			// it turns sample positions into seconds.
			float actualFPS = (float)param.GetRawDataCount() / store.lengthSeconds;
            foreach (CubicBezier curve in spline.Curves)
			{
				if (first)
				{
					first = false;
					// The array opens with the start point once, at time 0 with the spline's first
					// value; each curve then adds its type code and three points, because its
					// start is the previous curve's end.
					segments.Add(0);
					segments.Add(spline.Sample(0).y);
				}

				segments.Add((int)CubismCurveSegmentType.BezierSegment);
				// Segments need to be X in seconds, y is in value
				segments.Add(curve.p1.x / actualFPS);
				segments.Add(curve.p1.y);
				segments.Add(curve.p2.x / actualFPS);
				segments.Add(curve.p2.y);
				float curveEndPoint = curve.p3.x / actualFPS;
				segments.Add(curveEndPoint);
				segments.Add(curve.p3.y);

				if (curveEndPoint > actualDuration)
				{
					actualDuration = curveEndPoint;
				}

				totalSegmentCount++;
			}

			motion3Data.Curves[i].Segments = segments.ToArray();
			i++;

			// Three points per curve plus four, so a spline of 4 curves adds 16.
			totalPointCount += (spline.Curves.Count * 3) + 4;
		}

		motion3Data.Meta.Duration = actualDuration > -1 ? actualDuration : store.lengthSeconds;
		// Both branches choose DEFAULT_FPS, so Fps is written as 60; segment times use each
		// parameter's own sample rate instead.
		motion3Data.Meta.Fps = USE_REAL_FPS ? DEFAULT_FPS : DEFAULT_FPS;
		motion3Data.Meta.Loop = true;
		motion3Data.Meta.AreBeziersRestricted = true;
		motion3Data.Meta.CurveCount = curveCount;
		motion3Data.Meta.TotalSegmentCount = totalSegmentCount;
		motion3Data.Meta.TotalPointCount = totalPointCount;
		motion3Data.Meta.UserDataCount = 0;
		motion3Data.Meta.TotalUserDataSize = 0;

		return motion3Data;
	}

    private static void serializeMotion3Data(Motion3JSONData motion3Data, out string serializationResult)
    {
		serializationResult = null;

        if (motion3Data == null)
        {
            return;
        }

        bool serializationSucceeded;
        try
        {
            serializationResult = JsonUtility.ToJson(motion3Data, prettyPrint: true);
            serializationSucceeded = true;
        }
        catch
        {
            serializationSucceeded = false;
        }

        if (!serializationSucceeded || serializationResult == null || serializationResult.IsNullOrEmptyOrWhitespace())
		{
			serializationResult = null;
			return; 
		}

		// using floats instead of ints, afraid of breaking of something
		serializationResult = Regex.Replace(serializationResult, @" 0\.0,", " 0,");
		serializationResult = Regex.Replace(serializationResult, @" 1\.0,", " 1,");
    }
}
