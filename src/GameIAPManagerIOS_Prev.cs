/*
 * Drives in-app purchases through the Toast.IAP SDK, with a server-side consume step for
 * consumables. Init registers the user and loads the item catalogue into itemList asynchronously.
 * Every lookup returns -1 or null until that load succeeds, so buy calls made earlier fail with
 * the find error. Purchases are matched to catalogue entries by itemSeq: non-consumables are
 * marked owned, while consumables are posted to the consume endpoint and granted through
 * ProvideConsumedItem only after the server reports success. The serializable classes mirror the
 * JSON shapes that the SDK and the endpoint return.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class ItemData
{
	/// <summary>
	/// itemName is the key the game uses, and itemSeq is the numeric id the SDK purchases by; buy
	/// calls reject an itemSeq of zero or less.
	/// </summary>
	public int itemSeq;
	public string itemName;
	public string marketItemId;
	public float price;
	public string currency;
}

[System.Serializable]
public class ItemList
{
	public List<ItemData> list;
}

[System.Serializable]
public class PurchaseData
{
	/// <summary>
	/// paymentSeq, itemSeq and purchaseToken are the three values ConsumeItem sends to the consume
	/// endpoint.
	/// </summary>
	public string paymentSeq;
	public string purchaseToken;
	public int itemSeq;
	public string currency;
	public float price;
}

[System.Serializable]
public class PurchaseList
{
	public List<PurchaseData> list;
}

[System.Serializable]
public class ConsumeResult
{
	public float price;
	public string currency;
}

[System.Serializable]
public class ToastResponseConsumeItem
{
	public ToastResponseHeader header;

	public ConsumeResult result;
}


public static class GameIAPManagerIOS_prev
{
	/// <summary>
	/// Local codes passed to fail delegates for failures detected outside the SDK's own results.
	/// </summary>
	private static readonly int ITEM_DATA_FIND_ERROR_CODE = 10;
	private static readonly string ITEM_DATA_FIND_ERROR_STR = "ITEM DATA FIND ERROR";

	private static readonly int ITEM_DATA_ID_ERROR_CODE = 11;
	private static readonly string ITEM_DATA_ID_ERROR_STR = "ITEM DATA ID ERROR";

	private static readonly int DATA_PARSING_ERROR_CODE = 12;
	private static readonly string DATA_PARSING_ERROR_STR = "DATA PARSING ERROR";

	private static readonly int NULL_PURCHASEDATA_ERROR_CODE = 13;
	private static readonly string NULL_PURCHASEDATA_ERROR_STR = "NULL PURCHASE DATA";

	// 토스트 앱토어 오류 코드 104, 104 유저 취소
	private static readonly int PERMISSION_FAIL_CODE = 21;
	private static readonly string PERMISSION_FAIL_STR = "PERMISSION DENINED";

	/// <summary>
	/// Format string whose two slots are filled with paymentSeq and then itemSeq.
	/// </summary>
	public static string consumeAPIURL = "https://api-iap.cloud.toast.com/inapp/v3/consume/{0}/items/{1}";

	/// <summary>
	/// Set once a catalogue load succeeds. itemListLoadFailed is set on any failed load and cleared
	/// only by LoadItemListLazy.
	/// </summary>
	private static bool itemListLoaded = false;
	private static bool itemListLoadFailed = false;
	private static bool purchaseListLoaded = false;
	private static ItemList itemList;
	private static PurchaseList purchaseList;

	/// <summary>
	/// The SDK is initialized before debug mode and user registration, and the catalogue query
	/// comes last. UserData.UserId is read at this point.
	/// </summary>
	public static void Init()
	{
		Toast.IAP.InAppPurchase.Init();

		Toast.IAP.InAppPurchase.SetDebugMode(false);

		Toast.IAP.InAppPurchase.RegisterUserId(UserData.UserId);
		LoadItemList();
	}

	static public bool ItemListLoaded { get { return itemListLoaded; } }
	static public bool ItemListLoadFailed { get { return itemListLoadFailed; } }

	/// <summary>
	/// Linear search by itemName. A result of -1 covers three cases alike: catalogue not loaded, no
	/// list, and no match.
	/// </summary>
	static private int GetStageItemId(string key)
	{
		if (!itemListLoaded)
		{
			return -1;
		}
		if (itemList == null)
		{
			return -1;
		}
		for (int i = 0; i < itemList.list.Count; ++i)
		{
			if (itemList.list[i].itemName == key)
			{
				return itemList.list[i].itemSeq;
			}
		}
		return -1;
	}

	static private ItemData GetItemData(string key)
	{
		if (!itemListLoaded)
		{
			return null;
		}
		if (itemList == null)
		{
			return null;
		}
		for (int i = 0; i < itemList.list.Count; ++i)
		{
			if (itemList.list[i].itemName == key)
			{
				return itemList.list[i];
			}
		}
		return null;
	}


	/// <summary>
	/// Same search keyed by itemSeq, used to map purchase and consume results back to item names.
	/// </summary>
	static private ItemData GetItemData(long seq)
	{
		if (!itemListLoaded)
		{
			return null;
		}
		if (itemList == null)
		{
			return null;
		}
		for (int i = 0; i < itemList.list.Count; ++i)
		{
			if (itemList.list[i].itemSeq == seq)
			{
				return itemList.list[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The SDK returns a bare JSON array, which JsonUtility cannot parse at top level. It is
	/// therefore wrapped in an object whose list field matches ItemList.
	/// </summary>
	static private void LoadItemList()
	{
		Toast.IAP.InAppPurchase.AsyncQueryItems((result, data) =>
		{
			if (result.IsSuccessful == true)
			{
				// "list"
				string text = "{\"list\":" + Convert.ToString(data) + "}";
				itemList = JsonUtility.FromJson<ItemList>(text);
				itemListLoaded = true;
			}
			else
			{
				itemListLoadFailed = true;
				Debug.LogError("Async Query Items Failed : " + result.ResultCode + ":" + result.ResultString);
			}
		});
	}

	/// <summary>
	/// Same load as LoadItemList, but it reports to the caller and clears the failure flag on
	/// success.
	/// </summary>
	static private void LoadItemListLazy(GameIAPManager.IAPSuccessDelegate del, GameIAPManager.IAPFailDelegate failDel)
	{
		Toast.IAP.InAppPurchase.AsyncQueryItems((result, data) =>
		{
			if (result.IsSuccessful)
			{
				// "list"
				string text = "{\"list\":" + Convert.ToString(data) + "}";
				itemList = JsonUtility.FromJson<ItemList>(text);
				itemListLoaded = true;
				itemListLoadFailed = false;
				del();
			}
			else
			{
				itemListLoadFailed = true;
				Debug.LogError("Async Query Items Failed : " + result.ResultCode + ":" + result.ResultString);
				failDel(result.ResultCode, result.ResultString);
			}
		});
	}


	/// <summary>
	/// Loads past purchases and applies them before del runs. If the catalogue is not loaded yet,
	/// ApplyPurchaseListData does nothing, but purchaseListLoaded is still set and del still runs.
	/// </summary>
	static public void LoadPurchaseList(GameIAPManager.IAPSuccessDelegate del, GameIAPManager.IAPFailDelegate failDel)
	{
		Toast.IAP.InAppPurchase.AsyncQueryPurchases((result, data) =>
		{
			if (result.IsSuccessful == true)
			{
				// "list"
				string text = "{\"list\":" + Convert.ToString(data) + "}";
				purchaseList = JsonUtility.FromJson<PurchaseList>(text);
				purchaseListLoaded = true;
				ApplyPurchaseListData();

				del();
			}
			else
			{
				failDel(result.ResultCode, result.ResultString);

				Debug.LogError("Async Query Purchases Failed : " + result.ResultCode + ":" + result.ResultString);
			}
		});
	}

	/// <summary>
	/// Code 104 skips the popup; every code, including 104, is logged.
	/// </summary>
	static public void ShowPurchaseFailPopup(int resultCode, string resultString)
	{
		if (resultCode != 104)
		{
			MainUI.Instance.CommonPopupUI.ShowPopup(LanguageManager.Instance.GetText(CommonPopupUI.ErrorFailPurchaseStrKey));
		}

		Debug.LogError("IAP Request Failed : " + resultCode + "." + resultString);
	}

	/// <summary>
	/// For each stored purchase whose itemSeq is in the catalogue, non-consumables are marked owned
	/// again. Consumables still on record are consumed and granted, with no callback beyond an
	/// error log. Entries with no catalogue match are skipped.
	/// </summary>
	static public void ApplyPurchaseListData()
	{
		if (!itemListLoaded)
		{
			return;
		}

		for (int i = 0; i < purchaseList.list.Count; ++i)
		{
			PurchaseData pd = purchaseList.list[i];
			ItemData itemData = GetItemData(pd.itemSeq);
			if (itemData != null)
			{
				var comsume = GameIAPManager.GetConsumable(itemData.itemName);
				if (comsume == GameIAPManager.Consumable.NONCONSUMABLE)
				{
					GameIAPManager.SetPurchased(itemData.itemName);
				}
				else if (comsume == GameIAPManager.Consumable.CONSUMABLE)
				{
					ConsumeItem(pd, () =>
					{
						// no operation
					}, (int code, string str) =>
					{
						Debug.LogError("consume failed : " + code + ", " + str);
					});
				}
			}
		}
	}

	#region 인앱 상품 결제
	/// <summary>
	/// Looks the key up in the loaded catalogue, then purchases by itemSeq. On success, analytics
	/// gets an empty transaction id and the catalogue price, the item is marked owned, and then del
	/// runs.
	/// </summary>
	static public void BuyItemNonConsumable(string itemKey, GameIAPManager.IAPSuccessDelegate del, GameIAPManager.IAPFailDelegate failDel)
	{
		var itemData = GetItemData(itemKey);
		if (itemData == null)
		{
			failDel(ITEM_DATA_FIND_ERROR_CODE, ITEM_DATA_FIND_ERROR_STR);
			return;
		}
		int marketItemId = itemData.itemSeq;
		if (marketItemId <= 0)
		{
			failDel(ITEM_DATA_ID_ERROR_CODE, ITEM_DATA_ID_ERROR_STR);
			return;
		}
		Toast.IAP.InAppPurchase.AsyncRequestPurchase(marketItemId, (result, data) =>
		{
			if (result.IsSuccessful)
			{
				AnalyticsManager.Instance.PurchaseEvent(string.Empty, itemData.itemName, itemData.price, itemData.currency);

				GameIAPManager.SetPurchased(itemData.itemName);
				del();
			}
			else
			{
				failDel(result.ResultCode, result.ResultString);
				Debug.LogError("Async Request Purchases Failed : " + result.ResultCode + ":" + result.ResultString);
			}
		});
	}

	/// <summary>
	/// After a successful purchase, the returned data is parsed as PurchaseData and consumed. del
	/// runs only once consume and the grant succeed, not when the purchase itself completes.
	/// </summary>
	static public void BuyItemConsumable(string itemKey, GameIAPManager.IAPSuccessDelegate del, GameIAPManager.IAPFailDelegate failDel)
	{
		var itemData = GetItemData(itemKey);
		if (itemData == null)
		{
			failDel(ITEM_DATA_FIND_ERROR_CODE, ITEM_DATA_FIND_ERROR_STR);
			return;
		}
		int marketItemId = itemData.itemSeq;
		if (marketItemId <= 0)
		{
			failDel(ITEM_DATA_ID_ERROR_CODE, ITEM_DATA_ID_ERROR_STR);
			return;
		}
		Toast.IAP.InAppPurchase.AsyncRequestPurchase(marketItemId, (result, data) =>
		{
			if (result.IsSuccessful)
			{
				AnalyticsManager.Instance.PurchaseEvent(string.Empty, itemData.itemName, itemData.price, itemData.currency);

				string text = Convert.ToString(data);
				PurchaseData purchaseData = JsonUtility.FromJson<PurchaseData>(text);
				if (purchaseData == null)
				{
					failDel(DATA_PARSING_ERROR_CODE, DATA_PARSING_ERROR_STR);
					Debug.LogError("Async Request Purchases Failed : " + DATA_PARSING_ERROR_CODE + ":" + DATA_PARSING_ERROR_STR);
					return;
				}
				ConsumeItem(purchaseData, del, failDel);
			}
			else
			{
				failDel(result.ResultCode, result.ResultString);
				Debug.LogError("Async Request Purchases Failed : " + result.ResultCode + ":" + result.ResultString);
			}
		});
	}
	/// <summary>
	/// Posts the purchase token to the consume URL; for example, paymentSeq P1 and itemSeq 7 fill
	/// the two slots with P1 and 7. A success header maps itemSeq back to a name and grants it
	/// through ProvideConsumedItem with the caller's delegates. A failed header passes its own code
	/// and message, and a transport error passes -1 with the error text.
	/// </summary>
	static private void ConsumeItem(PurchaseData purchaseData, GameIAPManager.IAPSuccessDelegate successDel, GameIAPManager.IAPFailDelegate failDel)
	{
		if (purchaseData == null)
		{
			failDel(NULL_PURCHASEDATA_ERROR_CODE, NULL_PURCHASEDATA_ERROR_STR);
			return;
		}

		string url = string.Format(consumeAPIURL, purchaseData.paymentSeq, purchaseData.itemSeq);
		string jsonData = "{\"purchaseToken\":\"" + purchaseData.purchaseToken + "\"}";

		NetworkManager.Instance.SendPostRequest(url, jsonData,
		(string response) =>
		{
			ToastResponseConsumeItem consumeItem = JsonUtility.FromJson<ToastResponseConsumeItem>(response);

			if (consumeItem.header.isSuccessful)
			{
				ItemData itemData = GetItemData(purchaseData.itemSeq);
				if (itemData == null)
				{
					failDel(ITEM_DATA_FIND_ERROR_CODE, ITEM_DATA_FIND_ERROR_STR);
					return;
				}

				GameIAPManager.ProvideConsumedItem(itemData.itemName, successDel, failDel);
			}
			else
			{
				failDel(consumeItem.header.resultCode, consumeItem.header.resultMessage);
			}

		},
			(string error) =>
			{
				failDel(-1, error);
			});
	}

	#endregion
}
