using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A class that handles the conversion from WebP files to PNG for usage within VTubeStudio.
/// 
/// Static WebP files are converted to a single PNG file, animated WebP files are converted to a folder of PNG frames.
/// Conversion either happens into a temporary folder or in place within the items folder, deleting the original file.
/// </summary>
public class WebpConvert : SingletonMonoBehaviour<WebpConvert>
{
	private const string LOG_TAG = "[WebpConverter]";
	private const string WEBP_EXT = "webp";
	private const string TEMP_CONVERSION_FOLDER_NAME = "TempWebpConversionFiles";

	public void Awake()
	{
		InitializeSingleton(this);
	}

	public void Start()
	{
		//clean up any temporary conversion scraps
		DeleteTempConversionFiles();
	}

	/// <summary>
	/// Given a disk path, determine whether further work processing should be undertaken in order to better deal with that WebP file.
	/// </summary>
	/// <param name="filePath">The absolute path to a file.</param>
	/// <param name="convertInPlaceAndDeleteOriginal">Write the result into the items folder and delete the original file instead of using the temporary folder.</param>
	/// <returns>A <see cref="WebpConversionResult" /> description.</returns>
	public WebpConversionResult CheckAndConvertWebp(string filePath, bool convertInPlaceAndDeleteOriginal)
	{
		WebpConversionResult ret = new WebpConversionResult();

		//(0) Bail if this file isn't even a WebP file.
		if(filePath == null ||
			filePath.IsNullOrEmptyOrWhitespace() ||
			filePath.Length < 1 ||
			!filePath.EndsWith("." + WEBP_EXT, System.StringComparison.OrdinalIgnoreCase))
		{
			ret.Result = WebpConversionState.NotAWebp;
			return ret;
		}

		//(1) Identify sub-classification.		
		string baseFolderPath = IOHelper.GetItemFolderPath();
		// The output is named after the source file without its extension.
		string fileNameFinal = Path.GetFileNameWithoutExtension(filePath);
		
		if(convertInPlaceAndDeleteOriginal)
		{
			Debug.Log(LOG_TAG + " Detected WebP file in regular items folder. Converting.");
		}

		Debug.Log(LOG_TAG + " Converting WebP file \"" + fileNameFinal + "." + WEBP_EXT + "\" to PNG.");

		byte[] raw;
		bool animated;
		Texture2D webpTexture = null;
		List<(Texture2D tex, int delay)> webpTextures = new List<(Texture2D tex, int delay)>();

		try
		{
			raw = IOHelper.ReadRawFile(filePath);

			if(raw != null)
			{
				animated = WebpImporter.isAnimationWebp(raw);
			}
			else
			{
				animated = false;
				raw = null;
			}
		}
		catch
		{
			// A read exception is treated the same as a null read, so both end in ConvertedFailed.
			animated = false;
			raw = null;
		}

		if(raw == null)
		{
			Debug.LogError(LOG_TAG + " Failed to read WebP file.");
			ret.Result = WebpConversionState.ConvertedFailed;
			return ret;
		}

		bool file_was_valid;
		WebP.Error status;

		try
		{
			if(animated)
			{
				webpTextures = WebP.Texture2DExt.LoadTexture2DFromWebP(raw, false);
				file_was_valid = webpTextures != null && webpTextures.Count > 0;
			}
			else
			{
				webpTexture = WebP.Texture2DExt.CreateTexture2DFromWebP(raw, false, true, out status, null, false);
				file_was_valid = status == WebP.Error.Success && webpTexture != null;
			}
		}
		catch
		{
			file_was_valid = false;
		}

		if(file_was_valid == false)
		{
			// Textures that were partly created before a decode failure are destroyed here to
			// avoid leaking them.
			cleanupTextures(webpTexture, webpTextures);
			Debug.LogError(LOG_TAG + " Failed to decode WebP file.");
			ret.Result = WebpConversionState.ConvertedFailed;
			return ret;
		}

		string tempFolder = IOHelper.GetTempFolderPath();
		
		IOHelper.CreateFolderIfItDoesntExist(tempFolder);
		// Both folders are created even for in-place conversion. Start removes the inner one.
		IOHelper.CreateFolderIfItDoesntExist(Path.Combine(tempFolder, TEMP_CONVERSION_FOLDER_NAME));

		if(animated == false)
		{
			byte[] bytesPNG = webpTexture.EncodeToPNG();
			string webpFileName = fileNameFinal + ".png";

			//(logic: default to writing directly over existing item if doing so)
			string outputPath = convertInPlaceAndDeleteOriginal ?
								findFreeFileNameInFolder(baseFolderPath, webpFileName, false) :
								Path.Combine(tempFolder, TEMP_CONVERSION_FOLDER_NAME, webpFileName);
			
			IOHelper.WriteFile(outputPath, bytesPNG);

			ret.Result = WebpConversionState.ConvertedSuccess;
			ret.Path = outputPath;

			Debug.Log(LOG_TAG + " Done converting WebP file \"" + fileNameFinal + "." + WEBP_EXT + "\" to PNG.");

			if(convertInPlaceAndDeleteOriginal)
			{
				// The original is deleted only after the PNG is written, so a failed write
				// exception leaves the source in place.
				IOHelper.DeleteIfExists(filePath);
			}
		}
		else /* animated == true */
		{
			//(0) Folders
			
			//(logic: default to writing directly over existing item folder if doing so)
			string outputPath = convertInPlaceAndDeleteOriginal ?
								findFreeFileNameInFolder(baseFolderPath, fileNameFinal, true) :
								Path.Combine(tempFolder, TEMP_CONVERSION_FOLDER_NAME, fileNameFinal);
			
			IOHelper.CreateFolderIfItDoesntExist(outputPath);

			//(1) Work through each frame, writing each frame out to its own file
			int itemIndex = 0;
			long decodedDelayMsMax = long.MinValue;

			foreach((Texture2D tex, int delay) item in webpTextures)
			{
				//blit the texture
				//REF: https://forum.unity.com/threads/how-to-flip-correct-textures-from-renderer-via-renderer-texture-in-material-property-block-toggled-with-renderer-enabled.850806/
				RenderTexture rt = RenderTexture.GetTemporary(item.tex.width, item.tex.height);
				// The blit uses scale (1,-1) and offset (0,1), which flips the frame vertically
				// before it is read back.
				Graphics.Blit(item.tex, rt, new Vector2(1, -1), new Vector2(0, 1));
				RenderTexture.active = rt;

				// ReadPixels copies from the active render texture set above, overwriting the
				// decoded frame's pixels.
				item.tex.ReadPixels(new Rect(0, 0, item.tex.width, item.tex.height), 0, 0);
				item.tex.Apply();
				RenderTexture.ReleaseTemporary(rt);
				//end of blit

				int itemDelay = item.delay;

				//store delay metadata
				//REF: https://github.com/netpyoung/WebP/issues/43
				if(itemDelay > decodedDelayMsMax)
				{
					decodedDelayMsMax = itemDelay;
				}


				itemIndex++;
				byte[] bytesPNG = item.tex.EncodeToPNG();

				// The 1-based index is zero-padded to 8 digits, so frames sort correctly by name.
				// For example, frame 3 of "cat" becomes "cat_00000003.png".
				string webpFileName = fileNameFinal + "_" + itemIndex.ToString().PadLeft(8, '0') + ".png";
				IOHelper.WriteFile(Path.Combine(outputPath, webpFileName), bytesPNG);
			}

			//CLAMPS
			float restoredTimescale = MathExtensions.ClampBetween(TimeHelper.MillisecondsToSeconds(decodedDelayMsMax), 0.0001f, float.MaxValue);
			float playoutFPS = itemIndex / restoredTimescale;

			ret.Result = WebpConversionState.ConvertedSuccess;
			ret.Path = outputPath;
			ret.FPS = playoutFPS;

			Debug.Log(LOG_TAG + " Done converting animated WebP file \"" + fileNameFinal + "." + WEBP_EXT + "\" to PNG animation folder. " +
						"Converted " + itemIndex + " frame" + StringHelper.Plural(itemIndex) + ".");

			if(convertInPlaceAndDeleteOriginal)
			{
				IOHelper.DeleteIfExists(filePath);
			}
		}

		// Source textures are destroyed on success as well. Only the PNG bytes on disk remain.
		cleanupTextures(webpTexture, webpTextures);
		return ret;
	}

