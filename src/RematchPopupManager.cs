/*
 * Drives one popup for both sides of a rematch or match request. The inviter opens it with
 * ShowRematchRequestPopup, which sends the invite, after a random delay when playing against the
 * AI. OnInvite then stores the prepareKey that Onbutton2 needs in order to cancel. The invitee's
 * popup is set up by SetReceivedInvitationPopup, and its buttons accept or decline using that key.
 * Replies arrive in OnAccept, OnCancelInvite, OnJoin and the two timeout handlers, most of which
 * close the popup, often after a short delay.
 */
using System.Collections;
using Peldaro;
using Kernys.Bson;
using UnityEngine;

public class RematchPopupManager : PopupManager
{
	public delegate void RematchRequestDeclinedDelegate();
	/// <summary>
	/// Called when a request ends without a game: a decline or either timeout.
	/// </summary>
	public RematchRequestDeclinedDelegate rematchRequestDeclinedDelegate;
	public UILabel titleLabel;
	string _prepareKey;
	public GameObject titleGO;
	public GameObject Button1GO;
	public GameObject Button2GO;
	public GameObject loadingIndicatorGO;
	public UILabel loadingIndicatorLabel;
	public UILabel button1Label;
	public UISprite button2Sprite;
	public UILabel bodyLabel;

	public GameOverPopupManager gameOverPopup;

	string _inviterName;

	/// <summary>
	/// Host object for the delayed SendInvite tween, created once in Awake and reused.
	/// </summary>
	GameObject _delayedJobSendInvite;

	public void Awake()
	{
		_delayedJobSendInvite = new GameObject ("_delayedJobSendInvite");
	}

	void SendInvite()
	{
		// If the popup was closed during the AI delay, no invite is sent.
		if (gameObject.activeSelf) {
			PeldaroNetwork.Invite (GameManager.OppUserId);
		}
	}

	public void ShowRematchRequestPopup(int popupDepth, bool win, int userId, string userName)
	{
		// A key left by an earlier invitation is not this request's; OnInvite fills it.
		_prepareKey = null;
		CenterCancelButton ();
		loadingIndicatorGO.SetActive(false);
		showPopup (popupDepth);

		if (PeldaroNetwork.ConnectedToLobbyServer) {
			if ( win ) {
				loadingIndicatorLabel.text = "Let’s beat your opponent once again!";
				loadingIndicatorGO.SetActive (true);
			} else {
				loadingIndicatorLabel.text = "Time for revenge!";
				loadingIndicatorGO.SetActive (true);
			}

			bodyLabel.text = string.Empty;
			if (GameManager.gameType == GameType.AI) {
				// Integer Random.Range excludes its upper bound, so the delay is 2, 3 or 4
				// seconds.
				int randomSec = Random.Range(2,5);
				PeldaroTweenManager.tweenDelayedJob(_delayedJobSendInvite, randomSec, new EventDelegate(SendInvite));
			} else {
				SendInvite();
			}
		} else {
			// Without a lobby connection the popup shows a message and closes itself after one
			// second.
			loadingIndicatorGO.SetActive(false);
			bodyLabel.text = "Please try later.";
			StartCoroutine(waitAndHidePopup());
		}
	}

	public void SetReceivedInvitationPopup(string prepareKey, string inviterName, int inviterUserId)
	{
		_inviterName = inviterName;
		this._prepareKey = prepareKey;
		titleGO.SetActive (true);
		Button1GO.SetActive (true);
		Button2GO.SetActive (true);
		loadingIndicatorGO.SetActive(false);

		button1Label.text = "Accept";

		// Narrows button 2 to 460 and moves it to x 242 so both buttons fit; CenterCancelButton
		// undoes this with width 944 at x 0.
		button2Sprite.width = 460;
		Button2GO.transform.localPosition = new Vector3(242, Button2GO.transform.localPosition.y, 0);

		// The same user as the current opponent means a rematch; anyone else is a fresh match
		// request.
		if ( GameManager.OppUserId == inviterUserId ) {
			bodyLabel.text = "'"+inviterName+"' wants to play again.\nDo you accept?";
			titleLabel.text = "Rematch";
		} else {
			bodyLabel.text = "'"+inviterName+"' wants to play with you.\nDo you accept?";
			titleLabel.text = "Match request";
		}
	}

	// accept
	public void Onbutton1()
	{
		// Taps are ignored unless the peer is in the Invited state.
		if (PeldaroNetwork.peldaroPeer.State != PeerState.Invited) {
			return;
		}

		PeldaroNetwork.Accept (_prepareKey, true);

		Button1GO.SetActive (false);
		Button2GO.SetActive (false);

		bodyLabel.text = string.Empty;
		loadingIndicatorGO.SetActive (true);
		loadingIndicatorLabel.text = "Game is now starting";
	}

	// Match request popup - cancel button
	public void Onbutton2()
	{	
		switch (PeldaroNetwork.peldaroPeer.State)
		{
		case PeerState.Inviting :
			GameUtils.Log("Cancel invite while waiting for response");
			// The key arrives only with OnInvite, so a cancel before that sends nothing and just
			// closes the popup.
			if (!string.IsNullOrEmpty (_prepareKey)) {
				PeldaroNetwork.CancelInvite (_prepareKey);
			}
			break;
			
		case PeerState.Invited :
			PeldaroNetwork.Accept ( _prepareKey , false);
			break;
		}
		
		closePopup ();
	}

