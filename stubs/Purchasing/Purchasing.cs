// Stand-in for Unity IAP (UnityEngine.Purchasing): the configuration builder, the products and the
// listener, controller and extension interfaces the scripts use. The store behind them is
// StandIn.Store, which answers unpaid: a purchase fails unless a test's own call approved it.
// Every store answer comes on a later frame, as the real store's callbacks do.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum PurchaseFailureReason
    {
        ProductUnavailable,
        PaymentDeclined,
        UserCancelled
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; private set; }

        public string storeSpecificId { get; private set; }

        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }

        public string localizedTitle { get; internal set; }

        public string localizedDescription { get; internal set; }

        public string isoCurrencyCode { get; internal set; }

        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; private set; }

        public ProductMetadata metadata { get; private set; }

        public bool availableToPurchase { get { return true; } }

        public string transactionID { get; internal set; }

        /// <summary>Unity's unified receipt JSON: {"Store", "TransactionID", "Payload"}.</summary>
        public string receipt { get; internal set; }

        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] products) { all = products; }

        public Product[] all { get; private set; }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

        public Product purchasedProduct { get; private set; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);

        void OnInitializeFailed(InitializationFailureReason error);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product);

        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);

        void RegisterPurchaseDeferredListener(Action<Product> callback);
    }

    public interface IStoreConfiguration
    {
    }

    public interface IMicrosoftConfiguration : IStoreConfiguration
    {
        bool useMockBillingSystem { get; set; }
    }

    public interface IGooglePlayConfiguration : IStoreConfiguration
    {
        void SetPublicKey(string key);
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance() { return _instance; }
    }

    public class ConfigurationBuilder
    {
        private readonly StoreSettings _settings = new StoreSettings();

        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        public T Configure<T>() where T : IStoreConfiguration { return (T)(IStoreConfiguration)_settings; }

        /// <summary>Adds the definitions; a second one with an id already added is ignored.</summary>
        public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> definitions)
        {
            foreach (var d in definitions)
                if (products.All(p => p.id != d.id)) products.Add(d);
            return this;
        }

        // The settings change nothing: the stand-in's receipts carry no signature for a public key
        // to check, and there is no Microsoft store to mock.
        private class StoreSettings : IMicrosoftConfiguration, IGooglePlayConfiguration
        {
            public bool useMockBillingSystem { get; set; }

            public void SetPublicKey(string key) { }
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Answers the listener on a later frame: OnInitialized with the products, or OnInitializeFailed.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StandIn.Store.Initialize(listener, builder.products.ToList());
        }
    }

    /// <summary>The controller and extensions that one initialization hands to its listener.</summary>
    internal class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private readonly IStoreListener _listener;

        internal StoreController(IStoreListener listener, Product[] products)
        {
            _listener = listener;
            this.products = new ProductCollection(products);
        }

        public ProductCollection products { get; private set; }

        /// <summary>On a later frame: ProcessPurchase if the product was approved, else OnPurchaseFailed.</summary>
        public void InitiatePurchase(Product product)
        {
            StandIn.Store.Later(() =>
            {
                if (product == null || !products.all.Contains(product) || !product.availableToPurchase)
                    _listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                else if (!StandIn.Store.IsApproved(product.definition))
                    _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                else
                    Deliver(product);
            });
        }

        public void ConfirmPendingPurchase(Product product) { StandIn.Store.Confirm(product.definition); }

        public T GetExtension<T>() where T : IStoreExtension { return (T)(IStoreExtension)this; }

        /// <summary>On a later frame: every approved non-consumable through ProcessPurchase, then callback(true).</summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            StandIn.Store.Later(() =>
            {
                foreach (var product in products.all)
                    if (product.definition.type == ProductType.NonConsumable && StandIn.Store.IsApproved(product.definition))
                        Deliver(product);
                callback(true);
            });
        }

        // The stand-in store never defers a purchase (no "ask to buy"), so the listener is not called.
        public void RegisterPurchaseDeferredListener(Action<Product> callback) { }

        private void Deliver(Product product)
        {
            var purchase = StandIn.Store.Buy(product.definition);
            product.transactionID = purchase.TransactionId;
            product.receipt = purchase.Receipt;
            if (_listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
                StandIn.Store.Confirm(product.definition);
        }
    }
}
