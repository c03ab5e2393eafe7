/*
 * Wraps Unity IAP for the App Store. StoreListenerIOS registers a fixed set of hint, undo,
 * ad-free, hint-free, undo-free and theme products, plus every non-free stage set, and then
 * receives the store's callbacks. Callers go through the static GameIAPManagerIOS, which forwards
 * every call to one shared listener. A buy call stores the caller's success and fail delegates in
 * fields and starts the purchase. The later ProcessPurchase or OnPurchaseFailed callback invokes
 * and clears them, so only one purchase's delegates are held at a time. Init delegates are kept
 * separately and cleared after either initialization outcome.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class StoreListenerIOS : IStoreListener
{
    /// <summary>
    /// Both are set only by OnInitialized, and IsInitialized requires both to be non-null.
    /// </summary>
    private IStoreController controller;
    private IExtensionProvider extensions;

    /// <summary>
    /// Delegates for the purchase in flight. A new buy call overwrites them, and DoSuccessDel or
    /// DoFailDel clears both after one call.
    /// </summary>
    public GameIAPManager.IAPSuccessDelegate successDel;
    public GameIAPManager.IAPFailDelegate failDel;

    /// <summary>
    /// Set only by RestorePurchase when the store is not ready. OnInitialized or OnInitializeFailed
    /// runs the matching one once and then clears both.
    /// </summary>
    public GameIAPManager.IAPSuccessDelegate initSuccessDel;
    public GameIAPManager.IAPFailDelegate initFailDel;

    public bool IsInitialized
    {
        get { return controller != null && extensions != null; }
    }

    #region Setup IAP
    /// <summary>
    /// Returns at once when already initialized. Otherwise it builds a configuration and hands it,
    /// with this listener, to UnityPurchasing, whose result arrives later through OnInitialized or
    /// OnInitializeFailed. Calling again before that result arrives starts another initialization,
    /// since IsInitialized is still false.
    /// </summary>
    public void Init()
    {
        if (IsInitialized)
        {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Each product uses the same string as its internal id and as its App Store id.
        builder.AddProduct(GameIAPManager.HINT_10_ITEM_ID, ProductType.Consumable, new IDs
        {
            { GameIAPManager.HINT_10_ITEM_ID, AppleAppStore.Name }
        });

        builder.AddProduct(GameIAPManager.HINT_50_ITEM_ID, ProductType.Consumable, new IDs
        {
            { GameIAPManager.HINT_50_ITEM_ID, AppleAppStore.Name }
        });


        builder.AddProduct(GameIAPManager.HINT_100_ITEM_ID, ProductType.Consumable, new IDs
        {
            { GameIAPManager.HINT_100_ITEM_ID, AppleAppStore.Name }
        });

        builder.AddProduct(GameIAPManager.UNDO_20_ITEM_ID, ProductType.Consumable, new IDs
        {
            { GameIAPManager.UNDO_20_ITEM_ID, AppleAppStore.Name }
        });


        builder.AddProduct(GameIAPManager.UNDO_100_ITEM_ID, ProductType.Consumable, new IDs
        {
            { GameIAPManager.UNDO_100_ITEM_ID, AppleAppStore.Name }
        });

        builder.AddProduct(GameIAPManager.UNDO_200_ITEM_ID, ProductType.Consumable, new IDs
        {
            { GameIAPManager.UNDO_200_ITEM_ID, AppleAppStore.Name }
        });

        // Non-consumable products keep a receipt, which BuyItemNonConsumable checks so that an
        // owned item is not bought twice.
        builder.AddProduct(GameIAPManager.AD_FREE_ITEM_NAME, ProductType.NonConsumable, new IDs
        {
            { GameIAPManager.AD_FREE_ITEM_NAME, AppleAppStore.Name }
        });

        builder.AddProduct(GameIAPManager.HINT_FREE_ITEM_NAME, ProductType.NonConsumable, new IDs
        {
            { GameIAPManager.HINT_FREE_ITEM_NAME, AppleAppStore.Name }
        });

        builder.AddProduct(GameIAPManager.UNDO_FREE_ITEM_NAME, ProductType.NonConsumable, new IDs
        {
            { GameIAPManager.UNDO_FREE_ITEM_NAME, AppleAppStore.Name }
        });

        builder.AddProduct(GameIAPManager.ALL_THEME_ITEM_NAME, ProductType.NonConsumable, new IDs
        {
            { GameIAPManager.ALL_THEME_ITEM_NAME, AppleAppStore.Name }
        });

        // Only sets whose isFree is false become purchasable products, keyed by the set's key.
        // StageManager's set list is read at the moment Init runs.
        var sets = StageManager.Instance.Sets;
        for (int i = 0; i < sets.Count; ++i)
        {
            if (!sets[i].isFree)
            {
                builder.AddProduct(sets[i].key, ProductType.NonConsumable, new IDs
                {
                    { sets[i].key, GooglePlay.Name }
                });
            }
        }

        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Stores the controller and extensions so IsInitialized turns true, then runs the pending init
    /// success delegate, if any, exactly once.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.controller = controller;
        this.extensions = extensions;

        if (initSuccessDel != null)
        {
            initSuccessDel();
        }
        initSuccessDel = null;
        initFailDel = null;
    }

    /// <summary>
    /// The fail delegate gets code 0 and the reason's name. Both init delegates are dropped so a
    /// later retry starts without stale callbacks.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogError("IAP Initialize Error : " + error);

        if (initFailDel != null)
        {
            initFailDel(0, error.ToString());
        }
        initSuccessDel = null;
        initFailDel = null;
    }

    /// <summary>
    /// Both purchase delegates are cleared after the call, so a second callback for the same
    /// purchase invokes nothing.
    /// </summary>
    void DoFailDel(int resultCode, string resultMsg)
    {
        if (failDel != null)
        {
            failDel(resultCode, resultMsg);
        }
        failDel = null;
        successDel = null;
    }

    void DoSuccessDel()
    {
        if (successDel != null)
        {
            successDel();
        }
        failDel = null;
        successDel = null;
    }

    /// <summary>
    /// Called by Unity IAP for each completed transaction. The receipt is parsed as JSON only to
    /// log its payload. Non-consumables are marked owned through GameIAPManager.SetPurchased, while
    /// consumables go to ProvideConsumedItem with this listener's delegate runners. Returning
    /// Complete tells the store the transaction is finished.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        PurchaseReceipt receiptResult = JsonUtility.FromJson<PurchaseReceipt>(e.purchasedProduct.receipt);
        Debug.Log("Payload : " + receiptResult.Payload);

        AnalyticsManager.Instance.PurchaseEvent(e.purchasedProduct.transactionID, e.purchasedProduct.definition.id,
            (float)e.purchasedProduct.metadata.localizedPrice, e.purchasedProduct.metadata.isoCurrencyCode);

        if (e.purchasedProduct.definition.type == ProductType.NonConsumable)
        {
            GameIAPManager.SetPurchased(e.purchasedProduct.definition.id);
        }
        else
        {
            GameIAPManager.ProvideConsumedItem(e.purchasedProduct.definition.id, this.DoSuccessDel, this.DoFailDel);
        }

        // Runs and clears whatever success delegate is still stored at this point.
        DoSuccessDel();

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// The failure reason's enum value becomes the result code, which ShowPurchaseFailPopup
    /// compares with UserCancelled.
    /// </summary>
    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        Debug.Log(i.receipt);

        DoFailDel((int)p, p.ToString());
    }

    #endregion

    /// <summary>
    /// Starts a purchase without storing any delegates, so its outcome reaches only ProcessPurchase
    /// or OnPurchaseFailed. When the store is not ready it only starts initialization, and the
    /// purchase is not retried afterwards.
    /// </summary>
    public void BuyProductID(string productId)
    {
        if (IsInitialized)
        {
            Product product = controller.products.WithID(productId);

            if (product != null && product.availableToPurchase)
            {
                Debug.Log("Buy Product ID : " + productId);
                controller.InitiatePurchase(product); // 인앱결제
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("IAP Not initielized");

            Init();
        }
    }

    /// <summary>
    /// When the product already has a receipt, the success delegate runs at once and no purchase
    /// starts. When the store is not ready, initialization starts and failDel gets code 0 right
    /// away, before initialization has finished.
    /// </summary>
    public void BuyItemNonConsumable(string itemKey, GameIAPManager.IAPSuccessDelegate del, GameIAPManager.IAPFailDelegate failDel)
    {
        if (IsInitialized)
        {
            Product product = controller.products.WithID(itemKey);

            if (product != null && product.hasReceipt)
            {
                del.Invoke();
                return;
            }

            if (product != null && product.availableToPurchase)
            {
                this.successDel = del;
                this.failDel = failDel;
                controller.InitiatePurchase(product); // 인앱결제
            }
            else
            {

                Debug.LogError("BuyItemNonConsumable: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("IAP Not Initialized");

            Init();

            failDel(0, "IAP Not Initialized");
        }
    }

    /// <summary>
    /// Same flow as BuyItemNonConsumable without the receipt check, so a consumable can be bought
    /// again.
    /// </summary>
    public void BuyItemConsumable(string itemKey, GameIAPManager.IAPSuccessDelegate del, GameIAPManager.IAPFailDelegate failDel)
    {
        if (IsInitialized)
        {
            Product product = controller.products.WithID(itemKey);

            if (product != null && product.availableToPurchase)
            {

                this.successDel = del;
                this.failDel = failDel;
                controller.InitiatePurchase(product); // 인앱결제
            }
            else
            {
                Debug.LogError("BuyItemNonConsumable: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("IAP Not Initialized");

            Init();

            failDel(0, "IAP Not Initialized");
        }
    }

    /// <summary>
    /// When the store is not ready, the delegates are parked as init delegates: del runs once
    /// initialization succeeds, and no restore is requested in that pass. When the store is ready,
    /// it asks the App Store to restore transactions, and del runs only if the restore reports
    /// success.
    /// </summary>
    public void RestorePurchase(GameIAPManager.IAPSuccessDelegate del, GameIAPManager.IAPFailDelegate failDel)
    {
        if (!IsInitialized)
        {
            this.initSuccessDel = del;
            this.initFailDel = failDel;
            // Cleared before Init so its IsInitialized check cannot return early.
            controller = null;
            extensions = null;
            Init();
            // Purchasing has not succeeded initializing yet.   
            // Try to initialize again.                         
            return;
        }

        IAppleExtensions apple = extensions.GetExtension<IAppleExtensions>();
        apple.RestoreTransactions((result) =>
        {
            if (result)
            {
                del();
            }
        });
    }
}

/// <summary>
/// Static entry point; every call goes to the single listener instance below.
/// </summary>
public static class GameIAPManagerIOS
{
    public static StoreListenerIOS listener = new StoreListenerIOS();

    public static void Init()
    {
        listener.Init();
    }

    #region 인앱 상품 결제
    public static void BuyItemNonConsumable(string itemKey, GameIAPManager.IAPSuccessDelegate del, GameIAPManager.IAPFailDelegate failDel)
    {
        listener.BuyItemNonConsumable(itemKey, del, failDel);
    }

    public static void BuyItemConsumable(string itemKey, GameIAPManager.IAPSuccessDelegate del, GameIAPManager.IAPFailDelegate failDel)
    {
        listener.BuyItemConsumable(itemKey, del, failDel);
    }
    #endregion

    public static void RestorePurchase(GameIAPManager.IAPSuccessDelegate del, GameIAPManager.IAPFailDelegate failDel)
    {
        listener.RestorePurchase(del, failDel);
    }

    /// <summary>
    /// A user cancellation is only logged. Any other code also shows the localized purchase-failure
    /// popup.
    /// </summary>
    public static void ShowPurchaseFailPopup(int resultCode, string resultString)
    {
        if (resultCode != (int)UnityEngine.Purchasing.PurchaseFailureReason.UserCancelled)
        {
            MainUI.Instance.CommonPopupUI.ShowPopup(LanguageManager.Instance.GetText(CommonPopupUI.ErrorFailPurchaseStrKey));
        }

        Debug.LogError("IAP Request Failed : " + resultCode + "." + resultString);
    }
}
