/*
 * Sends the loaded model's folder from desktop to a phone connected over WiFi or USB. ModelLoaded
 * resets state and lists the model's files into firstPayload. RequestSendCurrentlyLoadedModel
 * checks for a connection, lists the files again after saving scene items, and asks a yes/no
 * question. A yes in OnItemSelectionEventOver makes preloadAndSendFiles read every file,
 * base64-encode and chunk it, and queue a header message, one message per chunk and a final
 * message. After a short delay, FixedUpdate sends a batch of queued messages per step while the
 * window is on, and shows progress. The flags modelIsLoaded, readyForTransfer and filesPreloaded
 * gate all sending, and resetStatus clears them.
 */
using Lean.Gui;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;


public class ModelSender : MonoBehaviour {

	private const string DEBUG_TAG = "[ModelTransfer]";

	/// <summary>
	/// Matched against the event ID in OnItemSelectionEventOver, so only the answer to this class's
	/// question starts a transfer.
	/// </summary>
	private string askSendModelEventID = ItemSelectionWindow.EventID("ReallySendModelOverNetworkEvent");

	public LeanWindow ModelSendLeanWindow;

	public GameObject cancelButtonClickBlocker;
	public GameObject doneButtonClickBlocker;
	public ModelSendWindow progressWindow;
	public GameObject sendButton;
	public GameObject sendFailedIndicator;

	public TMPro.TextMeshProUGUI progressText;

	public TMPro.TextMeshProUGUI modelNameText;

	public Animator modelSendAnimator;

	//Receiver
	public VTubeStudioNetworkServer networkServer;

	//Sender
	public IPhoneUSBClient usbSender;
	public IPhoneNetworkRelay networkRelay;

	public ItemSelectionWindow selectionWindow;

	//Generic settings
	private readonly List<string> allowedExtensions = new(){ ".png", ".jpg", ".moc3", ".json", ".txt", ".gif", ".mp3", ".wav" };

	/// <summary>
	/// sendDataIfAvailable sends only while all three flags are true: a model is loaded, its files
	/// were listed without error, and the preload delay has passed.
	/// </summary>
	[SerializeField]
	private bool modelIsLoaded = false;
	[SerializeField]
	private bool filesPreloaded = false;
	[SerializeField]
	private bool readyForTransfer = false;

	[SerializeField]
	private ModelPayload firstPayload = new();
	private List<ModelPayload> allPayloads = new();
	private List<VTubeStudioNetworkMessage> allNetworkMessages = new();
	/// <summary>
	/// Used as a byte count when estimating packets per file and as the chunk length for the base64
	/// text, so the estimate can differ from the real chunk count that preloadAndSendFiles stores.
	/// </summary>
	private const int MAX_PAYLOAD_SIZE = 10 * 1024;

	private VTubeStudioModel vtsModel = null;
	public ItemController itemController;
	public InfoWindowNamespace.InfoWindow infoWindow;
	/// <summary>
	/// Index of the next message in allNetworkMessages to send; it also drives the progress bar.
	/// </summary>
	private int currentPacketOffset = 0;

