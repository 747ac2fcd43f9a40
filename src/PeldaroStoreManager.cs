/*
 * Wraps Soomla store setup and purchases in static state. initSoomla attaches the refresh and init
 * handlers once, and the init callback then subscribes the purchase and cancel handlers. A
 * completed purchase is saved as a pending record in PlayerPrefs, sent to the server, and then
 * reported to the item shop popup if that popup is open. All pending records live under one
 * PlayerPrefs key as '#'-separated entries, each in the form 'transactionId!receipt!itemPackCode'.
 */
using UnityEngine;
using System.Collections.Generic;
using Soomla.Store;

public static class PeldaroStoreManager {

	static bool didInitSoomla = false;
	public static bool didRefreshItemPrices = false;
	public static List<MarketItem> marketItems = new List<MarketItem>();
	
	public static void initSoomla() {
		// Guard so repeated calls neither re-subscribe the handlers nor initialise the store
		// twice.
		if (!didInitSoomla) {
			didInitSoomla = true;
			StoreEvents.OnMarketItemsRefreshFinished += OnSoomlaMarketItemsRefreshFinished;
			StoreEvents.OnSoomlaStoreInitialized += OnSoomlaInitialized;
			SoomlaStore.Initialize(new ItemAssets());
		}
	}
	
	public static void OnSoomlaInitialized() {
		Debug.Log("---------------OnSoomlaInitialized");
		StoreEvents.OnMarketPurchase += OnSoomlaMarketPurchase;
		StoreEvents.OnMarketPurchaseCancelled += OnSoomlaMarketPurchaseCancel;
	}
	
	/// <summary>
	/// Replaces rather than appends: the list is cleared first, so after each refresh it holds
	/// exactly that refresh's items.
	/// </summary>
	public static void OnSoomlaMarketItemsRefreshFinished(List<MarketItem> items) {
		Debug.Log("---------------OnSoomlaMarketItemsRefreshFinished: "+items.Count);
		didRefreshItemPrices = true;
		marketItems.Clear ();
		for (int idx=0;idx<items.Count;idx++) {
			marketItems.Add(items[idx]);
			Debug.Log (items[idx].MarketTitle + " "+ items[idx].MarketPriceAndCurrency+"   "+items[idx].ProductId);
		}
	}

	public static void OnSoomlaMarketPurchaseCancel(PurchasableVirtualItem pvi) {
		// GameObject.Find returns only active objects, so the cancel reaches the shop only while
		// its popup is shown; otherwise it is dropped.
		GameObject itemShopPopup = GameObject.Find("ItemShopPopup");
		if (itemShopPopup != null) {
			ItemShopManager itemShop = (ItemShopManager)itemShopPopup.GetComponent("ItemShopManager");
			if (itemShop != null) {
				itemShop.OnSoomlaCanceledPurchase();
			}
		}
	}

	public static void OnSoomlaMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra) {
		Debug.Log("OnSoomlaMarketPurchase: "+pvi.ItemId);
		
		string productId = ItemAssets.GetProductIdFromItemId(pvi.ItemId);

		// Expects extra to carry 'orderId' and 'purchaseToken'; the pending record is saved before
		// the server call is made.
		insertPendingTransaction (extra["orderId"], extra["purchaseToken"], pvi.ItemId);
		
		PeldaroNetwork.BuyItem (productId, extra["purchaseToken"], extra["orderId"]);
		
		GameObject itemShopPopup = GameObject.Find("ItemShopPopup");
		if (itemShopPopup != null) {
			ItemShopManager itemShop = (ItemShopManager)itemShopPopup.GetComponent("ItemShopManager");
			if (itemShop != null) {
				itemShop.OnSoomlaPurchaseSuccess();
			}
		}
	}

	public static void insertPendingTransaction(string transactionId, string receipt, string itemPackCode)
	{
		// Appends one record. Example: an empty store plus (A, r1, p1) gives 'A!r1!p1'; adding (B,
		// r2, p2) then gives 'A!r1!p1#B!r2!p2'.
		string newPendingTransaction = transactionId + "!" + receipt + "!" + itemPackCode;
		string dbValue = PlayerPrefs.GetString ("PendingTransaction");
		if (string.IsNullOrEmpty(dbValue)) {
			PlayerPrefs.SetString ("PendingTransaction", newPendingTransaction);
		} else {
			PlayerPrefs.SetString ("PendingTransaction", dbValue + "#" +newPendingTransaction);
		}
	}

	public static void deletePendingTransaction(string transactionId)
	{
		// Rebuilds the stored string without every record whose first field equals transactionId,
		// so duplicates all go. From 'A!r1!p1#B!r2!p2', deleting A leaves 'B!r2!p2'; deleting the
		// last record stores an empty string.
		string[] pendingTransactions = getPendingTransactions ();
		string newDbValue = string.Empty;
		int newCount = 0;
		Debug.Log ("deletePendingTransaction: "+pendingTransactions.Length);

		for (int idx=0; idx<pendingTransactions.Length; idx++ ) {
			string[] pendingTransactionIdAndValue = pendingTransactions[idx].Split ('!');

			if (!transactionId.Equals(pendingTransactionIdAndValue[0])) {
				if (newCount == 0) {
					newDbValue = pendingTransactions[idx];
				} else {
					newDbValue = newDbValue + "#" + pendingTransactions[idx];
				}
				newCount++;
			}
		}

		PlayerPrefs.SetString ("PendingTransaction",newDbValue);
	}

	public static string[] getPendingTransactions()
	{
		string dbValue = PlayerPrefs.GetString ("PendingTransaction");
		// An empty or unset key yields an empty array rather than one empty entry.
		if (!string.IsNullOrEmpty(dbValue)) {
			return dbValue.Split ('#');
		} else {
			return new string[0];
		}
	}
}
