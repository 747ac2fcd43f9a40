// Stand-in for the Soomla store's asset types (Soomla.Store): items, packs and market prices, as plain data.
using System.Globalization;

namespace Soomla.Store {

	public interface IStoreAssets {
		VirtualCurrencyPack[] GetCurrencyPacks();
	}

	public class VirtualCurrency {
		public VirtualCurrency(string name, string description, string itemId) {}
	}

	public abstract class PurchasableVirtualItem {
		public string Name;
		public string ItemId;
		public PurchaseWithMarket PurchaseType;
	}

	public class VirtualCurrencyPack : PurchasableVirtualItem {
		public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseWithMarket purchaseType) {
			Name = name;
			ItemId = itemId;
			PurchaseType = purchaseType;
		}
	}

	public class VirtualGood {}

	public class VirtualCategory {}

	/// <summary>Bought through the platform's market for a real-money price.</summary>
	public class PurchaseWithMarket {
		public MarketItem MarketItem;

		public PurchaseWithMarket(string productId, double price) {
			MarketItem = new MarketItem {
				ProductId = productId,
				MarketPriceAndCurrency = "$" + price.ToString("0.00", CultureInfo.InvariantCulture)
			};
		}
	}

	/// <summary>What the market reports for a product.</summary>
	public class MarketItem {
		public string ProductId;
		public string MarketPriceAndCurrency;
		public string MarketTitle;
	}
}
