// Stand-in for the engine's in-app purchasing package (UnityEngine.Purchasing): no store is reachable, so the default
// catalog is empty, nothing is owned, product fetches fail and every purchase fails as "purchasing unavailable".
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable = 0, NonConsumable = 1, Subscription = 2 }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable = 0, ExistingPurchasePending = 1, ProductUnavailable = 2, SignatureInvalid = 3, UserCancelled = 4,
        PaymentDeclined = 5, DuplicateTransaction = 6, ValidationFailure = 7, Unknown = 8, NoProductsAvailable = 9
    }

    public partial class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            storeSpecificId = id;
            this.type = type;
        }

        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
        public bool enabled { get { return true; } }
    }

    public partial class ProductMetadata
    {
        public string localizedPriceString { get; set; } = "";
        public string localizedTitle { get; set; } = "";
        public string localizedDescription { get; set; } = "";
        public string isoCurrencyCode { get; set; } = "";
        public decimal localizedPrice { get; set; }
    }

    public partial class Product
    {
        public Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase { get { return false; } }
        public bool hasReceipt { get { return false; } }
        public string receipt { get { return null; } }
        public string transactionID { get { return null; } }
    }

    public partial class ProductCatalogItem
    {
        public string id;
        public ProductType type;
    }

    public partial class ProductCatalog
    {
        private readonly List<ProductCatalogItem> products = new List<ProductCatalogItem>();

        public bool enableCodelessAutoInitialization;

        public ICollection<ProductCatalogItem> allProducts { get { return products; } }
        public ICollection<ProductCatalogItem> allValidProducts { get { return products.FindAll(p => p != null && !string.IsNullOrEmpty(p.id)); } }

        public static ProductCatalog LoadDefaultCatalog()
        {
            return new ProductCatalog();
        }

        public void Add(ProductCatalogItem item)
        {
            products.Add(item);
        }
    }

    public partial interface IPurchasedProductInfo
    {
        string productId { get; }
        string subscriptionInfo { get; }
    }

    public partial interface IOrderInfo
    {
        string Receipt { get; }
        string TransactionID { get; }
        List<IPurchasedProductInfo> PurchasedProductInfo { get; }
    }

    public abstract partial class Order
    {
        protected Order(IOrderInfo info)
        {
            Info = info;
        }

        public IOrderInfo Info { get; }
    }

    public partial class PendingOrder : Order
    {
        public PendingOrder(IOrderInfo info) : base(info)
        {
        }
    }

    public partial class ConfirmedOrder : Order
    {
        public ConfirmedOrder(IOrderInfo info) : base(info)
        {
        }
    }

    public partial class DeferredOrder : Order
    {
        public DeferredOrder(IOrderInfo info) : base(info)
        {
        }
    }

    public partial class FailedOrder : Order
    {
        public FailedOrder(PurchaseFailureReason reason, string details) : base(null)
        {
            FailureReason = reason;
            Details = details;
        }

        public PurchaseFailureReason FailureReason { get; }
        public string Details { get; }
    }

    public partial class CodelessIAPButton : MonoBehaviour
    {
        [Serializable] public partial class OnProductFetchedEvent : UnityEvent<Product> { }
        [Serializable] public partial class OnProductFetchFailedEvent : UnityEvent<ProductDefinition, string> { }
        [Serializable] public partial class OnPurchaseFetchedEvent : UnityEvent<Order> { }
        [Serializable] public partial class OnOrderPendingEvent : UnityEvent<PendingOrder> { }
        [Serializable] public partial class OnOrderConfirmedEvent : UnityEvent<ConfirmedOrder> { }
        [Serializable] public partial class OnOrderDeferredEvent : UnityEvent<DeferredOrder> { }
        [Serializable] public partial class OnPurchaseFailedEvent : UnityEvent<FailedOrder> { }

        public string productId;
        public OnProductFetchedEvent onProductFetched = new OnProductFetchedEvent();
        public OnProductFetchFailedEvent onProductFetchFailed = new OnProductFetchFailedEvent();
        public OnPurchaseFetchedEvent onPurchaseFetched = new OnPurchaseFetchedEvent();
        public OnOrderPendingEvent onOrderPending = new OnOrderPendingEvent();
        public OnOrderConfirmedEvent onOrderConfirmed = new OnOrderConfirmedEvent();
        public OnOrderDeferredEvent onOrderDeferred = new OnOrderDeferredEvent();
        public OnPurchaseFailedEvent onPurchaseFailed = new OnPurchaseFailedEvent();

        private void Start()
        {
            onProductFetchFailed.Invoke(new ProductDefinition(productId, ProductType.Subscription), "No store available");
        }

        public void PurchaseProduct()
        {
            onPurchaseFailed.Invoke(new FailedOrder(PurchaseFailureReason.PurchasingUnavailable, "No store available"));
        }

        public void RestorePurchases()
        {
        }
    }
}
