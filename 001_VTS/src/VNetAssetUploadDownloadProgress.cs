using System;

/// <summary> VNet update for the progress of a VNet asset upload or download. </summary>
[Serializable]
public class VNetAssetUploadDownloadProgress {
	/// <summary> Whether the object is valid. </summary>
	public bool IsValid;
	/// <summary> Whether this update is for an upload. </summary>
	public bool IsUpload;
	/// <summary> Total download/upload size in kb. </summary>
	public int TotalKilobytes;
	/// <summary> Downloaded/uploaded size in kb. </summary>
	public int DoneKilobytes;
	/// <summary> Completion percentage of the upload/download. </summary>
	public float ProgressPercent;
	/// <summary> Total active uploads and/or downloads. </summary>
	public int TotalActive;
}
