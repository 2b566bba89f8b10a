/*
 * Singleton Unity component that sets up Unity Purchasing, sends every store purchase through a
 * remote validation step and reports results through events. Init wraps each product definition in
 * a ProductWrapper keyed by id and loads saved non-consumable ids before starting store
 * initialization. OnInitialized then binds store products to those wrappers, raises InitSucceeded
 * and revalidates receipts not yet marked purchased. LaunchPurchase pings the validator before
 * asking the store to buy. ProcessPurchase leaves each transaction pending until validation
 * succeeds and the PurchaseSucceeded handlers return. A restore creates a PurchaseRestorer that
 * waits for all validations started meanwhile.
 */
namespace DRARITEC.IAP
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using UnityEngine;
    using UnityEngine.Purchasing;

    internal class IAPManager : MonoBehaviour, IIAPManager, IStoreListener
    {
        public event Action InitSucceeded;
        public event Action InitFailed;

        /// <summary>
        /// Raised both for new purchases and for receipts revalidated after initialization, after
        /// the purchase is saved and before it is confirmed to the store.
        /// </summary>
        public event Action<IProduct> PurchaseSucceeded;
        public event Action<IProduct> PurchaseFailed;
        /// <summary>
        /// Raised only when the store reports UserCancelled; other store failures raise
        /// PurchaseFailed.
        /// </summary>
        public event Action<IProduct> PurchaseCanceled;

        public event Action RestoreSucceeded;
        public event Action RestoreFailed;


        /// <summary>
        /// PlayerPrefs key holding the ids of purchased non-consumables, each followed by ';'.
        /// </summary>
        private const string Key = "TempData2";
        /// <summary>
        /// PlayerPrefs flag set to 1 after a restore that succeeds.
        /// </summary>
        private const string FirstRestore = "first_restore";
        /// <summary>
        /// Assigned only by the Instance getter.
        /// </summary>
        private static IAPManager _instance;

        /// <summary>
        /// Null until OnInitialized runs, which is why the public calls check Inited first.
        /// </summary>
        private IStoreController _storeController; 
        private IAppleExtensions _appleExtensions;

        private PurchaseValidator _validator;
        /// <summary>
        /// Non-null exactly while a restore runs; RestoreInProgress reads this.
        /// </summary>
        private PurchaseRestorer _restorer;

        /// <summary>
        /// Built in Init; Dictionary.Add throws if two definitions share an id, and every method
        /// here that reads it throws before Init.
        /// </summary>
        private Dictionary<string, ProductWrapper> _products;

        // IAPManager

        public bool Inited { get; private set; }
        /// <summary>
        /// Set in LaunchPurchase and cleared on a failed ping, in OnPurchaseFailed, or when a
        /// validation started by ProcessPurchase completes without a throwing handler.
        /// </summary>
        public bool PurchaseInProgress { get; private set; }
        public bool RestoreInProgress { get { return _restorer != null; } }

        /// <summary>
        /// The first access creates a GameObject and adds this component, whose Awake runs during
        /// AddComponent, so the object is already kept across scene loads when it is returned.
        /// </summary>
        public static IIAPManager Instance {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("IAPManager");
                    _instance = go.AddComponent<IAPManager>();
                }
                return _instance;
            }
        }

        public void Awake()
        {
            DontDestroyOnLoad(this);
        }

        /// <summary>
        /// Products must exist before UnityPurchasing.Initialize, because OnInitialized and
        /// ProcessPurchase look wrappers up by id.
        /// </summary>
        public void Init(string validationAppId, string goolgePlayPublicKey, params ProductDefinition[] productDefinitions)
        {
            _validator = new PurchaseValidator(validationAppId);
            CreateProducts(productDefinitions);

            var module = StandardPurchasingModule.Instance();
            var builder = ConfigurationBuilder.Instance(module);
            // Debug builds use the mock billing system on the Microsoft store.
            builder.Configure<IMicrosoftConfiguration>().useMockBillingSystem = Debug.isDebugBuild;
            builder.Configure<IGooglePlayConfiguration>().SetPublicKey(goolgePlayPublicKey);
            builder.AddProducts(productDefinitions);
            UnityPurchasing.Initialize(this, builder);
        }

        private void CreateProducts(ProductDefinition[] productDefinitions)
        {
            _products = new Dictionary<string, ProductWrapper>();
            foreach (var productDefinition in productDefinitions)
            {
                var productWrapper = new ProductWrapper(productDefinition);
                _products.Add(productWrapper.Id, productWrapper);
            }

            // Runs after every wrapper exists so saved ids can be matched; saved ids with no
            // current definition are ignored.
            ReadPurchasedNonConsumables();
        }

        /// <summary>
        /// Throws IAPException when not initialized, when a purchase is running or when the product
        /// can't be bought. The cast fails for any IProduct that did not come from GetProducts. The
        /// outcome arrives later through ProcessPurchase or OnPurchaseFailed.
        /// </summary>
        public void LaunchPurchase(IProduct product)
        {
            if (!Inited)
            {
                throw new IAPException("IAP is not initialized");
            }

            if (PurchaseInProgress)
            {
                throw new IAPException("Purchase already in progress");
            }

            // CanBePurchased is false for products that have no store product, are unavailable in
            // the store or are already marked purchased, including saved non-consumables.
            if (!product.CanBePurchased)
            {
                throw new IAPException("Product can't be purchased");
            }

            var wrapper = (ProductWrapper) product;
            // Set before the ping starts, so a second call made while waiting for the ping is
            // rejected.
            PurchaseInProgress = true;
            _validator.Ping((success) =>
            {
                if (!success)
                {
                    PurchaseInProgress = false;
                    if (PurchaseFailed != null)
                    {
                        PurchaseFailed(wrapper);
                    }
                    return;
                }
                // Reached only when the ping succeeded; the flag stays set until the store
                // answers.
                _storeController.InitiatePurchase(wrapper.Product);
            });
            
        }

        /// <summary>
        /// Restore goes through the Apple extension obtained in OnInitialized.
        /// </summary>
        public void RestorePurchases()
        {
            if (!Inited)
            {
                throw new IAPException("IAP is not initialized");
            }

            if (RestoreInProgress)
            {
                throw new IAPException("Restore already in progress");
            }

            // Created before RestoreTransactions, so each ProcessPurchase the restore causes
            // registers its validation with the restorer.
            _restorer = new PurchaseRestorer();
            _restorer.RestoreFinsihed += OnTransactionsRestored;
            _appleExtensions.RestoreTransactions(_restorer.OnTransactionsRestored);
        }

        /// <summary>
        /// Returns every configured wrapper, including those with no bound store product.
        /// </summary>
        public IEnumerable<IProduct> GetProducts()
        {
            return _products.Values.Cast<IProduct>();
        }

        // IStoreListener

        void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            _storeController = controller;
            _appleExtensions = extensions.GetExtension<IAppleExtensions>();
            _appleExtensions.RegisterPurchaseDeferredListener(OnDeferred);

            // Each store product is attached to the wrapper with the same id. A wrapper with no
            // store product keeps a null Product, so its store values stay empty and it can't be
            // purchased.
            foreach (var product in controller.products.all)
            {
                var productWrapper = GetProductWrapperById(product.definition.id);
                if (productWrapper != null)
                {
                    productWrapper.Product = product;
                }
                else
                {
                    Debug.LogError("Product definition not found for product \"" + product.definition.id + "\"");
                }
            }

            Inited = true;
            if (InitSucceeded != null)
            {
                InitSucceeded();
            }

            // Runs after InitSucceeded, so handlers see products before any revalidated purchase
            // is reported.
            RevalidateProductsIfNeeded();
        }

        /// <summary>
        /// Every failure reason ends with InitFailed; only AppNotKnown logs a hint, and Inited
        /// stays false.
        /// </summary>
        void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
        {
            switch (error)
            {
                case InitializationFailureReason.AppNotKnown:
                    Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
                    break;
                case InitializationFailureReason.PurchasingUnavailable:
                    break;
                case InitializationFailureReason.NoProductsAvailable:
                    break;
            }

            if (InitFailed != null)
            {
                InitFailed();
            }
        }

        /// <summary>
        /// Always returns Pending, so the store keeps the transaction until ConfirmPendingPurchase
        /// is called after a successful validation. An unknown id is only logged and never
        /// confirmed.
        /// </summary>
        PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs args)
        {
            var id = args.purchasedProduct.definition.id;
            var wrapper = GetProductWrapperById(id);

            if (wrapper != null)
            {
                if (_restorer != null)
                {
                    // While a restore runs, the restorer counts this validation so it does not
                    // report completion before it ends.
                    _restorer.PurchaseValidationStarted(wrapper);
                }

                _validator.ValidatePurchase(wrapper, (success) =>
                {
                    if (success)
                    {
                        wrapper.IsPurchased = true;

                        // The purchase is saved before the handlers run.
                        WritePurchasedNonConsumables();

                        try
                        {
                            if (PurchaseSucceeded != null)
                            {
                                PurchaseSucceeded(wrapper);
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError("Exception in client code: " + ex);
                            // A throwing handler skips the confirmation, the consumable reset, the
                            // PurchaseInProgress reset and the restorer notification, and the
                            // transaction stays pending.
                            return;
                        }

                        _storeController.ConfirmPendingPurchase(wrapper.Product);

                        if (wrapper.ProductType == ProductType.Consumable)
                        {
                            // Consumables are marked unpurchased again after confirmation, so
                            // CanBePurchased allows buying them again.
                            wrapper.IsPurchased = false;
                        }
                    }
                    else
                    {
                        // During a restore, per-product failures are not raised; the restorer
                        // folds them into the restore result.
                        if (_restorer == null && PurchaseFailed != null)
                        {
                            PurchaseFailed(wrapper);
                        }
                    }
                    
                    PurchaseInProgress = false;

                    if (_restorer != null)
                    {
                        _restorer.PurchaseValidationFinished(wrapper, success);
                    }
                });
            }

            return PurchaseProcessingResult.Pending;
        }

        /// <summary>
        /// PurchaseInProgress is cleared before the lookup, so a failure for an unknown id still
        /// unblocks new purchases.
        /// </summary>
        void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            var wrapper = GetProductWrapperById(product.definition.id);
            PurchaseInProgress = false;

            if (wrapper == null)
            {
                return;
            }

            if (failureReason == PurchaseFailureReason.UserCancelled)
            {
                if (PurchaseCanceled != null)
                {
                    PurchaseCanceled(wrapper);
                }
                return;
            }

            if (PurchaseFailed != null)
            {
                PurchaseFailed(wrapper);
            }
        }

        /// <summary>
        /// Validates every product whose store record has a receipt but which is not marked
        /// purchased. A success follows the same save, notify, confirm and reset steps as
        /// ProcessPurchase; a failure is silent.
        /// </summary>
        private void RevalidateProductsIfNeeded()
        {
            foreach (var pair in _products)
            {
                var wrapper = pair.Value;
                if (!wrapper.Product.hasReceipt || wrapper.IsPurchased)
                {
                    continue;
                }

                _validator.ValidatePurchase(wrapper, (success) =>
                {
                    if (!success)
                    {
                        return;
                    }

                    wrapper.IsPurchased = true;

                    WritePurchasedNonConsumables();

                    try
                    {
                        if (PurchaseSucceeded != null)
                        {
                            PurchaseSucceeded(wrapper);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("Exception in client code: " + ex);
                        return;
                    }

                    _storeController.ConfirmPendingPurchase(wrapper.Product);

                    if (wrapper.ProductType == ProductType.Consumable)
                    {
                        wrapper.IsPurchased = false;
                    }
                });
            }
        }

        protected void OnApplicationPause(bool pause)
        {
        }

        /// <summary>
        /// Logs and returns null for an unknown id; callers treat null as a product to ignore.
        /// </summary>
        private ProductWrapper GetProductWrapperById(string id)
        {
            ProductWrapper wrapper;
            if (!_products.TryGetValue(id, out wrapper))
            {
                Debug.LogError("Unknown product: " + id);
                return null;
            }
            return wrapper;
        }

        private void OnDeferred(Product item)
        {
        }

        /// <summary>
        /// _restorer is unsubscribed and cleared before the events fire, so RestoreInProgress is
        /// false in handlers and a handler may start a new restore.
        /// </summary>
        private void OnTransactionsRestored(bool success)
        {
            _restorer.RestoreFinsihed -= OnTransactionsRestored;
            _restorer = null;

            if (success)
            {
                PlayerPrefs.SetInt(FirstRestore, 1);
                PlayerPrefs.Save();
                if (RestoreSucceeded != null)
                {
                    RestoreSucceeded();
                }
            }
            else if (RestoreFailed != null)
            {
                RestoreFailed();
            }
        }

        /// <summary>
        /// Rewrites the whole list from current state. For example, with a purchased non-consumable
        /// "a", an unpurchased non-consumable "b" and a consumable "c", it stores "a;". With none
        /// purchased it stores an empty string.
        /// </summary>
        private void WritePurchasedNonConsumables()
        {
            var builder = new StringBuilder();
            foreach (var pair in _products)
            {
                var wrapper = pair.Value;
                if (wrapper.ProductType == ProductType.NonConsumable && wrapper.IsPurchased)
                {
                    builder.Append(wrapper.Id).Append(";");
                }
            }

            PlayerPrefs.SetString(Key, builder.ToString());
            PlayerPrefs.Save();
        }

        private void ReadPurchasedNonConsumables()
        {
            // An empty or missing value leaves every wrapper as it is. Splitting with
            // RemoveEmptyEntries drops the trailing ';', so "a;" gives just "a".
            var data = PlayerPrefs.GetString(Key, string.Empty);
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            var ids = data.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var id in ids)
            {
                ProductWrapper wrapper;
                if (_products.TryGetValue(id, out wrapper))
                {
                    wrapper.IsPurchased = true;
                }
            }
        }
    }
}
