// Stand-in for the Soomla store (Soomla.Store): store events, catalog lookup and a market that never takes payment.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Soomla.Store {

	public static class StoreEvents {
		public static Action OnSoomlaStoreInitialized = delegate {};
		public static Action<List<MarketItem>> OnMarketItemsRefreshFinished = delegate {};
		public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase = delegate {};
		public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled = delegate {};
	}

	public static class SoomlaStore {
		public static void Initialize(IStoreAssets storeAssets) {
			StoreInfo.assets = storeAssets;
			StoreEvents.OnSoomlaStoreInitialized();
		}

		/// <summary>Reports one market item per currency pack, titled with the pack's name.</summary>
		public static void RefreshMarketItemsDetails() {
			if (StoreInfo.assets == null) {
				return;
			}
			List<MarketItem> items = new List<MarketItem>();
			foreach (VirtualCurrencyPack pack in StoreInfo.assets.GetCurrencyPacks()) {
				MarketItem known = pack.PurchaseType.MarketItem;
				items.Add(new MarketItem {
					ProductId = known.ProductId,
					MarketPriceAndCurrency = known.MarketPriceAndCurrency,
					MarketTitle = pack.Name
				});
			}
			StoreEvents.OnMarketItemsRefreshFinished(items);
		}
	}

	public static class StoreInfo {
		internal static IStoreAssets assets;

		/// <summary>The pack sold under that product id, or null.</summary>
		public static PurchasableVirtualItem GetPurchasableItemWithProductId(string productId) {
			return Find(pack => pack.PurchaseType.MarketItem.ProductId == productId);
		}

		internal static PurchasableVirtualItem Find(Predicate<PurchasableVirtualItem> match) {
			if (assets == null) {
				return null;
			}
			return Array.Find<PurchasableVirtualItem>(assets.GetCurrencyPacks(), match);
		}
	}

	public static class StoreInventory {
		/// <summary>No payment is ever taken: on the next frame the market answers that the purchase was cancelled.</summary>
		public static void BuyItem(string itemId) {
			PurchasableVirtualItem item = StoreInfo.Find(pack => pack.ItemId == itemId);
			if (item != null) {
				GameObject market = new GameObject("SoomlaMarket");
				Object.DontDestroyOnLoad(market);
				market.AddComponent<MarketCancel>().item = item;
			}
		}

		/// <summary>Test hook: the market reports a paid purchase of that product (only tests call it).</summary>
		public static void TestPurchase(string productId, string orderId) {
			PurchasableVirtualItem item = StoreInfo.GetPurchasableItemWithProductId(productId);
			if (item != null) {
				StoreEvents.OnMarketPurchase(item, "", new Dictionary<string, string> {
					{"orderId", orderId},
					{"purchaseToken", "token-" + orderId}
				});
			}
		}
	}

	/// <summary>The market's answer to BuyItem, raised a frame later as a real market UI would.</summary>
	class MarketCancel : MonoBehaviour {
		public PurchasableVirtualItem item;

		void Update() {
			Destroy(gameObject);
			StoreEvents.OnMarketPurchaseCancelled(item);
		}
	}
}
