/*
 * Keeps ownership of each non-consumable as a PlayerPrefs int under IAP_PURCHASED_ followed by the
 * product id. SetPurchased writes it as 1, and GetPurchased and the Is flags read it. Buy and
 * restore calls go straight to GameIAPManagerIOS along with the caller's success and fail
 * delegates. GetConsumable sorts a product id into consumable, non-consumable or unknown, and
 * counts every paid stage-set key as non-consumable. ProvideConsumedItem grants the hint or undo
 * count of a consumable and then reports success.
 */
using UnityEngine;

// The store facade the UI calls; purchases go through GameIAPManagerIOS (Unity IAP).
// Owned non-consumables are kept in PlayerPrefs.
public static class GameIAPManager
{
    public delegate void IAPSuccessDelegate();
    public delegate void IAPFailDelegate(int resultCode, string resultMessage);

    /// <summary>
    /// NONE marks an id that matches no item and no paid stage set.
    /// </summary>
    public enum Consumable
    {
        NONE,
        CONSUMABLE,
        NONCONSUMABLE,
    }

    public const string HINT_10_ITEM_ID = "hint_10";
    public const string HINT_50_ITEM_ID = "hint_50";
    public const string HINT_100_ITEM_ID = "hint_100";
    public const string UNDO_20_ITEM_ID = "undo_20";
    public const string UNDO_100_ITEM_ID = "undo_100";
    public const string UNDO_200_ITEM_ID = "undo_200";

    public const string AD_FREE_ITEM_NAME = "ad_free";
    public const string HINT_FREE_ITEM_NAME = "hint_free";
    public const string UNDO_FREE_ITEM_NAME = "undo_free";
    public const string ALL_THEME_ITEM_NAME = "all_theme";

    /// <summary>
    /// For example, ad_free is stored under the key IAP_PURCHASED_ad_free.
    /// </summary>
    private static readonly string PurchasedKeyFormat = "IAP_PURCHASED_{0}";
    private static readonly int UnknownItemErrorCode = 10;

    public static void Init()
    {
        GameIAPManagerIOS.Init();
    }

    // Buying all themes removes the ads too.
    public static bool IsAdFree { get { return GetPurchased(AD_FREE_ITEM_NAME) || GetPurchased(ALL_THEME_ITEM_NAME); } }
    public static bool IsAllTheme { get { return GetPurchased(ALL_THEME_ITEM_NAME); } }
    public static bool IsHintFree { get { return GetPurchased(HINT_FREE_ITEM_NAME); } }
    public static bool IsUndoFree { get { return GetPurchased(UNDO_FREE_ITEM_NAME); } }

    public static bool GetPurchased(string productId)
    {
        // A missing key reads as the default 0, so an item never bought is false; only the stored
        // value 1 counts as owned.
        return PlayerPrefs.GetInt(string.Format(PurchasedKeyFormat, productId), 0) == 1;
    }

    public static void SetPurchased(string productId)
    {
        PlayerPrefs.SetInt(string.Format(PurchasedKeyFormat, productId), 1);
        // Saving at once writes the flag to disk without waiting for the app to quit.
        PlayerPrefs.Save();

        // Both products make IsAdFree true, so buying either one updates the analytics dimension.
        if (productId == AD_FREE_ITEM_NAME || productId == ALL_THEME_ITEM_NAME)
        {
            AnalyticsManager.Instance.SetAdFreeDimension("true");
        }
    }

    public static Consumable GetConsumable(string productId)
    {
        switch (productId)
        {
            case HINT_10_ITEM_ID:
            case HINT_50_ITEM_ID:
            case HINT_100_ITEM_ID:
            case UNDO_20_ITEM_ID:
            case UNDO_100_ITEM_ID:
            case UNDO_200_ITEM_ID:
                return Consumable.CONSUMABLE;
            case AD_FREE_ITEM_NAME:
            case HINT_FREE_ITEM_NAME:
            case UNDO_FREE_ITEM_NAME:
            case ALL_THEME_ITEM_NAME:
                return Consumable.NONCONSUMABLE;
        }

        // Stage-set keys double as product ids; a free set is skipped, so its key yields NONE.
        // StageManager.Instance must exist when this runs.
        var sets = StageManager.Instance.Sets;
        for (int i = 0; i < sets.Count; i++)
        {
            if (!sets[i].isFree && sets[i].key == productId)
            {
                return Consumable.NONCONSUMABLE;
            }
        }
        return Consumable.NONE;
    }

    public static void ProvideConsumedItem(string productId, IAPSuccessDelegate successDel, IAPFailDelegate failDel)
    {
        switch (productId)
        {
            // The count is added before successDel runs, so the success handler already sees the
            // new total.
            case HINT_10_ITEM_ID: UserData.Instance.AddHintCount(10); break;
            case HINT_50_ITEM_ID: UserData.Instance.AddHintCount(50); break;
            case HINT_100_ITEM_ID: UserData.Instance.AddHintCount(100); break;
            case UNDO_20_ITEM_ID: UserData.Instance.AddUndoCount(20); break;
            case UNDO_100_ITEM_ID: UserData.Instance.AddUndoCount(100); break;
            case UNDO_200_ITEM_ID: UserData.Instance.AddUndoCount(200); break;
            // For an unknown id only failDel runs; nothing is granted and successDel is not
            // called.
            default:
                failDel(UnknownItemErrorCode, "Unknown item : " + productId);
                return;
        }
        successDel();
    }

    public static void BuyItemConsumable(string productId, IAPSuccessDelegate successDel, IAPFailDelegate failDel)
    {
        GameIAPManagerIOS.BuyItemConsumable(productId, successDel, failDel);
    }

    public static void BuyStage(string stageSetKey, IAPSuccessDelegate successDel, IAPFailDelegate failDel)
    {
        // The stage set's key is its product id, the same id GetConsumable and
        // IsThemePurchasedOrFree look up.
        GameIAPManagerIOS.BuyItemNonConsumable(stageSetKey, successDel, failDel);
    }

    public static void BuyAllTheme(IAPSuccessDelegate successDel, IAPFailDelegate failDel)
    {
        GameIAPManagerIOS.BuyItemNonConsumable(ALL_THEME_ITEM_NAME, successDel, failDel);
    }

    public static void BuyAdFree(IAPSuccessDelegate successDel, IAPFailDelegate failDel)
    {
        GameIAPManagerIOS.BuyItemNonConsumable(AD_FREE_ITEM_NAME, successDel, failDel);
    }

    public static void BuyHintFree(IAPSuccessDelegate successDel, IAPFailDelegate failDel)
    {
        GameIAPManagerIOS.BuyItemNonConsumable(HINT_FREE_ITEM_NAME, successDel, failDel);
    }

    public static void BuyUndoFree(IAPSuccessDelegate successDel, IAPFailDelegate failDel)
    {
        GameIAPManagerIOS.BuyItemNonConsumable(UNDO_FREE_ITEM_NAME, successDel, failDel);
    }

    // Owned non-consumables come back through the store's ProcessPurchase.
    public static void RestorePurchase(IAPSuccessDelegate successDel, IAPFailDelegate failDel)
    {
        GameIAPManagerIOS.RestorePurchase(successDel, failDel);
    }

    public static void ShowPurchaseFailPopup(int resultCode, string resultMessage)
    {
        GameIAPManagerIOS.ShowPurchaseFailPopup(resultCode, resultMessage);
    }
}
