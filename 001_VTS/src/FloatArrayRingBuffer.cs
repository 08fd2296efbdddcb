/*
 * Fixed-capacity queue of preallocated float arrays: TryWrite copies a block into the next free
 * slot and TryRead hands out the oldest filled slot, with count tracking how many slots hold
 * unread data. Nothing is allocated after construction.
 */
using System;
using System.Threading;
using UnityEngine;

[Serializable]
public class FloatArrayRingBuffer
{
    private readonly float[][] buffers;
    private readonly int bufferSize;
    private readonly int capacity;

    private volatile int writeIndex;
    private volatile int readIndex;
    private int count;

    public FloatArrayRingBuffer(int numberOfBufferEntries, int floatsPerBufferEntry)
    {
        capacity = numberOfBufferEntries;
        bufferSize = floatsPerBufferEntry;
        buffers = new float[numberOfBufferEntries][];
        for (int i = 0; i < numberOfBufferEntries; i++)
        {
            buffers[i] = new float[floatsPerBufferEntry];
        }
    }

    /// <summary>
    /// required it to be the same size as the bufferSize!
    /// </summary>
    public bool TryWrite(float[] source, float optionalMultiplier = 1f)
    {
        // When every slot is full the new block is dropped instead of overwriting unread data.
        if (count >= capacity)
        {
            return false;
        }

        float[] buffer = buffers[writeIndex];
        // A multiplier of 0.9999 or more copies the samples unchanged; below that each sample is
        // scaled, so 0.5 halves every value.
        if(optionalMultiplier >= 0.9999f)
            Array.Copy(source, buffer, source.Length);
        else
        {
            for(int i = 0; i < source.Length; i++)
            {
                buffer[i] = source[i] * optionalMultiplier;
            }
        }
        writeIndex = (writeIndex + 1) % capacity;
        Interlocked.Increment(ref count);
        return true;
    }

    public bool TryRead(out float[] buffer)
    {
        if (count <= 0)
        {
            buffer = null;
            return false;
        }

        // The returned array is the slot itself, not a copy, so its contents are replaced once the
        // writer wraps around to this slot.
        buffer = buffers[readIndex];
        readIndex = (readIndex + 1) % capacity;
        Interlocked.Decrement(ref count);
        return true;
    }

    public void Clear()
    {
        writeIndex = 0;
        readIndex = 0;
        count = 0;
    }

    public int GetCount()
    {
        return count;
    }
}
