/*
 * Runs in-app purchases, restores and price lookups from one persistent scene object that wraps
 * IAPManager's events in UniRx observables. Purchase and RestorePurchases each run Initialize
 * before their own store step, then report back through callbacks. A shared _isPurchasing flag and
 * the loading overlay cover each such chain while it runs. Successful purchases are saved to
 * CoreData, and every PurchaseSucceeded event from IAPManager is also pushed to the Purchased
 * stream. Errors become cancel or failure callbacks and, for some causes, an info window.
 */
using DRARITEC.IAP;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;

public class StoreManager : MonoBehaviour
{
    /// <summary>
    /// Each value is a key in StoreManagerUtility.InAppIds; the zero value MINIGAME_PACK1 is also
    /// what IdToType returns for an ID not in that table.
    /// </summary>
    public enum ePurchase
    {
        MINIGAME_PACK1,
        MINIGAME_PACK2,
        BACKS_PACK1,
        STICKERS,
    }

    /// <summary>
    /// Seconds allowed per step; initialization and purchase get separate timeouts, so a purchase
    /// that also has to initialize can run up to 60 seconds before a TimeoutException.
    /// </summary>
    private const int RequestTimeOut = 30;

    private GameObject _loading;
    private InfoWindow _info;

    private IAPManager _iapManager;

    /// <summary>
    /// Emits the purchase type for every PurchaseSucceeded event raised by IAPManager, not only
    /// those started through Purchase, and completes when this object is destroyed.
    /// </summary>
    private readonly ISubject<ePurchase> _purchased = new Subject<ePurchase>();

    /// <summary>
    /// True while a purchase or restore chain is subscribed; during that time further Purchase and
    /// RestorePurchases calls return without invoking any callback.
    /// </summary>
    private bool _isPurchasing;
    protected static StoreManager instance = null;

    public static StoreManager Instance
    {
        get
        {
            if (instance == null)
            {
                // Adding the component runs Awake right away, which also stores the new component
                // in instance.
                instance = new GameObject("StoreManager", typeof(StoreManager)).GetComponent<StoreManager>();
            }
            return instance;
        }
    }

    public IObservable<StoreManager.ePurchase> Purchased => _purchased;

    private void Awake()
    {
        // A second StoreManager removes only its own component, and the first one stays the
        // singleton.
        if (instance != null && instance != this)
        {
            Destroy(this);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);

        // Both windows are parented under this object so they survive scene loads with it, and
        // they start hidden.
        _loading = Instantiate(Resources.Load(WindowManager.PrefabWindowName(WindowManager.eWindow.LOADING))) as GameObject;
        if (_loading != null)
        {
            _loading.transform.SetParent(transform, true);
            _loading.SetActive(false);
        }

        _info = (Instantiate(Resources.Load(WindowManager.PrefabWindowName(WindowManager.eWindow.INFO))) as GameObject).GetComponent<InfoWindow>();
        if (_info != null)
        {
            _info.transform.SetParent(transform, true);
            _info.gameObject.SetActive(false);
        }

        _iapManager = IAPManager.Instance as IAPManager;
    }

    private void Start()
    {
        // Only the surviving singleton subscribes, so each success event is handled once here.
        if (Instance != this)
        {
            return;
        }

        _iapManager.PurchaseSucceeded += OnPurchaseSucceeded;
    }

    private void OnDestroy()
    {
        if (_iapManager)
        {
            _iapManager.PurchaseSucceeded -= OnPurchaseSucceeded;
        }
        // Completing the subject tells Purchased subscribers that no more purchases will arrive.
        _purchased.OnCompleted();
    }

    private void OnPurchaseSucceeded(IProduct product)
    {
        // Runs alongside the handlers in Purchase(string), so the purchase is saved on every
        // success event, including ones with no pending request.
        var purchase = StoreManagerUtility.IdToType(product.Id);
        CoreData.Instance.SavePurchases(new List<ePurchase> { purchase });
        _purchased.OnNext(purchase);
    }

    public void ShowInfo(InfoWindow.eType type)
    {
        _info.Init(type);
        // Hides the overlay so it does not cover the info window.
        HideLoading();
        WindowManager.Instance.Open(_info.gameObject, false);
    }

    protected void ShowLoading()
    {
        if (_loading != null)
        {
            _loading.SetActive(true);
        }
    }

