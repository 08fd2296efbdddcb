/*
 * Turns timestamped model-state snapshots into smoothly changing values each frame. Incoming
 * messages go into a VNetDynamicTimeBuffer, and GetLastData advances that buffer and returns the
 * snapshot it currently selects. UpdateTime takes a snapshot, moves the previous target into the
 * "current" slots and copies the new one into the "future" slots. Interpolate blends current
 * toward future by the real time elapsed over the gap between the two snapshot timestamps, then
 * eases the public Parameters, Opacities, Position, Rotation and per-item dictionaries toward that
 * blend. Interpolate does nothing until UpdateTime has accepted two snapshots of the same shape.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ModelDataTimeInterpolate
{
	public float LastReceivedTimestamp = -1f;
	/// <summary>
	/// Timestamp of the newest snapshot accepted by UpdateTime. It starts at -1 so the first
	/// snapshot is always taken.
	/// </summary>
	private float currentT = -1f;
	private float interpolateT;
	private float updateT;
	private float lastT;
	/// <summary>
	/// Upper bound on the interpolation fraction. At 1 the output holds at the future values once
	/// the gap has elapsed instead of extrapolating past them.
	/// </summary>
	public float clamp = 1f;
	private float interpolationValue;
	/// <summary>
	/// Counts snapshots accepted since the last reset, capped at 2. Both the current and future
	/// slots are filled only once it reaches 2.
	/// </summary>
	private int gotData;

	/// <summary>
	/// Each value comes in three forms: current_ is the previous snapshot, future_ is the newest
	/// one, and the public field is the smoothed output.
	/// </summary>
	private float[] current_Parameters = null;
    private float[] future_Parameters = null;
    public float[] Parameters = null;
    private float[] current_Opacities = null;
    private float[] future_Opacities = null;
    public float[] Opacities = null;
	private Vector3 current_Position = Vector3.zero;
	private Vector3 future_Position = Vector3.zero;
	public Vector3 Position = Vector3.zero;


    public string ModelID = string.Empty;


    private VNetDynamicTimeBuffer buffer = new VNetDynamicTimeBuffer();

	private Quaternion current_Rotation = Quaternion.identity;
	private Quaternion future_Rotation = Quaternion.identity;
	public Quaternion Rotation = Quaternion.identity;

	private Dictionary<int, float[]> current_Parameters_Live2DItems = new Dictionary<int, float[]>();
	private Dictionary<int, float[]> future_Parameters_Live2DItems = new Dictionary<int, float[]>();
	public Dictionary<int, float[]> Parameters_Live2DItems = new Dictionary<int, float[]>();

	private Dictionary<int, float[]> current_Opacities_Live2DItems = new Dictionary<int, float[]>();
	private Dictionary<int, float[]> future_Opacities_Live2DItems = new Dictionary<int, float[]>();
	public Dictionary<int, float[]> Opacities_Live2DItems = new Dictionary<int, float[]>();

	/// <summary>
	/// Shared result for unknown items. A false first element means there is no data.
	/// </summary>
	private static readonly System.Tuple<bool, float[], float[]> INVALID_LIVE2D_ITEM_VALS = new System.Tuple<bool, float[], float[]>(false, null, null);

	/// <summary>
	/// Item IDs seen in the last snapshot that carried an item list. Interpolate compares them with
	/// itemIDsSentThisFrame to find items that disappeared.
	/// </summary>
	private List<int> previousItemIDs = new List<int>();
	private List<int> itemIDsSentThisFrame = new List<int>();

	public void ReceivedData(MessageHandler_ModelData.VNetModelStateData receivedModelStateDataMessage)
	{
		buffer.ReceivedData(receivedModelStateDataMessage);
	}


	public MessageHandler_ModelData.VNetModelStateData GetLastData()
	{
		buffer.Update();
		return buffer.GetActiveData();
	}

	public void UpdateTime(MessageHandler_ModelData.VNetModelStateData newData)
	{
		// The buffer can return the same snapshot on several frames. Skipping it keeps lastT
		// different from currentT and stops future values being shifted into current twice.
		if(this.currentT == newData.Timestamp)
		{
			return;
		}

		int paramsLength = newData.Parameters.Length;
		int opacitiesLength = newData.Opacities.Length;
		// A change in array sizes, such as a different model, reallocates everything and resets
		// gotData. Interpolation then waits for two snapshots of the new shape.
		if (this.Parameters == null || this.Opacities == null || paramsLength != this.Parameters.Length || opacitiesLength != this.Opacities.Length)
		{
			current_Parameters = new float[paramsLength];
			future_Parameters = new float[paramsLength];
			Parameters = new float[paramsLength];

			current_Opacities = new float[opacitiesLength];
			future_Opacities = new float[opacitiesLength];
			Opacities = new float[opacitiesLength];

			current_Position = Vector3.zero;
			future_Position = Vector3.zero;
			Position = Vector3.zero;

			current_Rotation = Quaternion.identity;
			future_Rotation = Quaternion.identity;
			Rotation = Quaternion.identity;

			this.gotData = 0;
		}
		// Local arrival time of this snapshot. Interpolate measures elapsed time from it.
		updateT = Time.time;
		lastT = currentT;
		currentT = newData.Timestamp;

		if (this.gotData < 2)
		{
			this.gotData++;
		}

		this.ModelID = newData.ModelID;

		// When the snapshot has no item list, the previous list of IDs is kept, so no items are
		// removed.
		if (newData.Live2DItems != null)
		{
			this.itemIDsSentThisFrame.Clear();
			foreach (var item in newData.Live2DItems)
			{
				this.itemIDsSentThisFrame.Add(item.ItemID);
			}
		}

		swapData(newData);
    }

	public float Interpolate()
	{
		interpolateT = Time.time;

		// On the same frame as an update, or before two snapshots exist, it returns 0 and leaves
		// the outputs untouched.
		if (interpolateT == updateT || gotData < 2)
		{
			return 0f;
		}

		// Example: snapshots at 10.00 and 10.05 give a gap of 0.05. After 0.02 s the fraction is
		// 0.4; after 0.08 s it is 1.6, which is clamped to 1.
		interpolationValue = Mathf.Min((interpolateT - updateT) / (float)(currentT - lastT), clamp);
		InterpolateCurrentValues();
		return interpolationValue;
	}

	private void swapData(MessageHandler_ModelData.VNetModelStateData newData)
	{
		// The old future array becomes the current array by reference. Incoming arrays are cloned
		// so the stored values stay apart from the message object.
		current_Parameters = future_Parameters;
		this.future_Parameters = (float[])newData.Parameters.Clone();

		current_Opacities = future_Opacities;
		this.future_Opacities = (float[])newData.Opacities.Clone();

		current_Position = future_Position;
		future_Position = newData.Position;

		current_Rotation = future_Rotation;
		future_Rotation = Quaternion.Euler(0, 0, newData.Rotation); ;

		if (newData.Live2DItems != null)
		foreach (var item in newData.Live2DItems)
		{
			int itemIDZ = item.ItemID;

            float[] curr;
			// An item seen for the first time gets an empty current array. Its length then differs
			// from future, so Interpolate skips it until a second snapshot arrives.
			current_Parameters_Live2DItems[(itemIDZ)] = this.future_Parameters_Live2DItems.TryGetValue(itemIDZ, out curr) ? curr : new float[0];
			future_Parameters_Live2DItems[(itemIDZ)] = (float[])item.Parameters.Clone();
			float[] existingParams;
            // For a known item the output is reset to a copy of the previous target values on each
            // snapshot, so its smoothing restarts from there. A new item gets an empty output
            // array.
            Parameters_Live2DItems[(itemIDZ)] = Parameters_Live2DItems.TryGetValue(itemIDZ, out existingParams) ? (float[])curr.Clone() : new float[0];

            float[] currOpacs;
			current_Opacities_Live2DItems[(itemIDZ)] = this.future_Opacities_Live2DItems.TryGetValue(itemIDZ, out currOpacs) ? currOpacs : new float[0];
			future_Opacities_Live2DItems[(itemIDZ)] = (float[])item.Opacities.Clone();
            float[] existingOpacities;
            Opacities_Live2DItems[(itemIDZ)] = Opacities_Live2DItems.TryGetValue(itemIDZ, out existingOpacities) ? (float[])currOpacs.Clone() : new float[0];
        }
	}

	private void InterpolateCurrentValues()
	{
		// Exponential smoothing: each call sets output = 0.8 × blended target + 0.2 × previous
		// output. Example: previous output 0 and target 1 give 0.8, then 0.96 on the next call.
		float smoothFactor = 0.8f;
		float totalFactor = 1 - smoothFactor;

		for (int i = 0; i < current_Parameters.Length; i++)
		{
			float val = current_Parameters[i];
			// Values above the threshold carry the offset the sender adds to mark them as not
			// smoothed. A marked current value snaps to current minus the offset (10000.5 becomes
			// 0.5). A marked future value alone holds the current value as it is.
			bool futureParamExcluded = future_Parameters[i] > VNet.INTERPOLATE_EXCLUDE_VALUE_THRESHOLD;
			bool currParamExcluded = val > VNet.INTERPOLATE_EXCLUDE_VALUE_THRESHOLD;
			if ((currParamExcluded && futureParamExcluded) || currParamExcluded)
			{
				this.Parameters[i] = current_Parameters[i] - VNet.INTERPOLATE_EXCLUDE_ADD_VALUE;
			}
			else if(futureParamExcluded)
			{
				this.Parameters[i] = current_Parameters[i];
			}
			else
			{
				this.Parameters[i] = Mathf.Lerp(current_Parameters[i], future_Parameters[i], interpolationValue) * smoothFactor + (Parameters[i] * totalFactor);
			}
		}

        for (int i = 0; i < current_Opacities.Length; i++)
        {
            this.Opacities[i] = Mathf.Lerp(current_Opacities[i], future_Opacities[i], interpolationValue) * smoothFactor + (Opacities[i] * totalFactor);
        }

		Position = Vector3.Lerp(current_Position, future_Position, interpolationValue) * smoothFactor + Position * totalFactor;
		// Rotation is updated only when IsValid accepts the future rotation. The outer Lerp moves
		// 80% toward the blended target and keeps 20% of the previous rotation.
		if(future_Rotation.IsValid())
		{
			Rotation = Quaternion.Lerp( Quaternion.Lerp(current_Rotation, future_Rotation, (interpolationValue)), Rotation, totalFactor);
		}


		//iterate items before interpolation so that we can remove temporary items that should no longer exist
		List<int> removedItems = previousItemIDs.Except(this.itemIDsSentThisFrame).ToList();
		// Removed items are those present in the previous ID list but missing from this one. Their
		// entries are removed from all six dictionaries.
		if(removedItems != null && removedItems.Count > 0)
		{
			foreach(int itemIDToRemove in removedItems)
			{
				current_Opacities_Live2DItems.Remove(itemIDToRemove);
				future_Opacities_Live2DItems.Remove(itemIDToRemove);
				Opacities_Live2DItems.Remove(itemIDToRemove);
                current_Parameters_Live2DItems.Remove(itemIDToRemove);
                future_Parameters_Live2DItems.Remove(itemIDToRemove);
                Parameters_Live2DItems.Remove(itemIDToRemove);
            }
        }

        // Copies the list, so later Clear calls on itemIDsSentThisFrame leave this one intact.
        this.previousItemIDs = this.itemIDsSentThisFrame.ToList();

		// Looks up each key in all six dictionaries, so they must share the same key set, which
		// swapData and the removal step maintain. The length check covers only the parameter
		// arrays.
		foreach (int itemID in this.current_Parameters_Live2DItems.Keys)
		{
			float[] currParams = this.current_Opacities_Live2DItems[itemID];
			float[] futureParams = this.future_Opacities_Live2DItems[itemID];
			float[] interpolatedParams = Opacities_Live2DItems[itemID];

			float[] currVals = this.current_Parameters_Live2DItems[itemID];
			float[] futureVals = this.future_Parameters_Live2DItems[itemID];
			float[] interpolatedVals = Parameters_Live2DItems[itemID];

			if(currVals.Length != futureVals.Length || futureVals.Length != interpolatedVals.Length)
			{
				continue;
			}
			
			for (int i = 0; i < currVals.Length; i++)
			{
				interpolatedVals[i] = Mathf.Lerp(currVals[i], futureVals[i], interpolationValue) * smoothFactor + interpolatedVals[i] * totalFactor;
			}

			for (int i = 0; i < currParams.Length; i++)
			{
				interpolatedParams[i] = Mathf.Lerp(currParams[i], futureParams[i], interpolationValue) * smoothFactor + interpolatedParams[i] * totalFactor;
			}
		}
    }

	/// <summary>
	/// The returned arrays are the live output arrays, which later Interpolate calls change in
	/// place.
	/// </summary>
	public System.Tuple<bool, float[], float[]> GetLive2DItemData(int itemID)
	{
		float[] Parameters = null;

        if(this.Parameters_Live2DItems == null || this.Opacities_Live2DItems == null)
		{
			return INVALID_LIVE2D_ITEM_VALS;
		}

        float[] Opacities = null;

        if (Parameters_Live2DItems.TryGetValue(itemID, out Parameters) && 
			Opacities_Live2DItems.TryGetValue(itemID, out Opacities))
		{
			return new System.Tuple<bool, float[], float[]>(true, Parameters, Opacities);
		}
		else
		{
			return INVALID_LIVE2D_ITEM_VALS;
		}
    }

	public float GetDataTimestamp()
	{
		return currentT;
	}
}
