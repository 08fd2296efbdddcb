/*
 * Captures a Live2D model's parameter values and part opacities each time GetCurrentData is
 * called. It packs each set as raw 32-bit float bytes and deflate-compresses the two sets
 * separately. Parameters excluded from smoothing, or reported by the animation mixer as just
 * wrapped, get VNet.INTERPOLATE_EXCLUDE_ADD_VALUE added so the receiver snaps them instead of
 * blending. DecompressToFloats reverses the packing. Initialize must be called with a model before
 * data is produced. On non-desktop platforms Start disables the component and Initialize does
 * nothing. In the editor, TestApply together with Update writes decoded values back onto the local
 * model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Live2D.Cubism.Core;
using UnityEngine;

public class ModelParameterDataCompressor: MonoBehaviour
{
	const float DEFAULT_PERCENT_THRESHOLD = 0.1f;
	public struct CompressedModelAnimationData
	{
		public int paramCount;
		public int opacityCount;
		public byte[] paramBytes;
        public byte[] opacityBytes;
	}
	private VTubeStudioModel vtsModel;
	private CubismModel live2DModel;
	private bool firstVal = true;

	/// <summary>
	/// These stay at -1 until Initialize runs, and are 0 when the model has no parameters or parts.
	/// </summary>
	[NonSerialized] private int numParams = -1;
	[NonSerialized] private int numOpacities = -1;

	private float[] currentValuesFull;
	private byte[] byteCurrentValues;

	private float[] currentValuesFullOpacity;
	private byte[] byteCurrentValuesOpacity;

	private float[] lastValuesFull;
	private byte[] byteLastValues;

	/// <summary>
	/// Size figures shown in the inspector. getDataToSend sets only the raw and raw-compressed
	/// sizes.
	/// </summary>
	[SerializeField] private int byteRawSize;
	[SerializeField] private int byteDeltaSize;
	[SerializeField] private int byteDeltaCompressedSize;
	[SerializeField] private int byteRawCompressedSize;

	private Dictionary<string, WrapDirection> paramWrapsIdle = new Dictionary<string, WrapDirection>();

	[Range(0f, 100f)]
	[SerializeField]
	private float changeThresholdPercent;

	public bool applyForTesting = false;
	private float[] receivedParams;

	private void Start()
	{
		applyForTesting = false;

		changeThresholdPercent = DEFAULT_PERCENT_THRESHOLD;

		if (!PlatformHelper.IsDesktop)
		{
			vtsModel = null;
			live2DModel = null;
			this.enabled = false;
		}
	}

	public void Initialize(VTubeStudioModel model)
	{
		if (PlatformHelper.IsDesktop)
		{
			vtsModel = model;
			live2DModel = model.Live2DModel;
			numParams = live2DModel != null && live2DModel.Parameters != null ? live2DModel.Parameters.Length : 0;
			numOpacities = live2DModel != null && live2DModel.Parts != null ? live2DModel.Parts.Length : 0;
		}
	}
	
	private void Update()
	{
		// Runs in the editor only. Received values are written to parameters by index; extra
		// received values are ignored and extra parameters keep their values.
		if (receivedParams != null && Application.isEditor)
		{
			CubismParameter[] parameters = live2DModel.Parameters;

			int paramCount = parameters.Length;
			for (int i = 0; i < paramCount; i++)
			{
				if (i < receivedParams.Length)
				{
					float val = receivedParams[i];
					parameters[i].Value = val;
				}
			}
		}
	}

	public void TestApply(byte[] cd)
	{
		if (cd != null && live2DModel != null)
		{
			cd = deflateDecompress(cd);
			// The decompressed bytes become float values, 4 bytes each.
			receivedParams = new float[cd.Length / 4];
			Buffer.BlockCopy(cd, 0, receivedParams, 0, cd.Length);
		}
	}

	CompressedModelAnimationData? getDataToSend()
	{
		if (vtsModel == null || live2DModel == null)
		{
			return null;
		}

		CubismParameter[] parameters = live2DModel.Parameters;
        CubismPart[] parts = live2DModel.Parts;

		int paramCount = parameters.Length;
        int opacityCount = parts.Length;
		// The buffers are sized once, from the counts at the first call.
		if (firstVal)
		{
			firstVal = false;
			currentValuesFull = new float[paramCount];
			byteCurrentValues = new byte[currentValuesFull.Length * 4];

			currentValuesFullOpacity = new float[opacityCount];
			byteCurrentValuesOpacity = new byte[currentValuesFullOpacity.Length * 4];
		}

        if (vtsModel.AnimationMixer != null)
        {
            vtsModel.AnimationMixer.GetAndClearPendingWraps(ref paramWrapsIdle);
        }
		for (int i = 0; i < paramCount; i++)
		{
			CubismParameter p = parameters[i];
			
			// The Count check skips the Contains lookup when no parameters are excluded.
			bool isExcludedFromSmoothing =  vtsModel.ModelJSON.ParameterCustomization.ParametersExcludedFromVNetSmoothing.Count > 0 &&
											vtsModel.ModelJSON.ParameterCustomization.ParametersExcludedFromVNetSmoothing.Contains(p.Id);
			currentValuesFull[i] = p.Value + (isExcludedFromSmoothing ? VNet.INTERPOLATE_EXCLUDE_ADD_VALUE : 0);

			WrapDirection wd;
			// A parameter that just wrapped also gets the offset, so the receiver jumps to the new
			// value instead of blending across its whole range.
			if(!isExcludedFromSmoothing &&
				paramWrapsIdle.TryGetValue(p.Id, out wd) && (wd != WrapDirection.None) )
			{
				currentValuesFull[i] = p.Value + VNet.INTERPOLATE_EXCLUDE_ADD_VALUE; //exclude from smoothing if just wrapped.
			}
		}

        for (int i = 0; i < opacityCount; i++)
        {
            CubismPart p = parts[i];
            currentValuesFullOpacity[i] = p.Opacity;
        }

        // BlockCopy copies the floats' raw bytes in machine byte order. DecompressToFloats reads
        // them back the same way.
        Buffer.BlockCopy(currentValuesFull, 0, byteCurrentValues, 0, byteCurrentValues.Length);

		Buffer.BlockCopy(currentValuesFullOpacity, 0, byteCurrentValuesOpacity, 0, byteCurrentValuesOpacity.Length);

		// The full current values are compressed here, not a difference from earlier values.
		byte[] compressedArrayDelta = deflateCompress(byteCurrentValues);
		byte[] compressedArransdaDeltaOpacity = deflateCompress(byteCurrentValuesOpacity);

		this.byteRawSize = byteCurrentValues.Length;
		this.byteRawCompressedSize = compressedArrayDelta.Length;

		return new CompressedModelAnimationData { paramCount = paramCount, opacityCount = opacityCount, paramBytes = compressedArrayDelta, opacityBytes = compressedArransdaDeltaOpacity };
	}


	public static float[] DecompressToFloats(byte[] data)
	{
		// Null or empty input returns an empty array without trying to decompress.
		if(data == null || data.Length == 0)
		{
			return new float[0];
		}
		byte[] dcb = deflateDecompress(data);
		float[] floats = new float[dcb.Length / 4];
		Buffer.BlockCopy(dcb, 0, floats, 0, dcb.Length);
		return floats;
	}

	private static byte[] deflateCompress(byte[] data)
	{
		MemoryStream outputStream = new MemoryStream();
		// Disposing the DeflateStream writes the final compressed block, so ToArray must come
		// after the using block.
		using (DeflateStream ds = new DeflateStream(outputStream, CompressionLevel.Optimal))
		{
			ds.Write(data, 0, data.Length);
		}
		return outputStream.ToArray();
	}

	public static byte[] deflateDecompress(byte[] data)
	{
		MemoryStream ms = new MemoryStream(data);
		MemoryStream outputStream = new MemoryStream();
		using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Decompress))
		{
			ds.CopyTo(outputStream);
		}
		return outputStream.ToArray();
	}

	public CompressedModelAnimationData? GetCurrentData()
	{
		return getDataToSend();
	}

	public int GetNumParams()
	{
		return numParams;
    }
    public int GetNumOpacities()
    {
        return numOpacities;
    }
}
