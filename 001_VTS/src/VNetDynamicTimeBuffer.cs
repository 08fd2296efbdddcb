/*
 * Jitter buffer that holds timestamped snapshots from one sender and plays them back with a lag.
 * ReceivedData adds each new snapshot to a sorted list, and playback starts at the oldest
 * timestamp once the list spans more than the target distance. Each Update advances a playback
 * clock by frame time scaled by a catch-up multiplier. It drops snapshots already passed, makes
 * the first one at or after the clock the active data, and adjusts the multiplier so the clock
 * stays about the target distance behind the newest snapshot. Target distances are kept per sender
 * ID in one static table shared by all buffers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class BufferableTimestampedData
{
	public ulong SteamID;
	public int Counter;
	public float Timestamp;
}

public class VNetDynamicTimeBuffer
{
	/// <summary>
	/// Static, so every buffer instance reads and writes the same per-sender table.
	/// </summary>
	private static readonly Dictionary<ulong, float> targetBufferDistances = new Dictionary<ulong, float>();

    private VNetDynamicBufferDirection lastDirection = VNetDynamicBufferDirection.Down;
	private ulong dataOwner = 0;
	private float targetBufferDistance = VNet.BUFFER_DEFAULT_SECONDS;
	private float lastReceivedTimestamp = -1;
	private float currentTimestamp = -1;
	private float newestAccessedTimestamp = -1;
	private float catchupMultiplier = 1;
	private long frameCounter = 0;
	private List<BufferableTimestampedData> allReceivedData = new List<BufferableTimestampedData>();
	private List<BufferableTimestampedData> oldDataToRemove = new List<BufferableTimestampedData>();
	private MessageHandler_ModelData.VNetModelStateData activeData = null;
	private BufferableTimestampedData lastReceivedData = null;

	public void ReceivedData(BufferableTimestampedData data)
	{
		// The owner is taken from the first non-null snapshot and never changes afterward.
		if(dataOwner == 0 && data != null)
		{
			dataOwner = data.SteamID;
		}

		if (VNetDynamicTimeBuffer.Config.RejectIfOldData && data.Timestamp <= lastReceivedTimestamp)
		{
			return;
		}

		// Snapshots at or before the one playback last selected would already be behind the clock,
		// so they are dropped.
		if (data.Timestamp <= newestAccessedTimestamp)
		{
			return;
		}

		this.lastReceivedData = data;
		lastReceivedTimestamp = data.Timestamp;
        processData(data);
	}

	private void processData(BufferableTimestampedData data)
	{
		allReceivedData.Add(data);

		// Sorting on each insert keeps the list in timestamp order. Update relies on that to find
		// the first snapshot not yet passed.
		allReceivedData.Sort(delegate (BufferableTimestampedData x, BufferableTimestampedData y)
		{
			return x.Timestamp.CompareTo(y.Timestamp);
		});
		float localTargetBufferDistance = this.targetBufferDistance;


		float minTimestamp = float.MaxValue;
		float maxTimestamp = float.MinValue;

		foreach (var receivedData in allReceivedData)
		{
			float timestamp = receivedData.Timestamp;
			if (timestamp < minTimestamp)
			{
				minTimestamp = timestamp;
			}
			if (timestamp > maxTimestamp)
			{
				maxTimestamp = timestamp;
			}
		}

		// Playback starts only once. Example with a target of 0.05: snapshots at 1.00, 1.02 and
		// 1.04 span 0.04, so it waits; when 1.06 arrives the span is 0.06 and the clock starts at
		// 1.00.
		if (((maxTimestamp - minTimestamp) > localTargetBufferDistance) && currentTimestamp < 0)
		{
			currentTimestamp = minTimestamp;
        }
	}

	public void Update()
	{
		// Also true on frame 0, so the per-sender target is read on the first Update.
		if(dataOwner > 0 && frameCounter % (VNet.ITEM_DRAG_ABOVE_PARTICIPANTS_CHECK_EVERY_X_FRAMES + 10) == 0)
        {
            targetBufferDistance = GetTargetBufferDistance(dataOwner);//no need to update every frame; Let's conserve processing power.
        }

        frameCounter++;

		if (currentTimestamp < 0)
        {
            return;
        }


		currentTimestamp += Time.deltaTime * catchupMultiplier;

		BufferableTimestampedData closestData = null;
		oldDataToRemove.Clear();
		foreach(BufferableTimestampedData data in allReceivedData)
		{
            // Selects the first snapshot at or after the clock. Every earlier one is marked for
            // removal.
            if (currentTimestamp <= data.Timestamp)
			{
                closestData = data;
				break;
			}
			oldDataToRemove.Add(data);
		}
		BufferableTimestampedData mostRecentData = allReceivedData[allReceivedData.Count - 1];

        // When the clock has passed every snapshot, the newest one is held.
        if (closestData == null)
		{
			closestData = mostRecentData;
		}
		var distanceFromHeadSeconds = mostRecentData.Timestamp - currentTimestamp;
		var distanceFromHeadCounter = mostRecentData.Counter - closestData.Counter;

        // Keeps the chosen snapshot even when the clock has passed all snapshots, so the list
        // never becomes empty once playback has started.
        oldDataToRemove.Remove(closestData);

		foreach (BufferableTimestampedData oldData in oldDataToRemove)
		{
			allReceivedData.Remove(oldData);
		}
		oldDataToRemove.Clear();

		Config.DebugTotalBufferSize = allReceivedData.Count;
		Config.DebugHeadPosition = distanceFromHeadCounter;


        // Each frame the clock is behind by more than the target, the multiplier grows by 1%;
        // otherwise it shrinks by 1%. It resets to 1 when the direction changes. Ten frames in a
        // row behind give about 1.105.
        if (distanceFromHeadSeconds > targetBufferDistance)
		{
			if(this.lastDirection == VNetDynamicBufferDirection.Down)
			{
				this.catchupMultiplier = 1.0f;
			}
			catchupMultiplier *= 1.01f;
            this.lastDirection = VNetDynamicBufferDirection.Up;
		}
		else
		{
            if (this.lastDirection == VNetDynamicBufferDirection.Up)
            {
                this.catchupMultiplier = 1.0f;
            }
            catchupMultiplier /= 1.01f;
            this.lastDirection = VNetDynamicBufferDirection.Down;
        }

		// From now on ReceivedData rejects anything not newer than this snapshot.
		this.newestAccessedTimestamp = closestData.Timestamp;
        if(Config.ApplyLastReceivedRawData)
		{
			closestData = this.lastReceivedData;
        }

		this.applyData((MessageHandler_ModelData.VNetModelStateData)closestData);
    }

	private void applyData(MessageHandler_ModelData.VNetModelStateData data)
	{
        this.activeData = data;
	}

	public static void SetTargetBufferDistance(ulong steamID, float valueSeconds)
	{
        if (steamID == 0)//careful! Should always have a valid steamID!
		{
			return;
		}

		// IDs of 0 are ignored and the value is clamped to 0.01–0.99 seconds. A buffer picks up
		// the new value at its next periodic refresh.
		float value = MathExtensions.ClampBetween(valueSeconds, 0.01f, 0.99f);
        if (targetBufferDistances.ContainsKey(steamID))
        {
            targetBufferDistances[steamID] = value;
        }
		else
		{
			targetBufferDistances.Add(steamID, value);
		}
	}

    public static float GetTargetBufferDistance(ulong steamID)
    {
        float steamIDBufferDistance;

        if (targetBufferDistances.TryGetValue(steamID, out steamIDBufferDistance))
        {
            return steamIDBufferDistance;
        }

		return VNet.BUFFER_DEFAULT_SECONDS;
    }

	public MessageHandler_ModelData.VNetModelStateData GetActiveData()
	{
		return this.activeData;
	}

	/// <summary>
	/// Private switches for the buffer. With RejectIfOldData off, out-of-order snapshots are still
	/// inserted in sorted position as long as they are newer than the playback position.
	/// </summary>
	private static class Config
	{
		public static bool RejectIfOldData = false;
		public static bool ApplyLastReceivedRawData = false;
		public static int DebugTotalBufferSize = 0;
		public static int DebugHeadPosition = 0;
	}
}