	/// <summary>
	/// Rounded-up model size from the last file listing; it sets the batch size in
	/// sendDataIfAvailable.
	/// </summary>
	private int currentModelMegabyte = 1;
	/// <summary>
	/// A null model clears modelIsLoaded. Files are listed, without saving items, and the send
	/// button is shown only on desktop.
	/// </summary>
	public void ModelLoaded(VTubeStudioModel loadedModel) {
		modelIsLoaded = loadedModel != null;
		vtsModel = loadedModel;
		
		resetStatus();
		
		if (modelIsLoaded && PlatformHelper.IsDesktop)
			updateCurrentModelFileList(false);

		sendButton.SetActive(modelIsLoaded && PlatformHelper.IsDesktop);
	}
	/// <summary>
	/// Drops all payloads and messages and clears the flags, so FixedUpdate sends nothing until a
	/// new preload. vtsModel and modelIsLoaded are kept, so a later request can list the files
	/// again.
	/// </summary>
	private void resetStatus() {
		setCancelButtonActive(true);
		sendFailedIndicator.SetActive(false);

		firstPayload = new ModelPayload();
		allPayloads = new List<ModelPayload>();
		allNetworkMessages = new List<VTubeStudioNetworkMessage>();

		readyForTransfer = false;
		filesPreloaded = false;
		currentPacketOffset = 0;

		firstPayload.TotalFolders = 0;
		firstPayload.TotalFiles = 0;
		firstPayload.TotalFileSize = 0;
		firstPayload.TotalFileSizeMegabyte = 0;
		firstPayload.TotalPacketCount = 0;
		firstPayload.ModelBasePath = string.Empty;
		firstPayload.ModelName = string.Empty;

		firstPayload.OrderedDirsToCreate.Clear();
		firstPayload.OrderedRelativeFiles.Clear();
		firstPayload.OrderedAbsoluteFiles.Clear();
		firstPayload.OrderedAbsoluteFileSizes.Clear();
		firstPayload.OrderedNumberOfPayloadsPerFile.Clear();
	}
	public void StopSending() {
		
		Debug.Log($"{DEBUG_TAG} Cancelled sending model.");

		resetStatus();
	}
	public void DoneSending() {
		
		Debug.Log($"{DEBUG_TAG} User finalized sending model.");

		resetStatus();
	}

	/// <summary>
	/// Leaves readyForTransfer false when no model is loaded or when item saving or file listing
	/// throws. It returns true only after a full listing.
	/// </summary>
	private bool updateCurrentModelFileList(bool saveAllItemsAttachedToModelFirst) {
		readyForTransfer = false;

		if (!modelIsLoaded || vtsModel == null)
			return false;

		//Enumerate files before doing anything
		try {
			//Item saving is optional, for example ModelSender (Desktop) will automatically save items across all models but for iOS it does not make sense.
			//It's all selective and depending on how the function is used.
			if (saveAllItemsAttachedToModelFirst)
				itemController.TryToSaveAllItemsInScene(SceneItemPinType.Both, false);

			getAllModelFiles();
		}
		catch {
			Debug.LogError($"{DEBUG_TAG} Failed while enummerating files for loaded model.");
			return false;
		}

		readyForTransfer = true;
		return true;
	}

