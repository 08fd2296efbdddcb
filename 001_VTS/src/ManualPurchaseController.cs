    /*
     * Lets a smartphone user unlock the purchase by typing a key tied to a short device ID.
     * Holding the lock button opens a text prompt that shows this ID. keyInputDone compares the
     * typed key with one derived from the ID through StringScrambler and, on a match, hands over
     * to IAPManager.PurchaseDoneSaveNow. The device ID is computed after a delay at start and
     * again each time the prompt opens.
     */
    using EditorCools;
    using System.Linq;
    using TMPro;
    using UnityEngine;

    public class ManualPurchaseController : SingletonMonoBehaviour<ManualPurchaseController>
    {
        private string deviceID = string.Empty;
        private const string KEY_PASS = "YOUR_KEY_PASS_HERE";
        public string DeviceID_TEST;
        public string DeviceKey_TEST;

        void Awake()
        {
            SingletonMonoBehaviour<ManualPurchaseController>.InitializeSingleton(this);
        }

        void Start()
        {
            // The ID is computed 2.9 seconds after start, so deviceID stays empty until then.
            // Invoke finds the method by its name string.
            Invoke("logAndSetDeviceID", 2.9f);
        }

        private void logAndSetDeviceID()
        {
            this.deviceID = string.Empty;
            try
            {
                // Hashes a fixed prefix plus the device ID, skips 2 characters of the hash string
                // and keeps the next 8. It then uppercases them and replaces 0 with A and O with
                // 8. For example, a hash starting 1a2b0c3d4e gives 2BAC3D4E. Any exception leaves
                // the ID empty.
                string temp = HashHelper.ComputeMD5Hash("VTS-" + DeviceIDHelper.GetDeviceID(Prefix: "MNP")).Skip(2).Take(8).ToArray<char>().ConvertToString().ToUpperInvariant().Replace("0", "A").Replace("O", "8");
                this.deviceID = temp;
            }
            catch
            {
                this.deviceID = string.Empty;
            }
            Debug.Log("[IAP] App purchase device ID: " + this.deviceID);
        }

        public void LockButton_PressedDown()
        {
            // Pressing schedules the prompt after 3.9 seconds and releasing cancels it, so only a
            // hold of at least that long opens the prompt; on other platforms nothing happens.
            if (PlatformHelper.IsSmartphone)
            {
                Invoke("startManualPurchase", 3.9f);
            }
        }

        public void LockButton_Released()
        {
            if (PlatformHelper.IsSmartphone)
            {
                CancelInvoke("startManualPurchase");
            }
        }

        private void startManualPurchase()
        {
            // Recomputes the ID first, so the prompt text and the later key check use the same
            // value.
            logAndSetDeviceID();
            TextInputRequest.Instance().AskForText("vts_manual_key_input", keyInputDone, null, true, "Manual Key Input", false, 1, 1, -1, null, getCurrentStateString(), null, "", null, null, null, null, 64, TMP_InputField.ContentType.Standard, null, null);
        }

        private string getCurrentStateString()
        {
            return " ID:   " + StringHelper.EmphasisNonBold(this.deviceID);
        }

        private void keyInputDone(TextInputResult inputResult)
        {
            string correctPass = StringScrambler.GetValidIAPPass(this.deviceID, KEY_PASS);
            // Success needs all of the following: a successful input of more than 7 trimmed
            // characters with no spaces, a device ID longer than 4 characters, and a
            // case-insensitive match with the expected key. An empty ID from a failed hash
            // therefore always fails.
            bool sucMan = inputResult != null && inputResult.Success && inputResult.TextResult != null && inputResult.TextResultTrimmed != null && inputResult.TextResultTrimmed.Length > 7 && !inputResult.TextResultTrimmed.Contains(" ") && this.deviceID != null && this.deviceID.Length > 4 && correctPass != null && correctPass.Equals(inputResult.TextResultTrimmed, System.StringComparison.InvariantCultureIgnoreCase);
            string idMessage = this.deviceID == null ? "NULL" : this.deviceID;
            if (sucMan)
            {
                Debug.Log("[IAP] Manual key input success. ID: " + idMessage);
                InfoWindowNamespace.InfoWindow.Instance().ShowInfo(StringHelper.EmphasisNonBold("Success!") + "\n\nKey valid.");
                // If no IAPManager exists in the scene, the success message is still shown, but
                // nothing is stored.
                IAPManager iapManager = Object.FindFirstObjectByType<IAPManager>();
                if (iapManager != null)
                {
                    iapManager.PurchaseDoneSaveNow();
                }
            }
            else
            {
                Debug.LogError("[IAP] Manual key input failure. ID: " + idMessage);
                InfoWindowNamespace.InfoWindow.Instance().ShowInfo(StringHelper.EmphasisNonBold("Error!") + "\n\nKey invalid.", null, false, true);
            }
        }

        [Button]
        private void GenerateKey()
        {
        }
    }
