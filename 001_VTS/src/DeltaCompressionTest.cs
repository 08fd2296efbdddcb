/*
 * Editor-only experiment that measures how compactly a model's part opacities could be sent. Each
 * frame while run is set, it packs the current and previous opacity arrays into bytes and builds a
 * Fossil delta between them. It checks that applying the delta restores the data, and logs the
 * full, changed-only, deflate-compressed and delta sizes. ModelLoaded switches the model and makes
 * the next frame rebuild both arrays.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Live2D.Cubism.Core;
using UnityEngine;
using Buffer = System.Buffer;
using Debug = UnityEngine.Debug;

public class DeltaCompressionTest : MonoBehaviour
{
    public VTubeStudioModel vtsModel;
    public bool run; // If true, will run each frame.
    public float[] currentValuesFull;
    public float[] lastValuesFull;


    /// <summary>
    /// While true, the next Update sizes both arrays to the model's part count and fills them with
    /// identical opacities.
    /// </summary>
    private bool firstVal = true;
    private void Awake()
    {
        run = false;
    }

    // Update is called once per frame
    private void Update()
    {
        // Does nothing outside the Unity editor, even with run set.
        if (!run || !Application.isEditor)
            return;
        
        if (vtsModel != null)
        {
            CubismPart[] vals = vtsModel.Live2DModel.Parts;
            int length = vals.Length;

            if (firstVal)
            {
                firstVal = false;

                currentValuesFull = new float[length];
                lastValuesFull = new float[length];

                // Fill value arrays.
                for (int i = 0; i < length; i++)
                {
                    currentValuesFull[i] = vals[i].Opacity;
                    lastValuesFull[i] = currentValuesFull[i];
                }
            }

            // Each float becomes 4 bytes, so a model with 50 parts gives 200-byte arrays.
            var byteArr = new byte[currentValuesFull.Length * sizeof(float)];
            Buffer.BlockCopy(currentValuesFull, 0, byteArr, 0, byteArr.Length);
            
            byte[] oldArrByte = new byte[lastValuesFull.Length * sizeof(float)];
            Buffer.BlockCopy(lastValuesFull, 0, oldArrByte, 0, oldArrByte.Length);

            // The delta is built before this frame's opacities are read, so it compares the arrays
            // as the previous frame left them.
            byte[] deltaByteArr = Fossil.Delta.Create(oldArrByte, byteArr);
            
            byte[] reconstructedByteArr = Fossil.Delta.Apply(oldArrByte, deltaByteArr);

            // Verify the reconstructed array matches the original
            if (byteArr.Length != reconstructedByteArr.Length)
            {
                Debug.LogError("Array length mismatch.");
            }
            else
            {
                bool isMatch = true;
                for (var i = 0; i < byteArr.Length; i++)
                {
                    if (byteArr[i] != reconstructedByteArr[i])
                    {
                        Debug.LogError(i + " " + byteArr[i] + " " + reconstructedByteArr[i]);
                        isMatch = false;
                    }
                }
                if (!isMatch)
                {
                    Debug.LogError("Array content mismatch.");
                }
            }
            
            // Modify current params.
            for (int i = 0; i < length; i++)
            {
                currentValuesFull[i] = vals[i].Opacity;
            }
            
            int changedModelParams = 0;
            var reconstructedNewArray = new List<float>();
            for (var i = 0; i < length; i++)
            {
                // A value counts as changed when it differs from the last value by more than about
                // 0.0001; only then is the last value updated.
                var isChanged = !currentValuesFull[i].FloatEquals(lastValuesFull[i], 0.0001f);
                if (isChanged) 
                {
                    lastValuesFull[i] = currentValuesFull[i]; // Update last values.
                    // Holds only the changed values, without their positions.
                    reconstructedNewArray.Add(currentValuesFull[i]);
                    changedModelParams++;
                }
            }
            
            byte[] currentByteFull = new byte[currentValuesFull.Length * 4];
            Buffer.BlockCopy(currentValuesFull, 0, currentByteFull, 0, currentByteFull.Length);

            byte[] reconstructedNewByteArr = new byte[reconstructedNewArray.Count * 4];
            Buffer.BlockCopy(reconstructedNewArray.ToArray(), 0, reconstructedNewByteArr, 0, reconstructedNewByteArr.Length);
            
            var compressMainFull = Compress(currentByteFull);
            var compressMainPartial = Compress(reconstructedNewByteArr);

            Debug.Log($"Model Params: total:{currentByteFull.Length}  compressed:{compressMainFull.Length}  " +
                      $"changed:{reconstructedNewByteArr.Length}  changed_compressed:{compressMainPartial.Length}  delta:{deltaByteArr.Length}");
        }
    }

    /// <summary>
    /// Raw deflate with optimal level. ToArray is read after the using block, because disposing the
    /// DeflateStream writes its final compressed bytes; MemoryStream.ToArray still works after the
    /// stream is closed.
    /// </summary>
    public static byte[] Compress(byte[] data)
    {
        MemoryStream output = new MemoryStream();
        using (DeflateStream dstream = new DeflateStream(output, CompressionLevel.Optimal))
        {
            dstream.Write(data, 0, data.Length);
        }

        return output.ToArray();
    }

    /// <summary>
    /// Reverses Compress by inflating the whole input into a new byte array.
    /// </summary>
    public static byte[] Decompress(byte[] data)
    {
        MemoryStream input = new MemoryStream(data);
        MemoryStream output = new MemoryStream();
        using (DeflateStream dstream = new DeflateStream(input, CompressionMode.Decompress))
        {
            dstream.CopyTo(output);
        }

        return output.ToArray();
    }


    public void ModelLoaded(VTubeStudioModel vtsModel)
    {
        this.vtsModel = vtsModel;
        // Resets firstVal so the next frame resizes the arrays to the new model's part count.
        firstVal = true;
    }
}