	private void getAllModelFiles() {

		if (vtsModel == null)
			return;

		// The folder holding the model JSON is the root, and every file under it, at any depth, is
		// a candidate.
		var root = Path.GetDirectoryName(vtsModel.ModelJSON.FilePath);

		//Clear firstPayload
		firstPayload = new ModelPayload();
		allPayloads = new List<ModelPayload>();
		allNetworkMessages = new List<VTubeStudioNetworkMessage>();

		currentPacketOffset = 0;
		filesPreloaded = false;

		firstPayload.TotalFileSize = 0;
		firstPayload.TotalFileSizeMegabyte = 0;
		firstPayload.TotalPacketCount = 0;
		firstPayload.ModelName = vtsModel.ModelJSON.Name ?? string.Empty;
		// The root folder's own name prefixes every relative path and is the first directory to
		// create.
		firstPayload.ModelBasePath = new DirectoryInfo(root).Name;



		firstPayload.OrderedDirsToCreate = new List<string>();
		firstPayload.OrderedRelativeFiles = new List<string>();
		firstPayload.OrderedAbsoluteFiles = new List<string>();
		firstPayload.OrderedAbsoluteFileSizes = new List<long>();
		firstPayload.OrderedNumberOfPayloadsPerFile = new List<int>();

		firstPayload.OrderedDirsToCreate.Add(firstPayload.ModelBasePath);

		// Holds file paths (not directories) from all subfolders, passed through
		// StringHelper.SortByLength.
		var alldirs = StringHelper.SortByLength(Directory.GetFiles(root, "*", SearchOption.AllDirectories));

		Debug.Log($"[ModelTransfer] Enumerating and analyzing all files for model \"{firstPayload.ModelName}\".");

		foreach (var dir in alldirs) {
			var relativePath = PathExtensions.GetRelativePath(root, dir);

			// Files without an extension or with one not in allowedExtensions are skipped entirely
			// and add nothing to the totals.
			if (Path.HasExtension(dir) && extensionValid(Path.GetExtension(dir))) {
				var filePath = relativePath;
				var file = Path.GetFileName(filePath);
				// Keeps the directory part of the relative path. For example "textures/a.png"
				// leaves "textures/". A top-level file leaves "", and Path.Combine then returns
				// just the base path, which Contains below finds already listed.
				var filePathRemainder = filePath.Remove(filePath.Length - file.Length);
				long fileSize = new FileInfo(dir).Length;

				//Make path relative to streaming assets and persistent path
				filePath = Path.Combine(firstPayload.ModelBasePath, filePath);
				filePathRemainder = Path.Combine(firstPayload.ModelBasePath, filePathRemainder);


				firstPayload.OrderedRelativeFiles.Add(filePath);
				firstPayload.OrderedAbsoluteFiles.Add(dir);
				firstPayload.OrderedAbsoluteFileSizes.Add(fileSize);

				firstPayload.TotalFileSize += fileSize;

				//Add folder if not added already
				if (!StringHelper.IsNullOrEmptyOrWhitespace(filePathRemainder) && !firstPayload.OrderedDirsToCreate.Contains(filePathRemainder))
					firstPayload.OrderedDirsToCreate.Add(filePathRemainder);

				//Calculate max number of payloads for this file, depending on size
				var tempfilepathremainder = fileSize;
				var perFilePayloadCount = 0;
				// Ceiling division by MAX_PAYLOAD_SIZE: 25000 bytes gives 3. A 0-byte file skips
				// the loop and is forced to 1, so it still gets a packet.
				while (tempfilepathremainder > 0) {
					tempfilepathremainder -= MAX_PAYLOAD_SIZE;
					perFilePayloadCount++;
				}
				if (perFilePayloadCount <= 0)
					perFilePayloadCount = 1;

				firstPayload.OrderedNumberOfPayloadsPerFile.Add(perFilePayloadCount);

				firstPayload.TotalPacketCount += perFilePayloadCount;
			}
		}

		//Order by base/subfolders
		firstPayload.OrderedDirsToCreate = StringHelper.SortByLength(firstPayload.OrderedDirsToCreate);
		// Truncated megabytes plus one, so the figure is never 0. For example 3.5 MB shows 4,
		// exactly 2 MB shows 3, and an empty model shows 1.
		firstPayload.TotalFileSizeMegabyte = (long)((float)firstPayload.TotalFileSize / 1024.0f / 1024.0f) + 1;
		currentModelMegabyte = (int)firstPayload.TotalFileSizeMegabyte;

		// The +2 below reserves the header and final packets. preloadAndSendFiles later replaces
		// this estimate with the real count.
		firstPayload.TotalFolders = firstPayload.OrderedDirsToCreate.Count;
		firstPayload.TotalFiles = firstPayload.OrderedRelativeFiles.Count;

		//Add the packets for first payload, as well as the packets for the final payload
		firstPayload.TotalPacketCount += 2;
	}