    protected void HideLoading()
    {
        if (_loading != null)
        {
            _loading.SetActive(false);
        }
    }

    public void Purchase(ePurchase purchaseType, Action<List<ePurchase>> onSuccess, Action onFailed,
        Action onCancel, bool fromShop = false)
    {
        if (_isPurchasing)
        {
            return;
        }

        // Offline calls fail at once, without starting the chain, showing the overlay or setting
        // _isPurchasing.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            onFailed?.Invoke();
            return;
        }

        Initialize().Concat(Purchase(StoreManagerUtility.InAppIds[purchaseType]))
            .DoOnSubscribe(() =>
            {
                // The flag and overlay are set only when the chain is subscribed, and Finally
                // clears them after completion, error or timeout.
                _isPurchasing = true;
                ShowLoading();
            })
            .Finally(() =>
            {
                _isPurchasing = false;
                HideLoading();
            })
            .Subscribe(_ =>
        {
        },
        e =>
        {
            // A store cancellation arrives as OperationCanceledException from Purchase(string) and
            // is reported through onCancel, with no info window.
            if (e is OperationCanceledException)
            {
                onCancel?.Invoke();
            }
            else
            {
                onFailed?.Invoke();
                // The checks run in order and at most one window opens: offline shows ERROR, an
                // Android device whose WebManager.Id equals the unique device id shows
                // ADD_GOOGLE_ACCOUNT, a timeout shows ERROR, and any other error only calls
                // onFailed.
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    ShowInfo(InfoWindow.eType.ERROR);
                }
                else if (WebManager.Id == AndroidAuthManager.UniqueDeviceId &&
                         Application.platform == RuntimePlatform.Android)
                {
                    ShowInfo(InfoWindow.eType.ADD_GOOGLE_ACCOUNT);
                }
                else if (e is TimeoutException)
                {
                    ShowInfo(InfoWindow.eType.ERROR);
                }
            }
        },
        () =>
        {
            // Completion covers both a fresh purchase and a product the store already reports as
            // bought.
            onSuccess?.Invoke(new List<ePurchase> { purchaseType });
        });
    }

    private IObservable<Unit> Purchase(string productId)
    {
        // Initialization must already be finished; otherwise the observable fails with
        // InvalidOperationException and the store is not contacted.
        if (!_iapManager.Inited)
        {
            return Observable.Throw<Unit>(new InvalidOperationException("You should initialize first"));
        }
        var product = GetById(productId);
        // An already owned product is saved and the observable completes at once, with no store
        // dialog.
        if (product.IsPurchased)
        {
            CoreData.Instance.SavePurchases(new List<ePurchase> { StoreManagerUtility.IdToType(productId) });
            return Observable.Empty<Unit>();
        }

        return Observable.Create<Unit>(observable =>
            {
                // Any cancel event fails this request, whatever product it names.
                Action<IProduct> cancel = productCancel =>
                {
                    observable.OnError(new OperationCanceledException());
                };
                Action<IProduct> complete = product1 =>
                {
                    // A success or failure for a different product also ends this request with an
                    // error, so only the requested ID can complete it.
                    if (product1.Id == productId)
                    {
                        CoreData.Instance.SavePurchases(new List<ePurchase> { StoreManagerUtility.IdToType(productId) });
                        observable.OnCompleted();
                    }
                    else
                    {
                        observable.OnError(new Exception($"Success! Incorrect id for inapp: {product1.Id} expected: {productId}"));
                    }
                };
                Action<IProduct> fail = product1 =>
                {
                    if (product1.Id == productId)
                    {
                        observable.OnError(new Exception("Can't purchase"));
                    }
                    else
                    {
                        observable.OnError(new Exception($"Failed! Incorrect id for inapp: {product1.Id} expected: {productId}"));
                    }
                };

                // Handlers are attached before LaunchPurchase so an event raised during the call
                // is still caught; the disposable detaches them after completion, error or
                // timeout.
                _iapManager.PurchaseFailed += fail;
                _iapManager.PurchaseCanceled += cancel;
                _iapManager.PurchaseSucceeded += complete;
                _iapManager.LaunchPurchase(product);

                return Disposable.Create(() =>
                {
                    _iapManager.PurchaseFailed -= fail;
                    _iapManager.PurchaseCanceled -= cancel;
                    _iapManager.PurchaseSucceeded -= complete;
                });
            })
            .Timeout(TimeSpan.FromSeconds(RequestTimeOut));
    }

    private IProduct GetById(string id)
    {
        // Returns null when no loaded product has that ID.
        return _iapManager.GetProducts().FirstOrDefault(x => x.Id == id);
    }

    public IObservable<Unit> Initialize()
    {
        // Once the store is inited, the observable completes immediately, so callers can always
        // put Initialize first in a chain.
        if (_iapManager.Inited)
        {
            return Observable.Empty<Unit>();
        }
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return Observable.Throw<Unit>(new Exception("No internet connection"));
        }

        return Observable.Create<Unit>(observer =>
            {
                Action success = () => { observer.OnCompleted(); };
                Action failed = () =>
                {
                    observer.OnError(new Exception("Failed initialization"));
                };

                // InitSucceeded completes and InitFailed errors; disposal removes both handlers,
                // including after a timeout.
                _iapManager.InitSucceeded += success;
                _iapManager.InitFailed += failed;
                _iapManager.Init(StoreManagerUtility.ValidationId, StoreManagerUtility.GooglePlayPublicKey,
                    StoreManagerUtility.ProductDefinitions);

                return Disposable.Create(() =>
                {
                    _iapManager.InitSucceeded -= success;
                    _iapManager.InitFailed -= failed;
                });
            })
            .Timeout(TimeSpan.FromSeconds(RequestTimeOut));
    }

    public void RestorePurchases(Action<List<ePurchase>> onSuccess, Action onFailed)
    {
        if (_isPurchasing)
        {
            return;
        }

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            onFailed?.Invoke();
            return;
        }

        Initialize().Concat(Restore())
            .DoOnSubscribe(() =>
            {
                _isPurchasing = true;
                ShowLoading();
            })
            .Finally(() =>
            {
                _isPurchasing = false;
                HideLoading();
            })
            .Subscribe(_ =>
        {
        },
        e =>
        {
            // Any error, including a timeout, only invokes onFailed; no info window opens here.
            onFailed?.Invoke();
        },
        () =>
        {
            if (onSuccess != null)
            {
                // The list is read back from every product the store now marks as purchased;
                // saving and the callback are both skipped when onSuccess is null.
                var products = _iapManager.GetProducts().Where(x => x.IsPurchased)
                    .Select(x => StoreManagerUtility.IdToType(x.Id)).ToList();
                CoreData.Instance.SavePurchases(products);
                onSuccess(products);
            }
        });
    }

    private IObservable<Unit> Restore()
    {
        return Observable.Create<Unit>(observable =>
            {
                Action onSuccessRestore = () =>
                {
                    observable.OnCompleted();
                };
                Action onFailed = () =>
                {
                    observable.OnError(new Exception("Error while restoring"));
                };

                _iapManager.RestoreSucceeded += onSuccessRestore;
                _iapManager.RestoreFailed += onFailed;
                // RestoreSucceeded completes and RestoreFailed errors; both handlers are removed
                // when the observable ends.
                _iapManager.RestorePurchases();

                return Disposable.Create(() =>
                {
                    _iapManager.RestoreSucceeded -= onSuccessRestore;
                    _iapManager.RestoreFailed -= onFailed;
                });
            })
            .Timeout(TimeSpan.FromSeconds(RequestTimeOut));
    }

    public void RequestDescriptions(Action<Dictionary<ePurchase, string>> onSuccess, Action onFailed)
    {
        // This is not guarded by _isPurchasing and shows no overlay, so it can run alongside a
        // purchase.
        Initialize().Subscribe(
            _ => { },
            e =>
            {
                onFailed?.Invoke();
            },
            () =>
            {
                if (onSuccess == null)
                {
                    return;
                }
                var products = _iapManager.GetProducts();
                var productsInfo = new Dictionary<ePurchase, string>();
                foreach (var product in products)
                {
                    // Each product's localized price is stored under its type; an ID missing from
                    // InAppIds maps to MINIGAME_PACK1, and a later product with the same type
                    // replaces the earlier entry.
                    productsInfo[StoreManagerUtility.IdToType(product.Id)] = product.LocalizedPrice;
                }
                onSuccess(productsInfo);
            });
    }
}
