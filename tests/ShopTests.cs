/*
 * Exercises the item shop over a local server: listing and tabs, ad rewards with their one-hour
 * lock, purchases kept in the PendingTransaction preference until the server confirms them, and
 * the mapping from packs to product ids. OpenShop and CloseShop wrap the taps and assert whether
 * the popup is present, so each step starts from a known state. Ad locks are set by writing a time
 * in seconds, taken from the GameUtils timestamp, to a watchedAt preference in round-trip format.
 * As the expected strings show, pending records are joined with '#', and each record is a
 * transaction id, a receipt and a pack id separated by '!'.
 */
using System.Globalization;
using System.Linq;
using Kernys.Bson;
using Soomla.Store;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class ShopTests
{
	static bool Shown(string name) { return GameObject.Find(name) != null; }

	static double Now() { return GameUtils.Timestamp_second_Since2015(); }

	// Taps ShopButton again when the store had no prices yet.
	static void OpenShop()
	{
		Harness.Do("tap ShopButton");
		if (!Shown("ItemShopPopup")) Harness.Do("tap ShopButton");
		Assert.True(Shown("ItemShopPopup"));
	}

	static void CloseShop()
	{
		Harness.Do("tap ItemShopCloseButton");
		// Waits a second for the close to finish before the check.
		Harness.Do("wait 1");
		Assert.False(Shown("ItemShopPopup"));
	}

	[Fact]
	public void ShopListsThePacksSwitchesTabsCyclesTheHeaderAndEndsAnUnpaidBuy()
	{
		// With the refresh flag and market items cleared, the first tap finds no prices and shows
		// the unavailable popup; the second tap opens the shop.
		PeldaroStoreManager.didRefreshItemPrices = false;
		PeldaroStoreManager.marketItems.Clear();
		using (var server = Harness.Server()) {
			Harness.Player(server);
			Assert.True(Harness.Lobby(), Harness.Output);
			Harness.Do("tap ShopButton");
			Assert.False(Shown("ItemShopPopup"));
			Assert.Equal("Item shop is not available yet.\n Please try later", Harness.Text("PopupBodyLabel"));

			Harness.Do("tap ShopButton");
			Assert.True(Shown("ItemShopPopup"));
			var rows = GameObject.Find("ItemList").transform.Cast<Transform>().Select(t => t.name).ToArray();
			// Rows come in this fixed order, mixing the three item kinds.
			Assert.Equal(new[] { "invincible_marble_5", "plus_time_10", "slow_orbit_10", "invincible_marble_20", "plus_time_10_40",
				"slow_orbit_40", "invincible_marble_50", "slow_orbit_100_", "plus_time_10_100" }, rows);
			Assert.Equal("Slow x 20", Harness.Text("slow_orbit_10/NameLabel"));
			Assert.Equal("$5.99", Harness.Text("invincible_marble_50/PriceLabel"));
			Assert.Equal("x3", Harness.Text("PlusTimeCountLabel"));
			Harness.Do("wait 0.1");
			// The ad label reads Free only after a short wait.
			Assert.Equal("Free", Harness.Text("WatchAdForSlowOrbitLabel"));

			Harness.Do("tap MarbleTab");
			Assert.True(Shown("MarbleBody") && !Shown("ItemBody"));
			Harness.Do("tap ItemTab");
			Assert.True(Shown("ItemBody") && !Shown("MarbleBody"));

			// The header text changes by itself: slow orbit after 5 s, invincible straight after
			// the icon tap, and plus time 5.1 s later.
			Harness.Do("wait 5");
			Assert.Equal("Slow down the orbit’s rotation speed", Harness.Text("ItemDescription"));
			Harness.Do("tap ItemIconInvincible");
			Assert.Equal("Get rid of everything in your way", Harness.Text("ItemDescription"));
			Harness.Do("wait 5.1");
			Assert.Equal("Increase your prep time by 20 secs", Harness.Text("ItemDescription"));

			// Buying shows the loading view and hides the close button and body; with no payment
			// they return after 0.1 s and nothing is left pending.
			Harness.Do("tap slow_orbit_10/BuyButton");
			Assert.True(Shown("ItemShopLoading") && !Shown("ItemShopCloseButton") && !Shown("ItemBody"));
			Harness.Do("wait 0.1");
			Assert.True(!Shown("ItemShopLoading") && Shown("ItemShopCloseButton") && Shown("ItemBody"));
			Assert.Equal("", PlayerPrefs.GetString("PendingTransaction"));
		}
	}

	[Fact]
	public void WatchedAdCreditsOneItemAndLocksItsButtonForAnHour()
	{
		using (var server = Harness.Server()) {
			Harness.Player(server);
			Assert.True(Harness.Lobby(), Harness.Output);
			// 3500 s ago leaves 100 s of the hour, so the label counts down from 00:01:40.
			PlayerPrefs.SetString("watchedAtForItemSlow", (Now() - 3500).ToString("R", CultureInfo.InvariantCulture));
			OpenShop();
			Harness.Do("wait 0.1");
			Assert.StartsWith("00:01:", Harness.Text("WatchAdForSlowOrbitLabel"));
			Assert.Equal("Free", Harness.Text("WatchAdForPlusTimeLabel"));

			// Slow orbit is still locked, so only the plus time tap credits an item: plus time
			// goes from x3 to x4 while slow orbit stays x3.
			Harness.Do("tap WatchAdForSlowOrbit");
			Harness.Do("tap WatchAdForPlusTime");
			Assert.True(Harness.Until(() => Shown("CongratsPopup")), Harness.Output);
			Assert.True(Shown("CongratsPlusTime") && !Shown("CongratsSlowOrbit"));
			Assert.Equal("x4", Harness.Text("PlusTimeCountLabel"));
			Assert.Equal("x3", Harness.Text("SlowOrbitCountLabel"));
			Harness.Do("wait 0.1");
			// The fresh lock reads 00:59 and disables the button.
			Assert.StartsWith("00:59:", Harness.Text("WatchAdForPlusTimeLabel"));
			Assert.False(GameObject.Find("WatchAdForPlusTime").GetComponent<UIButton>().isEnabled);

			// An hour later the slow orbit button is free again; the plus time lock survives the reopen.
			PlayerPrefs.SetString("watchedAtForItemSlow", (Now() - 3700).ToString("R", CultureInfo.InvariantCulture));
			CloseShop();
			OpenShop();
			Harness.Do("wait 0.1");
			Assert.Equal("Free", Harness.Text("WatchAdForSlowOrbitLabel"));
			Assert.NotEqual("Free", Harness.Text("WatchAdForPlusTimeLabel"));

			Advertisement.TestResult = ShowResult.Skipped;
			// TestResult is restored in finally, so a failing tap cannot leave later ads skipped.
			try {
				Harness.Do("tap WatchAdForSlowOrbit");
			} finally {
				Advertisement.TestResult = ShowResult.Finished;
			}
			Assert.Equal("Ad watch canceled", Harness.Text("PopupBodyLabel"));
			Harness.Do("wait 0.5");
			// A skipped ad credits nothing and leaves the button Free.
			Assert.Equal("x3", Harness.Text("SlowOrbitCountLabel"));
			Assert.Equal("Free", Harness.Text("WatchAdForSlowOrbitLabel"));
		}
	}

	[Fact]
	public void PurchaseStaysPendingUntilTheServerConfirmsAndIsResentOnTheNextOpen()
	{
		// The store's receipt check accepts only what the market stand-in's test purchase paid.
		using (var server = Harness.Server(o => o.ReceiptCheck = receipt => receipt.StartsWith("token-"))) {
			// Passing the same data to the second Player call restarts the client with these
			// preferences.
			var data = Harness.NewData();
			Harness.Player(server, data);
			Assert.True(Harness.Lobby(), Harness.Output);
			// An entry whose receipt the check refuses is sent when the shop opens, and is neither credited nor dropped.
			const string unpaid = "sfake-1!no-receipt!SLOW_ORBIT_10_PACK";
			// This record's receipt fails the check, so it stays through every step below.
			PeldaroStoreManager.insertPendingTransaction("sfake-1", "no-receipt", "SLOW_ORBIT_10_PACK");
			OpenShop();
			StoreInventory.TestPurchase("slow_orbit_10", "order-1");
			// The test purchase appends its own record after '#'; once the server confirms it,
			// that record is removed and slow orbit reaches x13 (3 plus 10).
			Assert.Equal(unpaid + "#order-1!token-order-1!SLOW_ORBIT_10_PACK", PlayerPrefs.GetString("PendingTransaction"));
			Assert.True(Harness.Until(() => Harness.Text("PopupBodyLabel") == "Thank you for purchasing."), Harness.Output);
			Assert.Equal("x13", Harness.Text("SlowOrbitCountLabel"));
			Assert.Equal(unpaid, PlayerPrefs.GetString("PendingTransaction"));

			// With the shop closed nobody confirms: the record stays, and the next start's shop re-sends it.
			CloseShop();
			// With the shop closed the count still rises by 40 to 43, but the record is kept.
			StoreInventory.TestPurchase("plus_time_10_40", "order-2");
			Assert.True(Harness.Until(() => PeldaroNetwork.ItemPlusTimeCount == 43), Harness.Output);
			Assert.Equal(unpaid + "#order-2!token-order-2!PLUS_TIME_40_PACK", PlayerPrefs.GetString("PendingTransaction"));

			// After the restart, opening the shop resends the kept record; it is dropped as
			// already updated, and plus time stays at 43 instead of gaining another 40.
			Harness.Player(server, data);
			Assert.True(Harness.Lobby(), Harness.Output);
			OpenShop();
			Assert.True(Harness.Until(() => Harness.Text("PopupBodyLabel") == "Your item is updated"), Harness.Output);
			Assert.Equal(unpaid, PlayerPrefs.GetString("PendingTransaction"));
			Assert.Equal("x43", Harness.Text("PlusTimeCountLabel"));
			Assert.Equal("x13", Harness.Text("SlowOrbitCountLabel"));
		}
	}

	[Fact]
	public void BuyResultDropsThePendingRecordOnlyWhenCreditedOrCreditedBefore()
	{
		using (var server = Harness.Server()) {
			Harness.Player(server);
			Assert.True(Harness.Lobby(), Harness.Output);
			OpenShop();
			var shop = GameObject.Find("ItemShopPopup").GetComponent<ItemShopManager>();
			foreach (var id in new[] { "a", "b", "c", "d" })
				PeldaroStoreManager.insertPendingTransaction(id, "r", "SLOW_ORBIT_10_PACK");
			string Pending() { return PlayerPrefs.GetString("PendingTransaction"); }
			var all = Pending();

			// -3 with an orderId and -301 without one both leave every record in place.
			shop.OnBuyItem(new BSONObject { ["status"] = -3, ["orderId"] = "b" });
			Assert.Equal(all, Pending());
			shop.OnBuyItem(new BSONObject { ["status"] = -301 });
			Assert.Equal(all, Pending());

			// status 0 removes the record whose transaction id is a; b stays although it is the
			// orderId.
			shop.OnBuyItem(new BSONObject { ["status"] = 0, ["transactionId"] = "a", ["orderId"] = "b" });
			Assert.Equal("b!r!SLOW_ORBIT_10_PACK#c!r!SLOW_ORBIT_10_PACK#d!r!SLOW_ORBIT_10_PACK", Pending());
			Assert.Equal("Thank you for purchasing.", Harness.Text("PopupBodyLabel"));

			// -301 with an orderId removes that record and reports the item as already updated.
			shop.OnBuyItem(new BSONObject { ["status"] = -301, ["orderId"] = "c" });
			Assert.Equal("b!r!SLOW_ORBIT_10_PACK#d!r!SLOW_ORBIT_10_PACK", Pending());
			Assert.Equal("Your item is updated", Harness.Text("PopupBodyLabel"));

			// A paid purchase that the server never answers, after earlier answers, warns after 10 s.
			shop.OnSoomlaPurchaseSuccess();
			// 10.5 s is just past the 10 s warning delay.
			Harness.Do("wait 10.5");
			Assert.StartsWith("Payment was successful", Harness.Text("PopupBodyLabel"));
		}
	}

	[Fact]
	public void EveryPackMapsToItsOwnMarketProductId()
	{
		// Each pack's market product id must equal what GetProductIdFromItemId returns for its
		// item id; an unknown id gives null.
		foreach (var pack in new ItemAssets().GetCurrencyPacks())
			Assert.Equal(pack.PurchaseType.MarketItem.ProductId, ItemAssets.GetProductIdFromItemId(pack.ItemId));
		Assert.Null(ItemAssets.GetProductIdFromItemId("UNKNOWN_PACK"));
	}
}