	/// <summary>
	/// Case-insensitive suffix match, so ".PNG" passes. A null or empty extension never matches.
	/// </summary>
	private bool extensionValid(string extension) {
		foreach(var item in allowedExtensions) {
			if (!string.IsNullOrEmpty(extension) && extension.EndsWith(item, StringComparison.InvariantCultureIgnoreCase)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A connection must exist before anything is listed. WiFi must come from a real smartphone, or
	/// USB must be running and connected; otherwise an info box is shown instead. The user's answer
	/// arrives in OnItemSelectionEventOver.
	/// </summary>
	public void RequestSendCurrentlyLoadedModel() {
		
		//Just for safety
		if (!modelIsLoaded || !PlatformHelper.IsDesktop)
			return;

		bool isReceivingWifi = networkRelay.IsReceivingWiFiDataFromRealSmartphone();
		bool usbOn = usbSender.IsRunningAndConnected();

		if (vtsModel == null) {
			Debug.LogError($"{DEBUG_TAG} Received model send request but no model loaded.");
			return;
		}

		if (!isReceivingWifi && !usbOn) {
			infoWindow.ShowInfo(L.GetString("loc_failed_send_model_dev_conn"), null, false, false, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
			return;
		}

		setCancelButtonActive(true);

		updateCurrentModelFileList(true);

		// The model name and the rounded-up megabyte count are the format arguments for the
		// localized question.
		var text = string.Format(L.GetString("loc_send_model_files"), firstPayload.ModelName, firstPayload.TotalFileSizeMegabyte);

		selectionWindow.ShowForResult(askSendModelEventID, text, null, ItemSelectionWindow.ItemSelectionWindowType.TYPE_YES_NO);
	}

	/// <summary>
	/// true deactivates the cancel blocker and activates the done blocker. false, used after the
	/// last packet is sent, does the reverse.
	/// </summary>
	private void setCancelButtonActive(bool setActive) {
		cancelButtonClickBlocker.SetActive(!setActive);
		doneButtonClickBlocker.SetActive(setActive);
	}
	/// <summary>
	/// The header is always queued in allPayloads. If the model is not ready, no messages are
	/// built, so nothing is sent and TotalPacketCount becomes 1.
	/// </summary>
	private void preloadAndSendFiles() {
		Debug.Log($"{DEBUG_TAG} Preloading all files for model \"{firstPayload.ModelName}\" into memory.");
		progressWindow.SendModel();

		// IDs run straight through header, chunks and final. For example, files of 2 and 1 chunks
		// give header 0, chunks 1–3, final 4, and a total of 5.
		var packetID = 0;
		allPayloads = new List<ModelPayload>();
		allNetworkMessages = new List<VTubeStudioNetworkMessage>();

		//Header - Status & infos
		firstPayload.PacketID = packetID;
		packetID++;
		allPayloads.Add(firstPayload);

		if (modelIsLoaded && readyForTransfer) {
			// A new UUID is made for each preload and copied into every chunk and the final
			// payload.
			firstPayload.SessionUUID = HashHelper.GetRandomUUID(true);
			int fileID = 0;
			int totalBytes = 0;
			foreach (var file in firstPayload.OrderedAbsoluteFiles) {
				// Each file is read whole into memory. A null or empty result becomes an empty
				// string.
				var bytes = IOHelper.ReadFileFromStreamingAssets(file);
				var str = bytes != null && bytes.Length > 0 ? Convert.ToBase64String(bytes, 0, bytes.Length) : string.Empty;

				int chunkOfFileID = 0;
				var chunkedFile = StringHelper.SplitBy(str, MAX_PAYLOAD_SIZE).ToList();

				foreach (var item in chunkedFile) {
					allPayloads.Add(new ModelPayload(packetID, chunkOfFileID, firstPayload.SessionUUID, firstPayload.OrderedRelativeFiles[fileID], item));
					chunkOfFileID++;
					packetID++;
				}

				//Store actual number of chunks
				firstPayload.OrderedNumberOfPayloadsPerFile[fileID] = chunkOfFileID;
				totalBytes += str.Length;

				fileID++;
			}

			//Inject one final payload for cleanup
			var finalPayload = new ModelPayload();
			finalPayload.PacketID = packetID;
			finalPayload.Final = true;
			finalPayload.SessionUUID = firstPayload.SessionUUID;
			allPayloads.Add(finalPayload);
			packetID++;

			//Convert to networkmessage queue. First packet at 0 is the main payload; all of those after are data chunks which will be written to the file system
			foreach(var payload in allPayloads) {
				//We use the generalized networkmessage system for these packets as well.
				var msg = new VTubeStudioNetworkMessage();
				// Every payload, header first, becomes a ModelData command in list order.
				// allNetworkMessages therefore lines up index for index with packet IDs.
				msg.Type = VTubeStudioNetworkMessage.MessageType.Command;
				msg.Command = VTubeStudioNetworkMessage.VTSNetworkCommand.ModelData;
				msg.ModelData = payload;

				allNetworkMessages.Add(msg);
			}
		}
		// The real count replaces the estimate, so the progress bar divides by the number of
		// messages actually queued.
		firstPayload.TotalPacketCount = packetID;
		Debug.Log($"{DEBUG_TAG} Total packets for model: {packetID}. Total size: {firstPayload.TotalFileSizeMegabyte} MB.");
		currentPacketOffset = 0;

		// filesPreloaded is set only after 0.65 s. Until then, FixedUpdate shows the window but
		// sends nothing.
		Invoke(nameof(startSending), 0.65f);

	}
	private void startSending() {
		filesPreloaded = true;
	}
	/// <summary>
	/// Empties both lists in place to release the preloaded file data.
	/// </summary>
	private void runCleanUp() {
		//Finally - clean up memory!
		allPayloads.Clear();
		allNetworkMessages.Clear();
	}

	/// <summary>
	/// Runs every physics step while the window is on. Progress is (offset + 1) / total, clamped.
	/// For example, offset 4 of 10 packets gives 0.5, shown as 50.
	/// </summary>
	void FixedUpdate() {
		if (ModelSendLeanWindow.On) {
			//Do the actual network writing here
			sendDataIfAvailable();

			//Calc and visualize percentage
			var prog = ((float)(currentPacketOffset + 1) / (float)firstPayload.TotalPacketCount).Clamp01();
			var percentage = (int)(prog * 100);
			modelSendAnimator.SetFloat("progress", prog);
			progressText.text = percentage.ToString();

			modelNameText.text = vtsModel == null ? "" : "\"" + StringHelper.Emphasis(vtsModel.ModelJSON.Name) + "\"";
		}
	}

	/// <summary>
	/// The batch size is MapAndClamp of the model's megabytes from the range 5–60 onto 2–16, plus
	/// one.
	/// </summary>
	private void sendDataIfAvailable() {

		//Pack more packets together on very fast connections and bigger files (10 - 20 MB recommended on cable / 3-10 wifi)
		var sendCount = (int)MathExtensions.MapAndClamp(currentModelMegabyte, 5, 60, 2, 16) + 1;

		var errorOccured = false;
		for (var i = 0; i < sendCount; i++) {

			// The conditions are rechecked for each message, so a batch stops sending once the
			// queue is exhausted or a flag drops.
			if (modelIsLoaded && readyForTransfer && filesPreloaded && allNetworkMessages != null && !allNetworkMessages.IsEmpty() && allNetworkMessages.Count > currentPacketOffset) {

				// WiFi is preferred over USB, and the choice is rechecked per message. With
				// neither connection, sent stays false and the transfer fails.
				bool isReceivingWifi = networkRelay.IsReceivingWiFiDataFromRealSmartphone();

				var sent = false;
				if (isReceivingWifi)
					sent = networkServer.SendCommandToClient(allNetworkMessages[currentPacketOffset]);
				else if (usbSender.IsRunningAndConnected())
					sent = usbSender.SendCommandToClient(allNetworkMessages[currentPacketOffset]);
				else if (!isReceivingWifi)
					sent = false;

				// The offset advances even when a send fails, so the failed message is not
				// retried.
				currentPacketOffset++;

				if (sent) {
					// After the last message, clearing filesPreloaded stops further sends, and the
					// done button is unblocked.
					if (allNetworkMessages.Count == currentPacketOffset) {
						filesPreloaded = false;

						setCancelButtonActive(false);
						Debug.Log($"{DEBUG_TAG} Done sending files for model \"{firstPayload.ModelName}\".");
					}
				}
				else {
					errorOccured = true;
					break;
				}
			}
		}

		// Clearing readyForTransfer halts sending until a new request lists the files again.
		if (errorOccured) {
			readyForTransfer = false;
			sendFailedIndicator.SetActive(true);
			infoWindow.ShowInfo(L.GetString("loc_failed_send_model_dev_conn"), null, false, true, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");

		}
	}

	/// <summary>
	/// Ignores other event IDs. A yes starts the preload. A no only logs and leaves the listed
	/// state as it is.
	/// </summary>
	public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString) {
		//Trigger
		if (askSendModelEventID.Equals(eventID)) {

			if (vtsModel == null || vtsModel.ModelJSON == null) {
				Debug.LogError($"{DEBUG_TAG} Received send event result for model with success state \"{success}\" but no model is currently loaded. Ignoring.");
				return;
			}

			if (success) {
				//Send files to remote pending some confirmation
				preloadAndSendFiles();
			}
			else {
				
				Debug.Log($"{DEBUG_TAG} User aborted send process for model \"{vtsModel.ModelJSON.Name}\".");
			}
		}
	}
}
