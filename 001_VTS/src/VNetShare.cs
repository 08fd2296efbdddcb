using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class that allows multiple users to upload and download VNet assets (models, avatar objects, etc.).
/// </summary>
public abstract class VNetShare {

	#region Variables (Meta Info)

	/// <summary>
	/// The counters change only through SetUploadActive and SetDownloadActive and are kept
	/// separately from the request lists.
	/// </summary>
	protected static volatile int activeUploads = 0;
	protected static volatile int activeDownloads = 0;

	// Uploads/downloads in progress — on the user's local machine, meaning these are all yours or all downloads to your headset
	protected static volatile List<VNetShare> activeShareRequests = new List<VNetShare>();
	protected static volatile List<VNetShare> activeDownloadRequests = new List<VNetShare>();

	protected static volatile List<string> invalidUploads = new List<string>();
	#endregion

	#region Functions (Static)

	/// <summary> All current tasks in progress to upload an asset to the asset server. </summary>
	public static int ActiveUploads() { return activeUploads; }

	/// <summary> All current tasks in progress to download an asset from the asset server. </summary>
	public static int ActiveDownloads() { return activeDownloads; }

	/// <summary> Get the largest VNet asset upload or download, which is currently in progress, for <b>this user</b>. </summary>
	public static VNetAssetUploadDownloadProgress GetBiggestUploadOrDownloadForThisUser(bool forUpload) {
		// Gated on the counters, so list entries are ignored while the matching count is zero or
		// below.
		if ((forUpload && activeUploads <= 0) || (!forUpload && activeDownloads <= 0)) {
			// Nothing currently happening for this request type
			return new VNetAssetUploadDownloadProgress();
		}

		VNetAssetUploadDownloadProgress largestFile = null;

		List<VNetShare> vnetRequest = forUpload ? activeShareRequests : activeDownloadRequests;
		if (vnetRequest != null && vnetRequest.Count > 0) {
			foreach (VNetShare vs in vnetRequest) {
				if (vs != null) {
					VNetAssetUploadDownloadProgress nextAsset = vs.GetProgress();
					if (nextAsset.IsValid) {
						// Strict less-than, so on a size tie the earliest entry in the list wins.
						if (largestFile == null || largestFile.TotalKilobytes < nextAsset.TotalKilobytes) {
							largestFile = nextAsset;
						}
					}
				}
			}
		}

		// An empty progress object has IsValid false, which callers can use to detect "nothing in
		// progress".
		if (largestFile != null) {
			return largestFile;
		} else {
			return new VNetAssetUploadDownloadProgress();
		}
	}

	/// <summary> For uploads only. If the user has tried to upload this asset ID before and the upload failed. Useful for catching the user trying to upload something the server won't allow (e.g., file too big) over and over again. </summary>
	protected static bool AttemptedFailedUploadBefore(string uploadAssetIDHash) {
		// The first call for a hash records it and returns false. Every later call returns true,
		// whether or not the first upload actually failed. The list is never cleared.
		if (invalidUploads.Contains(uploadAssetIDHash)) {
			return true;
		} else {
			invalidUploads.Add(uploadAssetIDHash);
			return false;
		}
	}

	/// <summary> Cancel all current uploads. </summary>
	public static int CancelAllUploads() {
		Debug.Log("[VNet] Stopping any active VNet uploads.");
		// Each request is cancelled before the list is cleared. The download list and both
		// counters are left untouched here.
		foreach (VNetShare share in activeShareRequests) {
			share?.Cancel();
		}
		int count = activeShareRequests.Count;
		activeShareRequests.Clear();
		Debug.Log(string.Format("{0} Stopped {1} upload{2}.", "[VNet]", count, StringHelper.Plural(count)));

		return count;
	}

	/// <summary> Get a summary of the current upload or download state for this user. </summary>
	public static VNetUserAssetUploadDownloadState CurrentUploadDownloadStateForThisUser() {
		bool hasUploads = activeUploads > 0;
		bool hasDownloads = activeDownloads > 0;

		if (hasUploads && hasDownloads) {
			return VNetUserAssetUploadDownloadState.UploadingAndDownloading;
		} else if (hasUploads) {
			return VNetUserAssetUploadDownloadState.Uploading;
		} else if (hasDownloads) {
			return VNetUserAssetUploadDownloadState.Downloading;
		}

		return VNetUserAssetUploadDownloadState.None;
	}
	#endregion

	#region Functions (Abstract)

	/// <summary> Upload a specific VNet asset file. </summary>
	/// <returns> Whether the VNet asset upload was started successfully. </returns>
	public abstract bool Upload(VNetAssetShareRequest shareRequest);

	/// <summary> Download a file asset from the VNet asset server. </summary>
	/// <returns> Whether the VNet asset download was started successfully. </returns>
	public abstract bool Download(VNetAssetDownloadRequest downloadRequest);

	/// <summary> Delete an asset from the VNet asset server. Assets deleted this way are permanently deleted. User must have proper </summary>
	/// <returns> Whether the deletion was started successfully. </returns>
	public abstract bool Delete(VNetAssetDeleteRequest deleteRequest);

	/// <summary> Cancel this uploader if it is in the middle of a download or upload. Do not call if it wasn't started; safe to call more than once. </summary>
	public abstract void Cancel();

	/// <summary> Get an object with information about the progress of the current asset upload or download. </summary>
	public abstract VNetAssetUploadDownloadProgress GetProgress();

	/// <summary> If this request is active and relevant to the given type and asset ID. Used for determining if a request is in-progress or not. </summary>
	public abstract bool IsForInCurrentSession(string assetID, VNetAssetType assetType);
	#endregion

	#region Static Functions

	/// <summary>
	/// No lower bound is enforced, so unmatched calls can drive the count negative. Checks use
	/// &lt;= 0, so a negative count reads as none active.
	/// </summary>
	protected static void SetUploadActive(bool active) {
		if (active) {
			activeUploads++;
		} else {
			activeUploads--;
		}

		if (VNet.DETAILED_LOG) {
			Debug.Log(string.Format("{0} Setting one upload {1}. Total active upload count is now {2}.", "[VNet]", active ? "active" : "inactive", activeUploads));
		}
	}

	protected static void SetDownloadActive(bool active) {
		if (active) {
			activeDownloads++;
		} else {
			activeDownloads--;
		}

		if (VNet.DETAILED_LOG) {
			Debug.Log(string.Format("{0} Setting one download {1}. Total active download count is now {2}.", "[VNet]", active ? "active" : "inactive", activeDownloads));
		}
	}

	/// <summary> Whether there is an active upload or download for the given object ID. </summary>
	/// <param name="forUpload"> Whether we are checking uploads. If false: downloads. </param>
	public static bool HasActiveUploadOrDownloadInCurrentSessionFor(string assetID, VNetAssetType assetType, bool forUpload) {
		// A null ID, or a zero or negative counter, returns false without scanning the list.
		if (assetID == null || (forUpload && activeUploads <= 0) || (!forUpload && activeDownloads <= 0)) {
			return false;
		}

		List<VNetShare> list = forUpload ? activeShareRequests : activeDownloadRequests;

		foreach (VNetShare request in list) {
			if (request != null && request.IsForInCurrentSession(assetID, assetType)) {
				return true;
			}
		}

		return false;
	}
	#endregion
}