	private void cleanupTextures(Texture2D webpTexture, List<(Texture2D tex, int delay)> webpTextures)
	{
		if(webpTexture != null)
		{
			Destroy(webpTexture);
		}

		if(webpTextures != null && webpTextures.Count > 0)
		{
			foreach((Texture2D tex, int delay) webp in webpTextures)
			{
				if(webp.tex != null)
				{
					Destroy(webp.tex);
				}
			}
		}
	}

	/// <summary>
	/// Removes the temporary conversion folder if it exists.
	/// 
	/// Please see <see cref="TEMP_CONVERSION_FOLDER_NAME" />.
	/// </summary>
	public void DeleteTempConversionFiles()
	{
		string path = Path.Combine(IOHelper.GetTempFolderPath(), TEMP_CONVERSION_FOLDER_NAME);

		if(IOHelper.CheckIfDirExists(path))
		{
			Debug.Log(LOG_TAG + " Removing temporary WebP conversion files.");
			IOHelper.DeleteDirIfInBaseStoragePath(path);
		}
	}

	/// <summary>
	/// Scans the Items folder for files ending in .webp and converts each of them in place.
	/// </summary>
	public void ConvertWebPsInItemsFolder()
	{
		string path = IOHelper.GetItemFolderPath();
		// This match is case-sensitive, unlike the check in CheckAndConvertWebp, so ".WEBP" files
		// are not picked up.
		List<string> convertibleFiles = Directory.GetFileSystemEntries(path, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.EndsWith(".webp")).ToList();

		//bail out if nothing is of note
		if(convertibleFiles == null || convertibleFiles.Count < 1)
		{
			return;
		}
		
		Debug.Log(LOG_TAG + " Found " + convertibleFiles.Count + " WebP file" + StringHelper.Plural(convertibleFiles.Count) +
					" in \"Items\" folder. Attempting to convert to PNG. Animated WebP files will be converted to PNG animation folders.");

		//convert this file
		foreach(string file in convertibleFiles)
		{
			// Each result is discarded, and any IO exception from one file stops the remaining
			// files from being converted.
			CheckAndConvertWebp(file, true);
		}
	}
	