	private void OnCancelInvite(BSONObject obj) {
		Debug.Log ("OnCancelInvite");
		string prepareKey = (string)obj ["prepareKey"];
		// Acts only on the cancellation of the invitation this popup is showing.
		if (this._prepareKey == prepareKey) {
			loadingIndicatorGO.SetActive (false);
			bodyLabel.text = _inviterName+" cancelled match request";
			Button1GO.SetActive (false);
			Button2GO.SetActive (false);
			StartCoroutine(waitAndHidePopup());
		}
	}

	private void OnAccept(BSONObject obj) {
		// A peer back in the Logined state means the request was already dropped, so a late reply
		// is ignored.
		if (PeldaroNetwork.peldaroPeer.State == PeerState.Logined) {
			GameUtils.Log ("Request Cancelled. discarding OnAccept");
			return;
		}
		
		if ( (bool)obj ["accept"] ) {
			Debug.Log ("Accepted. Connecting");

			// An accepted match sets the game type from the reply's 'ai' flag, marks a reconnect
			// and disconnects; the popup stays open with the loading indicator.
			if ( obj["ai"].boolValue ) {
				GameManager.gameType = GameType.AI;	
			}else{
				GameManager.gameType = GameType.PvP;
			}
			
			PeldaroNetwork.Reconnecting = true;
			GameManager.gameState = GameState.StartingGame;
			PeldaroNetwork.Disconnect ();

			Button1GO.SetActive (false);
			Button2GO.SetActive (false);
			loadingIndicatorGO.SetActive (true);
		} else {
			// Decline path: disables play again, notifies the delegate and closes the popup after
			// one second.
			gameOverPopup.DisablePlayAgainButton();
			GameUtils.Log ("MatchDeclined");
			if (rematchRequestDeclinedDelegate != null) {
				rematchRequestDeclinedDelegate();
			} else {
				GameUtils.Log ("rematchRequestDeclinedDelegate null");
			}
			loadingIndicatorGO.SetActive (false);
			Button1GO.SetActive (false);
			Button2GO.SetActive (false);
			bodyLabel.text = "'"+GameManager.OppUserName+"' declined";
			StartCoroutine (waitAndHidePopup ());
		}
	}

	private void OnJoin(BSONObject obj) {
		closePopup ();
	}

	IEnumerator waitAndHidePopup() {
		GameUtils.Log("GameResult.waitAndHidePopup");
		yield return new WaitForSeconds(1f);
		closePopup();
	}

	/// <summary>
	/// Feeds OnAccept a made-up accept whose 'ai' flag matches the current game type; the Logined
	/// guard still applies.
	/// </summary>
	public void simulation() {
		BSONObject obj = new BSONObject ();
		obj ["accept"] = true;
		obj ["ai"] = GameManager.gameType == GameType.AI;
		this.OnAccept (obj);
	}

	private void OnInviteTimeout() {
		loadingIndicatorGO.SetActive (false);
		bodyLabel.text = "No response.";

		// The host object is looked up by name and created only if it is absent, so repeated
		// timeouts reuse one; InviteTimeout runs 1.5 s later.
		GameObject obj = GameObject.Find ("_delayedJobInviteTimeout");
		if (obj == null) {
			obj = new GameObject ("_delayedJobInviteTimeout");
		}
		PeldaroTweenManager.tweenDelayedJob (obj, 1.5f, new EventDelegate (InviteTimeout));
	}

	void InviteTimeout()
	{
		if (rematchRequestDeclinedDelegate != null) {
			rematchRequestDeclinedDelegate();
		} else {
			GameUtils.Log ("rematchRequestDeclinedDelegate null");
		}
		gameOverPopup.DisablePlayAgainButton();
		closePopup ();
	}

	private void OnJoinTimeout() {
		loadingIndicatorGO.SetActive (false);
		bodyLabel.text = "Connection fail.";

		GameObject obj = GameObject.Find ("_delayedJobJoinTimeout");
		if (obj == null) {
			obj = new GameObject ("_delayedJobJoinTimeout");
		}
		PeldaroTweenManager.tweenDelayedJob (obj, 1.5f, new EventDelegate (JoinTimeout));
	}

	void JoinTimeout()
	{
		// Unlike InviteTimeout, this leaves the play-again button enabled.
		if (rematchRequestDeclinedDelegate != null) {
			rematchRequestDeclinedDelegate();
		} else {
			GameUtils.Log ("rematchRequestDeclinedDelegate null");
		}
		closePopup ();
	}

	void CenterCancelButton() {
		button2Sprite.gameObject.transform.localPosition = new Vector3(0,button2Sprite.gameObject.transform.localPosition.y,0);
		button2Sprite.width = 944;
		Button2GO.SetActive (true);
		Button1GO.SetActive (false);
	}

	private void OnInvite(BSONObject obj)
	{
		if (obj.ContainsKey ("userId")) {
			int userId = (int)obj["userId"];
			// Takes only the notice about this user's own pending invite, and stores its
			// prepareKey.
			if (PeldaroNetwork.peldaroPeer.State == PeerState.Inviting && userId == PeldaroNetwork.userId) {
				CenterCancelButton ();
				loadingIndicatorGO.SetActive(true);
				bodyLabel.text = string.Empty;
				_prepareKey = (string)obj["prepareKey"];
			}
		}
	}
}
