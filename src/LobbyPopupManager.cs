/*
 * Opens lobby popups, each at the next value of a shared depth counter that starts at 1000 and
 * rises by 3 per show, so a later popup lies above earlier ones; three shows give 1000, 1003 and
 * 1006. closeTopPopup closes the active popup with the highest baseDepth, with extra steps for
 * some types.
 */
using UnityEngine;

public class LobbyPopupManager : MonoBehaviour {
	/// <summary>
	/// ItemShopManager puts sub-panels at depth + 1 and + 2, and a gap of 3 keeps them below the
	/// next popup.
	/// </summary>
	private const int depthGapBetweenPopups = 3;

	public Transform cameraTransform;
	public ItemShopManager itemShopManager;
	public GeneralPopupManager generalPopupManager;
	public RematchPopupManager rematchManager;
	public EffectPopupManager effectPopupManager;
	public SharePopupManager sharePopup;
	public TutorialPopupManager tutorialPopup;
	public GameOverPopupManager gameOverPopup;
	public CongratsPopupManager congratsPopup;
	public MarketPopupManager marketPopup;
	/// <summary>
	/// The array closeTopPopup searches; a popup missing from it is never closed by that method.
	/// </summary>
	public PopupManager[] popups;
	public Game game;

	private int popupDepth = 1000;

	/// <summary>
	/// True if any of the eight listed popups is active; effectPopupManager is not checked.
	/// </summary>
	public bool isPopupShown() {
		return itemShopManager.gameObject.activeSelf ||
				generalPopupManager.gameObject.activeSelf ||
				rematchManager.gameObject.activeSelf ||
				sharePopup.gameObject.activeSelf ||
				tutorialPopup.gameObject.activeSelf ||
				gameOverPopup.gameObject.activeSelf ||
				congratsPopup.gameObject.activeSelf ||
				marketPopup.gameObject.activeSelf;
	}

	/// <summary>
	/// Picks the active popup with the largest baseDepth; on a tie the earlier array entry wins.
	/// The market and congrats popups hide closePopup with new, and a call through a PopupManager
	/// reference reaches only the base method, so those two are cast to reach their own. A game
	/// over popup rebuilds the lobby only when initLobby is true. Returns false when nothing is
	/// open.
	/// </summary>
	public bool closeTopPopup(bool initLobby) {
		PopupManager topPopup = null;
		int topPopupDepth = -1;
		for (int i = 0; i < popups.Length; i++) {
			if (popups[i].gameObject.activeSelf && popups[i].baseDepth > topPopupDepth) {
				topPopupDepth = popups[i].baseDepth;
				topPopup = popups[i];
			}
		}
		if (topPopup != null) {
			topPopup.closePopup();
			if (topPopup.GetType().Name == "GameOverPopupManager") {
				if (initLobby) {
					game.InitLobby();
				}
			}
			else if (topPopup.GetType().Name == "MarketPopupManager") {
				((MarketPopupManager)topPopup).closePopup ();
			}
			else if(topPopup.GetType().Name == "CongratsPopupManager") {
				((CongratsPopupManager)topPopup).closePopup();
			}
			return true;
		}
		return false;
	}

	public void showCongratsPopup(GameItemTypes type) {
		congratsPopup.showPopup(popupDepth, type);
		popupDepth += depthGapBetweenPopups;
	}

	public void showMarketPopup() {
		marketPopup.ShowMarketPopup(depth: popupDepth);
		popupDepth += depthGapBetweenPopups;

	}

	public void showTutorialPopup() {
		tutorialPopup.showPopup(popupDepth);
		popupDepth += depthGapBetweenPopups;
	}

	public void showGameOverPopup(Kernys.Bson.BSONObject obj) {
		gameOverPopup.SetGameOverData (obj);
		gameOverPopup.showPopup(popupDepth);
		popupDepth += depthGapBetweenPopups;
	}

	public void showSharePopup() {
		sharePopup.showPopup(popupDepth);
		popupDepth += depthGapBetweenPopups;
	}

	public void showReceivedInvitation(string _prepareKey, string _inviterName, int inviterUserId) {
		rematchManager.SetReceivedInvitationPopup (_prepareKey, _inviterName, inviterUserId);
		rematchManager.showPopup(popupDepth);
		popupDepth += depthGapBetweenPopups;
	}

	/// <summary>
	/// If prices are not loaded yet, a market refresh is requested and a notice shown in place of
	/// the shop; the depth advances either way.
	/// </summary>
	public void showItemShop() {
		Debug.Log ("LobbyPopupManager.showItemSHop");
		if (PeldaroStoreManager.didRefreshItemPrices) {
			itemShopManager.showPopup(popupDepth);
		} else {
			Soomla.Store.SoomlaStore.RefreshMarketItemsDetails ();
			generalPopupManager.SetOneButtonPopup ("Item shop is not available yet.\n Please try later", "Ok", null);
			generalPopupManager.showPopup (popupDepth);
		}
		popupDepth += depthGapBetweenPopups;
	}

	public void showRematchPopup(bool win, int oppUserId, string oppName) {
		rematchManager.ShowRematchRequestPopup (popupDepth, win, oppUserId, oppName);
		popupDepth += depthGapBetweenPopups;
	}

	public void showNoButtonPopup(string body, float showingTime , EventDelegate callback) {
		generalPopupManager.SetNoButtonPopup(body, showingTime, callback);
		generalPopupManager.showPopup(popupDepth);
		popupDepth += depthGapBetweenPopups;
	}

	public void showOneButtonPopup(string body, string button , EventDelegate callback) {
		generalPopupManager.SetOneButtonPopup(body, button, callback);
		generalPopupManager.showPopup(popupDepth);
		popupDepth += depthGapBetweenPopups;
	}

	public void showTwoButtonPopup(string body, string button1 , string button2, EventDelegate callback1, EventDelegate callback2) {
		generalPopupManager.SetTwoButtonPopup(body, button1, button2, callback1, callback2);
		generalPopupManager.showPopup(popupDepth);
		popupDepth += depthGapBetweenPopups;
	}

	public void showEffectPopup(GameItemTypes itemType) {
		effectPopupManager.ShowEffectPopupWithItemType(popupDepth, itemType, 1.0f);
		popupDepth += depthGapBetweenPopups;
	}
}