	/// <summary>
	/// Given a folder root and a proposed file name,
	/// this routine will generate a non-duplicate version of the filename with a counter incorporated (ex "name_2.ext").
	/// </summary>
	/// <param name="folder">The folder to search within</param>
	/// <param name="fileName">The filename to use as a basis</param>
	/// <param name="fileIsFolder">Sometimes this method is used to generate folders that do not persist file extensions.</param>
	/// <returns>The full path using a free name.</returns>
	private string findFreeFileNameInFolder(string folder, string fileName, bool fileIsFolder)
	{
		// Names are compared in lowercase so a clash is detected regardless of case.
		string fileNameLower = fileName.ToLowerInvariant();//case-insensitive standard
		List<string> allFileNamesLower = Directory.GetFileSystemEntries(folder, "*.*", SearchOption.TopDirectoryOnly).Select(x => Path.GetFileName(x).ToLowerInvariant()).ToList();

		//the user rightfully does not have a file with this name.
		if(allFileNamesLower.Contains(fileNameLower) == false)
		{
			return Path.Combine(folder, fileName);
		}
		    		
		// Non-folder candidates always get a ".png" suffix, whatever extension was passed in.
		string cleanName = fileIsFolder ? fileName : Path.GetFileNameWithoutExtension(fileName);
		string freeName = "INVALID";
		bool freeNameFound = false;

		//ex "foobar_2.ext"
		for(int i = 2; freeNameFound == false && i <= 10000; i++)
		{
			string guessName = cleanName + "_" + i.ToString() + (fileIsFolder ? "" : ".png");

			freeNameFound = allFileNamesLower.Contains(guessName.ToLowerInvariant()) == false;

			if(freeNameFound)
			{
				freeName = guessName;
			}
		}
		
		return Path.Combine(folder, freeName);
	}
}
