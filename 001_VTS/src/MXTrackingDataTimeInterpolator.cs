/*
 * Keeps the two latest tracker frames and blends between them by elapsed time, so that values move
 * smoothly between frame arrivals. NewDataArrivedAtTime moves the previous newest frame into the
 * current slot and stores the new one as the future frame. Interpolate then computes a 0..1 factor
 * from the time since that arrival and writes the blended rotation, position, blendshapes and
 * landmark coordinates into angleQuaternion, position, TrackingData and TrackingDots.
 * GetBlendshape and GetLandmarkDistance read only those blended outputs, so they change only after
 * Interpolate runs, and they trail the newest frame by up to one frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MXTrackingDataTimeInterpolator
{
	/// <summary>
	/// Blendshape count taken from the enum; incoming arrays need at least this many entries,
	/// because swapData copies that many.
	/// </summary>
	private int dataCount = Enum.GetNames(typeof(MXBlendshapeLocations)).Length;

	/// <summary>
	/// Landmarks are stored flat as x,y float pairs, read pairwise by GetLandmarkDistance; incoming
	/// lists need at least 252 entries.
	/// </summary>
	private int landmarkCountHalf = 252;

	private List<float> currentTrackingDots = new List<float>(new float[252]);

	private List<float> futureTrackingDots = new List<float>(new float[252]);

	public List<float> TrackingDots = new List<float>(new float[252]);

	private float[] currentTrackingData = new float[Enum.GetNames(typeof(MXBlendshapeLocations)).Length];

	private float[] futureTrackingData = new float[Enum.GetNames(typeof(MXBlendshapeLocations)).Length];

	public float[] TrackingData = new float[Enum.GetNames(typeof(MXBlendshapeLocations)).Length];

	public Quaternion current_angle = Quaternion.identity;

	public Quaternion future_angle = Quaternion.identity;

	public Quaternion angleQuaternion = Quaternion.identity;

	public Vector3 current_position = Vector3.zero;

	public Vector3 future_position = Vector3.zero;

	public Vector3 position = Vector3.zero;

	private double interpolateT;

	private double updateT;

	private double lastT;

	private double currentT;

	/// <summary>
	/// Counts received frames up to 2; blending needs both a current and a future frame.
	/// </summary>
	private int gotData;

	private double interpolationValue;

	public void NewDataArrivedAtTime(float[] newTrackingData, List<float> newTrackingDots, Quaternion newRotation, Vector3 newPosition, double newTimestamp)
	{
		// Wall-clock arrival time in seconds. Interpolate measures elapsed time from this point,
		// while lastT and currentT keep the frames' own timestamps to give the frame spacing.
		updateT = (double)TimeHelper.UnixTimestampMilliseconds() / 1000.0;
		lastT = currentT;
		currentT = newTimestamp;
		if (gotData < 2)
		{
			gotData++;
		}
		swapData(newTrackingData, newTrackingDots, newRotation, newPosition);
	}

	public float Interpolate()
	{
		interpolateT = (double)TimeHelper.UnixTimestampMilliseconds() / 1000.0;
		// Before two frames have arrived nothing is blended, and the outputs keep their initial
		// zero and identity values.
		if (gotData < 2)
		{
			return 0f;
		}
		// The factor is the time since arrival divided by the spacing of the last two frame
		// timestamps, clamped to 0..1; identical timestamps give 0. Example: frames 0.04 apart
		// with 0.02 elapsed give 0.5; once 0.04 has elapsed, the future frame is held until the
		// next arrival.
		interpolationValue = ((currentT == lastT) ? 0.0 : Math.Max(Math.Min((interpolateT - updateT) / (float)(currentT - lastT), 1.0), 0.0));
		InterpolateCurrentValues();
		return (float)interpolationValue;
	}

	private void swapData(float[] newTrackingData, List<float> newTrackingDots, Quaternion newRotation, Vector3 newPositon)
	{
		// The previous future values become the current ones, so the blend always runs from the
		// last frame toward the newest; the new rotation is normalized and corrected before it is
		// stored.
		newRotation.Normalize();
		current_angle = future_angle;
		future_angle = OSFMathHelper.CorrectOSFQuaternion(newRotation);
		current_position = future_position;
		future_position = newPositon;
		for (int i = 0; i < dataCount; i++)
		{
			currentTrackingData[i] = futureTrackingData[i];
		}
		for (int j = 0; j < dataCount; j++)
		{
			futureTrackingData[j] = newTrackingData[j];
		}
		for (int k = 0; k < landmarkCountHalf; k++)
		{
			currentTrackingDots[k] = futureTrackingDots[k];
		}
		for (int l = 0; l < landmarkCountHalf; l++)
		{
			futureTrackingDots[l] = newTrackingDots[l];
		}
	}

	private void InterpolateCurrentValues()
	{
		angleQuaternion = Quaternion.Slerp(current_angle, future_angle, (float)interpolationValue);
		position = Vector3.Lerp(current_position, future_position, (float)interpolationValue);
		for (int i = 0; i < dataCount; i++)
		{
			TrackingData[i] = Mathf.Lerp(currentTrackingData[i], futureTrackingData[i], (float)interpolationValue);
		}
		for (int j = 0; j < landmarkCountHalf; j++)
		{
			TrackingDots[j] = Mathf.Lerp(currentTrackingDots[j], futureTrackingDots[j], (float)interpolationValue);
		}
	}

	public double GetDataTimestamp()
	{
		return currentT;
	}

	public float GetBlendshape(MXBlendshapeLocations blendshapeLocation)
	{
		return TrackingData[(int)blendshapeLocation];
	}

	public void Reset()
	{
	}

	public float GetLandmarkDistance(MXLandmarkDistance distanceType)
	{
		float distance = 0f;
		// An empty list, or a first coordinate of exactly 0, is treated as no face and gives 0.
		if (TrackingDots == null || TrackingDots.Count < 1 || TrackingDots[0] == 0f)
		{
			return distance;
		}
		if (distanceType == MXLandmarkDistance.EyeLeft)
		{
			// Eye and mouth sizes average three distances between paired points.
			// Mouth_TopBottomAll differs from Mouth_Outer only in the lower point of its first
			// pair.
			distance += 0.33333334f * (Vector2.Distance(new Vector2(TrackingDots[130], TrackingDots[131]), new Vector2(TrackingDots[142], TrackingDots[143])) + Vector2.Distance(new Vector2(TrackingDots[132], TrackingDots[133]), new Vector2(TrackingDots[140], TrackingDots[141])) + Vector2.Distance(new Vector2(TrackingDots[134], TrackingDots[135]), new Vector2(TrackingDots[138], TrackingDots[139])));
		}
		else if (distanceType == MXLandmarkDistance.EyeRight)
		{
			distance += 0.33333334f * (Vector2.Distance(new Vector2(TrackingDots[164], TrackingDots[165]), new Vector2(TrackingDots[176], TrackingDots[177])) + Vector2.Distance(new Vector2(TrackingDots[166], TrackingDots[167]), new Vector2(TrackingDots[174], TrackingDots[175])) + Vector2.Distance(new Vector2(TrackingDots[168], TrackingDots[169]), new Vector2(TrackingDots[172], TrackingDots[173])));
		}
		else if (distanceType == MXLandmarkDistance.Mouth)
		{
			distance += 0.33333334f * (Vector2.Distance(new Vector2(TrackingDots[222], TrackingDots[223]), new Vector2(TrackingDots[234], TrackingDots[235])) + Vector2.Distance(new Vector2(TrackingDots[224], TrackingDots[225]), new Vector2(TrackingDots[232], TrackingDots[233])) + Vector2.Distance(new Vector2(TrackingDots[226], TrackingDots[227]), new Vector2(TrackingDots[230], TrackingDots[231])));
		}
		else if (distanceType == MXLandmarkDistance.Mouth_Outer)
		{
			distance += 0.33333334f * (Vector2.Distance(new Vector2(TrackingDots[200], TrackingDots[201]), new Vector2(TrackingDots[216], TrackingDots[217])) + Vector2.Distance(new Vector2(TrackingDots[202], TrackingDots[203]), new Vector2(TrackingDots[214], TrackingDots[215])) + Vector2.Distance(new Vector2(TrackingDots[204], TrackingDots[205]), new Vector2(TrackingDots[212], TrackingDots[213])));
		}
		else if (distanceType == MXLandmarkDistance.Mouth_TopBottomAll)
		{
			distance += 0.33333334f * (Vector2.Distance(new Vector2(TrackingDots[200], TrackingDots[201]), new Vector2(TrackingDots[218], TrackingDots[219])) + Vector2.Distance(new Vector2(TrackingDots[202], TrackingDots[203]), new Vector2(TrackingDots[214], TrackingDots[215])) + Vector2.Distance(new Vector2(TrackingDots[204], TrackingDots[205]), new Vector2(TrackingDots[212], TrackingDots[213])));
		}
		else if (distanceType == MXLandmarkDistance.EyeLeft_Open)
		{
			// The Open variants divide one vertical eye distance by the distance between two other
			// points, so uniform scaling of the coordinates leaves them unchanged.
			distance += 1f * (Vector2.Distance(new Vector2(TrackingDots[132], TrackingDots[133]), new Vector2(TrackingDots[140], TrackingDots[141])) / Vector2.Distance(new Vector2(TrackingDots[144], TrackingDots[145]), new Vector2(TrackingDots[152], TrackingDots[153])));
		}
		else if (distanceType == MXLandmarkDistance.EyeRight_Open)
		{
			distance += 1f * (Vector2.Distance(new Vector2(TrackingDots[166], TrackingDots[167]), new Vector2(TrackingDots[174], TrackingDots[175])) / Vector2.Distance(new Vector2(TrackingDots[178], TrackingDots[179]), new Vector2(TrackingDots[186], TrackingDots[187])));
		}
		else
		{
			distance = 0f;
		}
		// Unlisted distance types give 0; every result is returned as an absolute value.
		return Mathf.Abs(distance);
	}
}
