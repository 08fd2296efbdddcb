    /*
     * Tracks whether the user owns one in-app product and keeps that state in PlayerPrefs.
     * Initialize checks the product catalog, reads the stored entry and sets the subscription UI.
     * The store callbacks then log results, record the price, and route order info through
     * checkAndLogOrder, which calls PurchaseDoneSaveNow for a matching product with a receipt.
     * PurchaseDoneSaveNow writes a pair of hashes that CheckLocalSubscribed recomputes and
     * compares on later runs. Failures and restores are reported to the user through the info
     * window with localized text.
     */
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Purchasing;
    using InfoWindowNamespace;

    public class IAPManager : MonoBehaviour
    {
        private static readonly string LOG_TAG = "[IAPManager]";
        private static readonly bool useHashAsKey = true;

        // IAP product ids (static, always the same)
        private static readonly string IAP_ID_VTS_PRO = "com.Welnerix.VTubeStudio.vtspro";

        public SubscriptionUIController subscriptionUI;
        public InfoWindow infoWindow;
        public VTSLogo vtsLogo;

        /// <summary>
        /// Public, so it can be set outside this class. Initialize only ORs the stored state into
        /// it, so a value of true is never reset to false here.
        /// </summary>
        public bool isSubscribed = false;

        /// <summary>
        /// Guards PurchaseDoneSaveNow, so that several order callbacks in one session store the
        /// entry only once.
        /// </summary>
        private bool purchaseCompletedThisSession = false;
        /// <summary>
        /// Makes the delayed logo toggle run at most once per session, even if OnPurchaseComplete
        /// is called repeatedly.
        /// </summary>
        private bool turnedOffLogoThisSession = false;

        /// <summary>
        /// Stays "?" until OnProductFetched supplies the store's localized price; GetPrice returns
        /// it unchanged.
        /// </summary>
        private string subscriptionPrice = "?";

        // Initialize

        public void Initialize()
        {
            // A missing catalog entry is only logged; the method goes on and still checks the
            // stored purchase.
            bool iapProductExistsInStoreCatalog = hasProductInCatalog(IAP_ID_VTS_PRO);
            if (!iapProductExistsInStoreCatalog)
            {
                Debug.LogError($"{LOG_TAG} The product catalog has no product with the ID \"{IAP_ID_VTS_PRO}\".");
            }
            else
            {
                Debug.Log($"{LOG_TAG} Found product in catalog with the ID \"{IAP_ID_VTS_PRO}\".");
            }

            // Check locally stored purchase
            isSubscribed = isSubscribed || CheckLocalSubscribed();

            // Store or local purchased
            if (isSubscribed)
            {
                Debug.Log($"{LOG_TAG} Found locally stored purchase. User owns VTube Studio PRO.");
                subscriptionUI.Subscribed(true);
            }
            else
            {
                // When not subscribed, the UI stays unsubscribed until a store callback reaches
                // PurchaseDoneSaveNow.
                Debug.Log($"{LOG_TAG} No locally stored purchase found. Waiting for store API response.");
                subscriptionUI.Subscribed(false);
            }
        }

        /// <summary>
        /// Compares IDs after trimming and without regard to case, and skips null products or IDs;
        /// a null productId always yields false.
        /// </summary>
        private bool hasProductInCatalog(string productId)
        {
            return ProductCatalog.LoadDefaultCatalog().allProducts.Any(
                p => p != null && p.id != null && productId != null && p.id.Trim().Equals(productId.Trim(), System.StringComparison.InvariantCultureIgnoreCase)
            );
        }

        public void ReCheckIAP()
        {
        }

        // Store Listener Done

        public void OnProductFetched(Product product)
        {
            Debug.Log($"{LOG_TAG} Called OnProductFetched.");

            if (product == null)
            {
                Debug.LogError($"{LOG_TAG} Called OnProductFetched for NULL product.");
                return;
            }

            // Only the price is kept. The ID is read just for the log, and "?" is shown for a null
            // ID.
            string productId = product.definition.id == null ? "?" : product.definition.id.Trim();
            subscriptionPrice = product.metadata == null ? "?" : product.metadata.localizedPriceString;
            Debug.Log($"{LOG_TAG} Fetched product definition from the store. ID: \"{productId}\", Price: {subscriptionPrice}");
        }

        public void OnProductFetchFailed(ProductDefinition productDefinition, string errorString)
        {
            Debug.Log($"{LOG_TAG} Called OnProductFetchFailed.");
            // An error string that is null, empty or whitespace is logged as Unknown.
            string error = errorString == null || StringHelper.IsNullOrEmptyOrWhitespace(errorString) ? "Unknown" : errorString;
            Debug.Log($"{LOG_TAG} Failed to fetch product definition from the store. Reason: {error}");
        }

        /// <summary>
        /// Order info from a previous purchase goes through the same check as a new order, so an
        /// earlier purchase with a receipt also stores the local entry.
        /// </summary>
        public void OnPurchaseFetched(Order previousOrder)
        {
            Debug.Log($"{LOG_TAG} Called OnPurchaseFetched for product \"{IAP_ID_VTS_PRO}\".");

            if (previousOrder == null || previousOrder.Info == null)
            {
                return;
            }

            checkAndLogOrder(previousOrder.Info);
        }

        /// <summary>
        /// A pending order is checked as well, so a pending order whose info has a receipt and the
        /// tracked ID already marks the user as subscribed.
        /// </summary>
        public void OnPurchasePending(PendingOrder finishedUserOrder)
        {
            Debug.Log($"{LOG_TAG} OnPurchasePending called for product \"{IAP_ID_VTS_PRO}\".");

            if (finishedUserOrder == null || finishedUserOrder.Info == null)
            {
                return;
            }

            checkAndLogOrder(finishedUserOrder.Info);
        }

        public void OnPurchaseComplete(ConfirmedOrder confirmedOrder)
        {
            Debug.Log($"{LOG_TAG} OnPurchaseComplete called for product \"{IAP_ID_VTS_PRO}\".");

            if (confirmedOrder == null || confirmedOrder.Info == null)
            {
                return;
            }

            checkAndLogOrder(confirmedOrder.Info);

            // The toggle is scheduled whenever the confirmed order has info, regardless of what
            // checkAndLogOrder found. Invoke looks the method up by its name string, so renaming
            // turnOffLogoDelayedToggle breaks the call without any compile error.
            if (!turnedOffLogoThisSession)
            {
                turnedOffLogoThisSession = true;
                Invoke("turnOffLogoDelayedToggle", 0.25310f); // delay it because of other prio things first
            }
        }

        private void turnOffLogoDelayedToggle()
        {
            vtsLogo.PurchaseDoneToggleLogoOff();
        }

        /// <summary>
        /// Only logs; a deferred order changes no state here.
        /// </summary>
        public void OnOrderDeferred(DeferredOrder deferredOrder)
        {
            Debug.Log($"{LOG_TAG} OnOrderDeferred called for product \"{IAP_ID_VTS_PRO}\".");

            if (deferredOrder == null || deferredOrder.Info == null)
            {
                Debug.LogError($"{LOG_TAG} Deferred order is NULL.");
            }
        }

        // Private helper

        private void checkAndLogOrder(IOrderInfo orderInfo)
        {
            // Returns early when there is no order info or no product list.
            if (orderInfo == null || orderInfo.PurchasedProductInfo == null)
            {
                Debug.LogError($"{LOG_TAG} OrderInfo was NULL.");
                return;
            }

            //Order <= OrderInfoKeys <= IOrderInfo <= PurchasedProductInfo(s) <= IPurchasedProductInfo

            foreach (IPurchasedProductInfo productInfo in orderInfo.PurchasedProductInfo)
            {
                // Each listed product is checked on its own, but the receipt test applies to the
                // whole order, so it gives the same result for every product in the loop. The ID
                // must match the tracked product after trimming, ignoring case.
                string pId = productInfo.productId == null ? "?" : productInfo.productId.Trim();
                bool receiptSet = orderInfo.Receipt != null && !StringHelper.IsNullOrEmptyOrWhitespace(orderInfo.Receipt);

                Debug.Log($"{LOG_TAG} Received confirmed purchase for product \"{productInfo.productId}\".");

                if (receiptSet && pId.Equals(IAP_ID_VTS_PRO, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    PurchaseDoneSaveNow();
                }
            }
        }

        /// Called Invoked UI Thread, for UnityIAPManager to inform this purchase failed
        public void OnPurchaseFailed(FailedOrder failedOrder)
        {
            // A null order is treated as reason Unknown with details "?", so it falls through to
            // the generic message at the end.
            PurchaseFailureReason failReason = failedOrder == null ? PurchaseFailureReason.Unknown : failedOrder.FailureReason;
            string details = failedOrder == null || failedOrder.Details == null ? "?" : failedOrder.Details;

            string reasonString = L.GetString("g_m_reason") + " " + details + " (" + failReason.ToString() + ")";
            Debug.LogWarning($"{LOG_TAG} Purchase failed. Reason: {failReason}. Details: {details}");

            // Each named reason shows its own localized message and returns; only the final
            // generic case appends the reason text built above.
            if (failReason == PurchaseFailureReason.PurchasingUnavailable || failReason == PurchaseFailureReason.NoProductsAvailable)
            {
                infoWindow.ShowInfo(L.GetString("purchase_failed"), string.Empty, false, true);
                Debug.Log($"{LOG_TAG} Purchase failed. Purchasing unavailable. Are you offline?");
                return;
            }
            if (failReason == PurchaseFailureReason.PaymentDeclined)
            {
                infoWindow.ShowInfo(L.GetString("payment_declined"), string.Empty, false, true);
                Debug.Log($"{LOG_TAG} Purchase aborted, payment declined.");
                return;
            }
            if (failReason == PurchaseFailureReason.DuplicateTransaction)
            {
                infoWindow.ShowInfo(L.GetString("duplicate_transaction"), string.Empty, false, true);
                Debug.Log($"{LOG_TAG} Purchase aborted, duplicate transaction.");
                return;
            }
            // A user cancel shows no window, only a log entry.
            if (failReason == PurchaseFailureReason.UserCancelled)
            {
                Debug.Log($"{LOG_TAG} Purchase aborted."); //no info text lol why show that nothing happened? (example: no reception on iOS results in user cancel?)
                return;
            }
            infoWindow.ShowInfo(L.GetString("purchase_failed") + "\n\n" + reasonString, string.Empty, false, true);
            Debug.Log($"{LOG_TAG} Purchase failed (other reason).");
        }

        /// <summary>
        /// Uses InfoWindow.Instance() rather than the infoWindow field. On failure, the message
        /// includes rstMsg, which is replaced by "Unknown" when it is null, empty or whitespace.
        /// </summary>
        public void OnPurchaseRestored(bool success, string rstMsg)
        {
            rstMsg = rstMsg == null || StringHelper.IsNullOrEmptyOrWhitespace(rstMsg) ? "Unknown" : rstMsg;
            Debug.Log($"{LOG_TAG} Purchase restore result: success={success}. Message: {rstMsg}");

            string info = "";
            if (success)
            {
                info = L.GetString("purchase_restored");
                InfoWindow.Instance().ShowInfo(info);
            }
            else
            {
                info = L.GetString("could_not_restore_purchase") + "\n\n" + L.GetString("g_m_reason") + " " + rstMsg;
                InfoWindow.Instance().ShowInfo(info, null, false, true);
            }
        }

        // Own money-system

        // should prevent simple hacks
        /// returning <PairKey<->SaveKey, PairValue<->SaveValue>
        private System.Tuple<string, string> getIAPHashPairForProduct(string productId)
        {
            // The key is the hash of the product ID alone. The value is the hash of the device's
            // unique identifier joined to the ID with " - ", so a stored value only matches on a
            // device that reports the same identifier.
            string hashValOneWay = HashHelper.ComputeSha256Hash(SystemInfo.deviceUniqueIdentifier + " - " + productId);
            return new System.Tuple<string, string>(HashHelper.ComputeSha256Hash(productId), hashValOneWay);
        }

        /// <returns>boolean</returns>
        private bool checkIfIAPHashPairIsValidForProduct(string productId, System.Tuple<string, string> IAPKeyValuePair)
        {
            // Both items must match the freshly computed pair exactly, using case-sensitive string
            // comparison.
            System.Tuple<string, string> realHashPair = getIAPHashPairForProduct(productId);
            return IAPKeyValuePair.Item1.Equals(realHashPair.Item1) && IAPKeyValuePair.Item2.Equals(realHashPair.Item2);
        }

        /// <summary>
        /// A repeat call in the same session only refreshes the UI. Otherwise the method sets
        /// isSubscribed, writes the hash pair to PlayerPrefs and calls PlayerPrefs.Save, so the
        /// entry is written to disk right away instead of waiting for the app to quit.
        /// </summary>
        public void PurchaseDoneSaveNow()
        {
            if (purchaseCompletedThisSession)
            {
                Debug.Log($"{LOG_TAG} Purchase already completed this session. Ignoring duplicate calls.");
                subscriptionUI.Subscribed(true);
                return;
            }
            Debug.Log($"{LOG_TAG} Purchased VTube Studio PRO! Thank you so much!");
            Debug.Log($"{LOG_TAG} Purchase status stored locally.");
            this.isSubscribed = true;
            purchaseCompletedThisSession = true;
            var pair = getIAPHashPairForProduct(IAP_ID_VTS_PRO);
            PlayerPrefs.SetString(pair.Item1, pair.Item2);
            PlayerPrefs.Save();
            subscriptionUI.Subscribed(true);
        }

        public bool CheckLocalSubscribed()
        {
            var pairMine = getIAPHashPairForProduct(IAP_ID_VTS_PRO);
            // PlayerPrefs.GetString returns an empty string for a missing key, which fails the
            // emptiness check, so a device with no stored entry reports false.
            string storedVal = PlayerPrefs.GetString(pairMine.Item1);
            // The stored pair reuses the computed key, so the key comparison always holds; the
            // result depends only on whether the stored value matches the device-bound hash.
            System.Tuple<string, string> pairStored = new System.Tuple<string, string>(pairMine.Item1, storedVal);
            if (StringHelper.IsNotNullOrEmpty(storedVal) && checkIfIAPHashPairIsValidForProduct(IAP_ID_VTS_PRO, pairStored))
            {
                return true;
            }
            return false;
        }

        public bool IsSubscribed()
        {
            return this.isSubscribed;
        }

        public string GetPrice()
        {
            return subscriptionPrice;
        }
    }
