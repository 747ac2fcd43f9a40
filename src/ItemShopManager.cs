/*
 * Runs the item shop popup: it builds the item tab from a fixed catalogue matched against the
 * store's market items, starts purchases through the Soomla store and rewarded videos through
 * Unity Ads, and shows the server's replies. Each request (ad reward or purchase) clears a reply
 * flag, starts a 10-second coroutine and then waits. The reply handlers (OnWatchAd, OnBuyItem) set
 * the flag, so the coroutine shows an error only when no reply arrived. While a request is
 * outstanding, the waiting view hides the close button and item body. Free-item watch times are
 * kept in PlayerPrefs and drive per-frame countdown labels in Update.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;
using Kernys.Bson;
using Soomla.Store;
using Peldaro;

public class ItemShopManager : PopupManager {

	public LobbyPopupManager lobbyPopupManager;

	public GameObject loadingIndicator;

	public UISprite itemTabBG;
	public UIButton itemTabBtn;
	public UILabel itemTabLabel;

	public UISprite marbleTabBG;
	public UIButton marbleTabBtn;
	public UILabel marbleTabLabel;

	public UILabel itemSlowOrbitCountLabel;
	public UILabel itemPlusTimeCountLabel;
	public UILabel itemInvincibleCountLabel;

	public UIPanel itemBodyPanel;
	public UIPanel marbleBodyPanel;

	public UIPanel itemListPanel;
	public AdvenceListContent listManager;
	
	public GameObject FreeItemTimeButton;
	public GameObject FreeItemSlowButton;
	public UILabel FreeItemTimeButtonLabel;
	public UILabel FreeItemSlowButtonLabel;

	/// <summary>
	/// Update compares this against seconds since 2015: a watch at 1000 leaves the button disabled
	/// until the clock passes 4600.
	/// </summary>
	public static double _regenFreeItemTime = 3600; // 1 hour

	public GameObject closeButton;

	public UIScrollView ItemListScrollView;

	private string transactionId;
	/// <summary>
	/// Seconds-since-2015 times of the last rewarded watch for each item, loaded from PlayerPrefs
	/// in showPopup; the default of 0 means no watch, so both free buttons become available.
	/// </summary>
	private double lastWatchedAtForItemSlow;
	private double lastWatchedAtForItemTime;
	/// <summary>
	/// Reply flags: each is cleared before its request, set by the matching server reply, and read
	/// by the 10-second timeout coroutines.
	/// </summary>
	private bool didUpdateAdResultForPlusTime;
	private bool didUpdateAdResultForSlowOrbit;
	private bool didReceivePurchaseResult;

	/// <summary>
	/// Copies the counts held by PeldaroNetwork into the three labels; it runs when the item tab
	/// opens and after each ad or purchase reply, so the labels follow the server's numbers.
	/// </summary>
	private void UpdateItemQuantity() {
		itemSlowOrbitCountLabel.text = "x" + PeldaroNetwork.ItemSlowOrbitCount;
		itemPlusTimeCountLabel.text = "x" + PeldaroNetwork.ItemPlusTimeCount;
		itemInvincibleCountLabel.text = "x" + PeldaroNetwork.ItemInvincibleCount;
	}

	/// <summary>
	/// Switches to the item tab. It refreshes the counts and swaps the panels, then styles the item
	/// tab as selected (light grey, larger font) and the marble tab as dimmed. Finally it rebuilds
	/// the product list and shows or hides the free-item buttons by ad readiness.
	/// </summary>
	public void OnItemTab () {
		UpdateItemQuantity();
		NGUITools.SetActive(marbleBodyPanel.gameObject, false);
		NGUITools.SetActive(itemBodyPanel.gameObject, true);
		Color c = new Color(0.89f, 0.89f, 0.89f);
		itemTabBG.color = c;
		itemTabBtn.defaultColor = c;
		itemTabLabel.color = new Color(71f/255f, 60f/255f, 106f/255f);
		itemTabLabel.fontSize = 58;

		c = new Color(0.627451f, 0.627451f, 0.627451f);
		marbleTabBG.color = c;
		marbleTabBtn.defaultColor = c;
		marbleTabLabel.color = new Color(76f/255f, 76f/255f, 76f/255f);
		marbleTabLabel.fontSize = 54;

		List<object> dataList = new List<object> ();

		// Fixed catalogue in display order; a productId must equal a market item's ProductId
		// exactly to appear, and displayName and spriteName are shown as given.
		List<Dictionary<string, string>> shopItems = new List<Dictionary<string, string>>();

		shopItems.Add(new Dictionary<string, string>() {
			{"productId", "invincible_marble_5"},
			{"displayName", "Invincible x 10"},
			{"spriteName", "ic_shop_invincible"}
		});

		shopItems.Add(new Dictionary<string, string>() {
			{"productId", "plus_time_10"},
			{"displayName", "Time x 20"},
			{"spriteName", "ic_shop_time"}
		});

		shopItems.Add(new Dictionary<string, string>() {
			{"productId", "slow_orbit_10"},
			{"displayName", "Slow x 20"},
			{"spriteName", "ic_shop_slow"}
		});

		shopItems.Add(new Dictionary<string, string>() {
			{"productId", "invincible_marble_20"},
			{"displayName", "Invincible x 40"},
			{"spriteName", "ic_shop_invincible"}
		});

		shopItems.Add(new Dictionary<string, string>() {
			{"productId", "plus_time_10_40"},
			{"displayName", "Time x 80"},
			{"spriteName", "ic_shop_time"}
		});

		shopItems.Add(new Dictionary<string, string>() {
			{"productId", "slow_orbit_40"},
			{"displayName", "Slow x 80"},
			{"spriteName", "ic_shop_slow"}
		});

		shopItems.Add(new Dictionary<string, string>() {
			{"productId", "invincible_marble_50"},
			{"displayName", "Invincible x 100"},
			{"spriteName", "ic_shop_invincible"}
		});

		shopItems.Add(new Dictionary<string, string>() {
			{"productId", "slow_orbit_100_"},
			{"displayName", "Slow x 200"},
			{"spriteName", "ic_shop_slow"}
		});

		shopItems.Add(new Dictionary<string, string>() {
			{"productId", "plus_time_10_100"},
			{"displayName", "Time x 200"},
			{"spriteName", "ic_shop_time"}
		});

		
		// Only products that the store has reported are listed, in the order of shopItems. A
		// productId with no matching market item is silently left out. Break stops at the first
		// match, so duplicate market entries do not add rows twice.
		for(int i = 0; i < shopItems.Count; i++) {
			for(int j = 0; j < PeldaroStoreManager.marketItems.Count; j++) {
				Dictionary<string, string> parentItem = shopItems[i];
				if(parentItem["productId"].Equals(PeldaroStoreManager.marketItems[j].ProductId)) {
					dataList.Add(
						new ListItemData(
							parentItem["displayName"]
						    , parentItem["spriteName"]
						    , PeldaroStoreManager.marketItems[j].MarketPriceAndCurrency
						    , PeldaroStoreManager.marketItems[j].ProductId));
					break;
				}
			}
		}
	

		// Only matched rows reach the list, each carrying the name, sprite, store price string and
		// productId; with no market items the list is empty.
		listManager.setData (dataList);

		// Show Free Item Buttons menu
		if(Advertisement.isReady("rewardedVideoZone")) {
			NGUITools.SetActive(FreeItemSlowButton, true);
			NGUITools.SetActive(FreeItemTimeButton, true);
		}
		else {
			NGUITools.SetActive(FreeItemSlowButton, false);
			NGUITools.SetActive(FreeItemTimeButton, false);
		}
	}

	/// <summary>
	/// Applies OnItemTab's styling with the roles swapped; it rebuilds no list and leaves the free
	/// buttons alone.
	/// </summary>
	public void OnMarbleTab () {
		NGUITools.SetActive(marbleBodyPanel.gameObject, true);
		NGUITools.SetActive(itemBodyPanel.gameObject, false);
		Color c = new Color(0.89f, 0.89f, 0.89f);
		marbleTabBG.color = c;
		marbleTabBtn.defaultColor = c;
		marbleTabLabel.color = new Color(71f/255f, 60f/255f, 106f/255f);
		marbleTabLabel.fontSize = 58;

		c=  new Color(0.627451f, 0.627451f, 0.627451f);
		itemTabBG.color = c;
		itemTabBtn.defaultColor = c;
		itemTabLabel.color = new Color(76f/255f, 76f/255f, 76f/255f);
		itemTabLabel.fontSize = 54;
	}

	/// <summary>
	/// Plays a rewarded video and routes the result by the clicked button's name; a button with any
	/// other name gets no reward handling, and nothing happens when no ad is ready.
	/// </summary>
	public void OnWatchAdBtn (GameObject button) {
		if(Advertisement.isReady("rewardedVideoZone")) {
			Advertisement.Show("rewardedVideoZone", new ShowOptions {
				pause = true,
				resultCallback = (result) => {
					if(button.name.Equals("WatchAdForSlowOrbit")) {
						OnUnityAdAdFinished(result, code: GameItemCode.SlowOrbit);
					}
					else if(button.name.Equals("WatchAdForPlusTime")) {
						OnUnityAdAdFinished(result, code: GameItemCode.PlusTime);
					}
				}
			});
		}
	} // end of OnWatchAdBtn

	/// <summary>
	/// On a finished ad, the flag for that item is cleared before the timeout starts and WatchAd is
	/// sent, so only this request's reply can set it; a skipped or failed ad shows a cancel popup
	/// instead.
	/// </summary>
	private void OnUnityAdAdFinished (ShowResult result, GameItemCode code) {
		if (result == ShowResult.Finished) {
			setWaitingView(true);
			if (code == GameItemCode.PlusTime) {
				didUpdateAdResultForPlusTime = false;
			} else if (code == GameItemCode.SlowOrbit) {
				didUpdateAdResultForSlowOrbit = false;
			}
			StartCoroutine(adResultUpdateCheck(code));
			PeldaroNetwork.WatchAd(code);
		} else {
			setWaitingView (false);
			lobbyPopupManager.showOneButtonPopup("Ad watch canceled", "Close", null);
		}
	} // end of OnUnityAdAdFinished

	/// <summary>
	/// Server reply for an ad reward. itemCode arrives as a string and is parsed, so a non-numeric
	/// value throws. For a known code, the handler sets the flag, stores the watch time as the
	/// start of the next hour-long countdown and shows the congrats popup. The counts and waiting
	/// view are refreshed whatever code arrives.
	/// </summary>
	void OnWatchAd(BSONObject obj) {
		int itemCode = int.Parse((string)obj["itemCode"]);
		if (itemCode == (int)GameItemCode.PlusTime) {
			didUpdateAdResultForPlusTime = true;
			lastWatchedAtForItemTime = GameUtils.Timestamp_second_Since2015();
			// Saved as text in the invariant culture, as a float would round the seconds since 2015 by
			// up to 16 s; showPopup parses it back.
			PlayerPrefs.SetString("watchedAtForItemTime", lastWatchedAtForItemTime.ToString("R", CultureInfo.InvariantCulture));
			lobbyPopupManager.showCongratsPopup(GameItemTypes.PlusTime);
		}
		else if (itemCode == (int)GameItemCode.SlowOrbit) {
			didUpdateAdResultForSlowOrbit = true;
			lastWatchedAtForItemSlow = GameUtils.Timestamp_second_Since2015();
			PlayerPrefs.SetString("watchedAtForItemSlow", lastWatchedAtForItemSlow.ToString("R", CultureInfo.InvariantCulture));
			lobbyPopupManager.showCongratsPopup(GameItemTypes.SlowOrbit);
		}
		int rewardCount = (int)obj["rewardCount"];
		int totalCount = (int)obj["totalCount"];
		Debug.Log (string.Format("TotalCount: {0}", totalCount));
		UpdateItemQuantity ();
		setWaitingView(false);
	}

	/// <summary>
	/// After 10 s, if no reply set this item's flag, the wait ends and an error popup opens; a late
	/// reply is still applied by OnWatchAd.
	/// </summary>
	IEnumerator adResultUpdateCheck (GameItemCode code) {
		yield return new WaitForSeconds(10f);
		if (code == GameItemCode.PlusTime) {
			if (!didUpdateAdResultForPlusTime) {
				setWaitingView(false);
				lobbyPopupManager.showOneButtonPopup("Something went wrong while getting your free item", "Close", null);
			}
		} else if (code == GameItemCode.SlowOrbit) {
			if (!didUpdateAdResultForSlowOrbit) {
				setWaitingView(false);
				lobbyPopupManager.showOneButtonPopup("Something went wrong while getting your free item", "Close", null);
			}
		}
	}

	/// <summary>
	/// Looks up the Soomla purchasable item for the productId and starts the purchase; an unknown
	/// productId does nothing and never turns on the waiting view.
	/// </summary>
	public void OnBuyButtonClicked (string productId) {
		Debug.Log ("ItemShopManager.OnBuyButtonClicked: "+productId);

		var item = StoreInfo.GetPurchasableItemWithProductId(productId);

		if (item != null) {
			StoreInventory.BuyItem(item.ItemId);
			setWaitingView(true);
		}
	}

	/// <summary>
	/// A canceled purchase only ends the wait.
	/// </summary>
	public void OnSoomlaCanceledPurchase() {
		setWaitingView(false);
	}
	/// <summary>
	/// A successful store purchase still needs the server's OnBuyItem reply to update counts, so
	/// this starts the wait for it.
	/// </summary>
	public void OnSoomlaPurchaseSuccess () {
		// A reply to an earlier purchase must not count for this one.
		didReceivePurchaseResult = false;
		StartCoroutine(BuyItemTimeout ());
	}

	/// <summary>
	/// After 10 s without OnBuyItem, ends the wait and tells the player that payment went through
	/// but the count was not updated.
	/// </summary>
	IEnumerator BuyItemTimeout () {
		yield return new WaitForSeconds(10f);
		if (!didReceivePurchaseResult) {
			setWaitingView(false);
			lobbyPopupManager.showOneButtonPopup("Payment was successful but Marvel Marble was not able to update item count.\nPlease visit this shop minutes later. If it doesn't get updated, please contact customer service.", "OK", null);
		}
	}

	/// <summary>
	/// Order on opening: pending transactions are resent, the wait view is cleared, panel depths
	/// are set above the given base, the item tab is built and the watch times are loaded.
	/// base.showPopup then sets the root depth to _depth and runs the scale-in.
	/// </summary>
	public void showPopup(int _depth) {
		Debug.Log ("ItemShopManager.showPopup");
		handlePendingTransactions();
		setWaitingView(false);
		// Make sure ItemShopManager is showing in front of TopBarUserHolderLobby
		itemBodyPanel.depth = _depth + 1;
		marbleBodyPanel.depth = _depth + 1;
		// The list panel sits one above the body panels, and all stay below _depth + 3, where
		// LobbyPopupManager opens the next popup.
		itemListPanel.depth = _depth+2;
		OnItemTab ();
		// A missing key yields "0", meaning no watch yet, so the button shows Free; the invariant
		// culture matches how OnWatchAd writes the value.
		lastWatchedAtForItemSlow = double.Parse (PlayerPrefs.GetString ("watchedAtForItemSlow", "0"), CultureInfo.InvariantCulture);
		lastWatchedAtForItemTime = double.Parse (PlayerPrefs.GetString ("watchedAtForItemTime", "0"), CultureInfo.InvariantCulture);
		base.showPopup (_depth);
	}

	public void closePopup() {
		base.closePopup ();
	}

	/// <summary>
	/// Plays a rewarded video with no item code; no reward is handled here, and only an unready ad
	/// or an unfinished ad shows a popup.
	/// </summary>
	public void showFreeAdsForFreeItem() {
		if(Advertisement.isReady("rewardedVideoZone")) {
			Advertisement.Show("rewardedVideoZone", new ShowOptions {
				pause = true,
				resultCallback = (result) => {
					OnUnityAdFinished(result: result);
				}
			});

		} else {
			lobbyPopupManager.showOneButtonPopup("Ads temporarily unavailable", "Ok", null);
		}
	}

	private void OnUnityAdFinished (ShowResult result) {
		Debug.Log ("Ad Finished: "+result);
		if (result == ShowResult.Finished) {
			// Do nothing because casino pays free item
		} else {
			lobbyPopupManager.showOneButtonPopup("Failed to finish ad", "Close", null);
		}
	}

	void Start () {
		Debug.Log ("ItemShopManager.Start");
	}

	/// <summary>
	/// _highlightElapsed accumulates frame time; _headerHighlightIndex cycles through the three
	/// header items, 0 to 2.
	/// </summary>
	float _highlightElapsed = 0.0f;
	int _headerHighlightIndex = 0;
	/// <summary>
	/// After more than 5 s the highlight advances and wraps, e.g. 2 becomes 3 and then 0. The free
	/// buttons are refreshed every frame. A click on a header sets the index but keeps the timer
	/// running, so the next automatic step can come in under 5 s.
	/// </summary>
	void Update () {
		_highlightElapsed += Time.deltaTime;
		if (_highlightElapsed > 5f) {
			_highlightElapsed = 0f;
			_headerHighlightIndex++;
			if (_headerHighlightIndex > 2) {
				_headerHighlightIndex = 0;
			}
			HighlightItem(itemOrder: _headerHighlightIndex);
		}

		UpdateFreeButtons ();
	} // end of Update

	/// <summary>
	/// Once lastWatched + 3600 is before now, the button is shown, labelled Free and enabled.
	/// Otherwise it is disabled if active and shows the time left as hh:mm:ss. Example: watched at
	/// 10000, now 10900 gives diff 2700 s and the label 00:45:00.
	/// </summary>
	void UpdateFreeButtons () {
		double currentTimestamp = GameUtils.Timestamp_second_Since2015 ();
		if (lastWatchedAtForItemSlow + _regenFreeItemTime < currentTimestamp) {
			NGUITools.SetActive (FreeItemSlowButton, true);
			FreeItemSlowButtonLabel.text = "Free";
			FreeItemSlowButton.GetComponent<UIButton> ().isEnabled = true;
		}
		else {
			if (FreeItemSlowButton.activeSelf) {
				FreeItemSlowButton.GetComponent<UIButton> ().isEnabled = false;
			}
			double diff = _regenFreeItemTime - currentTimestamp + lastWatchedAtForItemSlow;
			TimeSpan ts = TimeSpan.FromSeconds(diff);
			FreeItemSlowButtonLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
		}
		if (lastWatchedAtForItemTime + _regenFreeItemTime < currentTimestamp) {
			NGUITools.SetActive (FreeItemTimeButton, true);
			FreeItemTimeButtonLabel.text = "Free";
			FreeItemTimeButton.GetComponent<UIButton> ().isEnabled = true;

		}
		else {
			if (FreeItemTimeButton.activeSelf) {
				FreeItemTimeButton.GetComponent<UIButton> ().isEnabled = false;
			}
			double diff = (lastWatchedAtForItemTime + _regenFreeItemTime) - currentTimestamp;
			TimeSpan ts = TimeSpan.FromSeconds(diff);
			FreeItemTimeButtonLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
		}
	} // end of UpdateFreeButtons

	/// <summary>
	/// Indexed by header order 0 to 2; HighlightItem reads index i from itemIcons, itemQuantity and
	/// the descriptions, so each needs at least three entries.
	/// </summary>
	public UIButton[] itemIcons;
	public UILabel[] itemQuantity;
	public UILabel itemDescription;
	private string[] itemDescriptionStrings = {
		"Increase your prep time by 20 secs",
		"Slow down the orbit’s rotation speed",
		"Get rid of everything in your way"
	};

	/// <summary>
	/// Colours the chosen entry in the accent colour and the other two grey, and shows its
	/// description; an itemOrder outside 0 to 2 greys all three and keeps the old description.
	/// </summary>
	void HighlightItem (int itemOrder) {
		_headerHighlightIndex = itemOrder;
		for(int i = 0; i < 3; i++) {
			if(itemOrder == i) {
				itemQuantity[i].color = new Color(234f/255f, 102f/255f, 84f/255f); //(#EA6654)
				itemIcons[i].defaultColor = new Color(234f/255f, 102f/255f, 84f/255f);
				itemDescription.text = itemDescriptionStrings[i];
			}
			else {
				itemQuantity[i].color = new Color(70f/255f, 70f/255f, 70f/255f);
				itemIcons[i].defaultColor = new Color(70f/255f, 70f/255f, 70f/255f);
			}
		}
	}

	/// <summary>
	/// Bound to the three header icons; each moves the rotating highlight to that entry.
	/// </summary>
	public void OnClickHighlight0() { HighlightItem(0); }
	public void OnClickHighlight1() { HighlightItem(1);	}
	public void OnClickHighlight2() { HighlightItem(2); }


	/// <summary>
	/// true hides the close button and item body and shows the loading indicator; false reverses
	/// this.
	/// </summary>
	void setWaitingView(bool isWaiting) {
		NGUITools.SetActive(closeButton, !isWaiting);
		NGUITools.SetActive(loadingIndicator, isWaiting);
		NGUITools.SetActive(itemBodyPanel.gameObject, !isWaiting);
		NGUITools.SetActive(itemBodyPanel.gameObject, !isWaiting);
	}

	string[] pendingTransactions;
	/// <summary>
	/// Resends stored purchases to the server. Each non-empty entry is split on '!': fields 0 and 1
	/// are passed as given, and field 2 is mapped from item id to product id. Entries are removed
	/// only when OnBuyItem gets a success or finished-transaction reply.
	/// </summary>
	void handlePendingTransactions() {
		pendingTransactions = PeldaroStoreManager.getPendingTransactions();
		for(int i = 0; i < pendingTransactions.Length; i++) {
			if(!String.IsNullOrEmpty(pendingTransactions[i])) {
				String[] pendingInfo = pendingTransactions[i].Split('!');
				if(pendingInfo.Length >= 3) {
					Debug.Log("pendingInfo[2]:" + pendingInfo[2]);
				}
				PeldaroNetwork.BuyItem(ItemAssets.GetProductIdFromItemId(pendingInfo[2]), pendingInfo[1], pendingInfo[0]);
			}
		}
	}

	/// <summary>
	/// Marks the reply as received for BuyItemTimeout. On success, or on an already finished
	/// transaction, it deletes the pending entry keyed by transactionId (orderId when that is
	/// absent) and tells the player. Any other status only refreshes the counts and ends the wait.
	/// </summary>
	public void OnBuyItem (BSONObject obj) {
		didReceivePurchaseResult = true;
		int status = (int)obj["status"];
		if(status == (int)CommandStatus.success) {
			//Should delete data
			String transactionId = (string)(obj.ContainsKey("transactionId") ? obj["transactionId"] : obj["orderId"]);
			PeldaroStoreManager.deletePendingTransaction(transactionId);
			lobbyPopupManager.showNoButtonPopup("Thank you for purchasing.", 3f, null);
		}
		else  if(status == (int)CommandStatus.FinishedTransaction) {
			if(obj.ContainsKey("transactionId") || obj.ContainsKey("orderId")) {
				String transactionId = (string)(obj.ContainsKey("transactionId") ? obj["transactionId"] : obj["orderId"]);
				PeldaroStoreManager.deletePendingTransaction(transactionId);
				lobbyPopupManager.showOneButtonPopup("Your item is updated", "OK", null);
			}		
		}
		UpdateItemQuantity ();
		setWaitingView(false);
	} // end of OnBuyItem

}
