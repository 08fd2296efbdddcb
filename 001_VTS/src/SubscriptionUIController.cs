/*
 * Gates paid features behind an in-app subscription on non-desktop platforms: Awake initializes
 * the purchase manager and sets up the buttons, Start shows the initial unsubscribed state, and
 * Subscribed(bool) stores a new status and refreshes the lock, blocker and message. On desktop the
 * manager component and this object are destroyed instead.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Purchasing;

public class SubscriptionUIController : MonoBehaviour
{
    public IAPManager manager;

    private bool subscribed = false;

    public GameObject IAPLock;
    public GameObject IAPButtonBlocker;

    public TextMeshProUGUI ExpiryText;

    public CodelessIAPButton SubscribeButton;
    public CodelessIAPButton RestoreSubscriptionButton;

    private void Awake()
    {
        if (PlatformHelper.IsDesktop)
        {
            Destroy(manager);
            Destroy(this.gameObject);
        }
        else
        {
            manager.Initialize();
            manager.gameObject.SetActive(true);
            SubscribeButton.enabled = true;
            if (PlatformHelper.IsIphone)
            {
                // The restore button is enabled only on iPhone; on other non-desktop platforms its
                // object is hidden.
                RestoreSubscriptionButton.enabled = true;
            }
            else
            {
                RestoreSubscriptionButton.gameObject.SetActive(false);
            }
        }
    }

    void Start()
    {
        UpdateUI();
    }

    public void Subscribed(bool newSubscriptionStatus)
    {
        subscribed = newSubscriptionStatus;
        UpdateUI();
    }

    void UpdateUI()
    {
        // Lock and blocker are always in opposite states: unsubscribed shows the lock, subscribed
        // shows the blocker.
        IAPLock.SetActive(!subscribed);
        IAPButtonBlocker.SetActive(subscribed);

        string price = StringHelper.Emphasis(manager.GetPrice() ?? "");

        if (subscribed)
        {
            ExpiryText.text = L.GetString("thank_you_for_purchase");
        }
        else
        {
            ExpiryText.text = L.GetString("please_buy_vts_pro");
        }
    }
}
