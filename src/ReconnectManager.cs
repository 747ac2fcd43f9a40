/*
 * Reconnect popup built on a small status machine. checkConnection marks a ping as sent when the
 * lobby connection is up, or starts a reconnect when it is not. OnConnected, OnPing and OnLogin
 * advance the status, and a success closes the popup after 0.3 s, which runs the finish delegate.
 * A 15 s watchdog loads the Login scene unless the status has reached LoggedIn.
 */
using UnityEngine;
using System.Collections;
using Peldaro;

/// <summary>
/// Reconnect manager.
/// </summary>
public class ReconnectManager : PopupManager {

	private enum Status {
		checking,
		pingSent,
		pingReceived,
		reconnecting,
		connected,
		LoggingIn,
		LoggedIn
	}

	private GeneralDelegate reconnectFinishedDelegate;
	private Status _status;
	private Status status
	{
		get { return _status; }
		set { _status = value; }
	}

	public UILabel statusLabel;

	/// <summary>
	/// Stores the delegate that closePopup calls before the close tween starts.
	/// </summary>
	public void showPopup(int popupDepth, float x, GeneralDelegate _reconnectFinishDelegate) {
		this.reconnectFinishedDelegate = _reconnectFinishDelegate;
		base.showPopup (popupDepth);
	}

	/// <summary>
	/// Hides the base closePopup with new so the delegate runs; a call through a PopupManager
	/// reference would skip it.
	/// </summary>
	public new void closePopup() {
		if (this.reconnectFinishedDelegate != null)
			this.reconnectFinishedDelegate ();
		base.closePopup ();
	}

	/// <summary>
	/// Checks the connection.
	/// </summary>
	public void checkConnection() {
		this.status = Status.checking;
		if (PeldaroNetwork.ConnectedToLobbyServer) {
			Debug.Log ("ReconnectManager.checkConnection: Logged in");
			this.status = Status.pingSent;
		} else {
			Debug.Log ("ReconnectManager.checkConnection: Reconnecting");
			this.reconnect ();
		}
		// The watchdog starts on every call, whichever branch ran.
		StartCoroutine(WaitAndLoadLoginScene());
	}

	/// <summary>
	/// Raises the ping event.
	/// </summary>
	private void OnPing() {
		Debug.Log ("OnPing");
		this.status = Status.pingReceived;
		StartCoroutine(WaitAndClosePopupForSuccess());
	}

	/// <summary>
	/// Raises the disconnected event.
	/// </summary>
	/// <param name="type">Type.</param>
	private void OnDisconnected(ServerConnection type) {
		Debug.Log ("ReconnectManager.OnDisconnected");
		statusLabel.text = "Reconnecting...";
		this.reconnect ();
	}

	/// <summary>
	/// Reconnect this instance.
	/// </summary>
	private void reconnect() {
		this.status = Status.reconnecting;
		PeldaroNetwork.ConnectToLobbyServer ();
	}

	/// <summary>
	/// Raises the connected event.
	/// </summary>
	/// <param name="type">Type.</param>
	private void OnConnected(ServerConnection type) {
		// Only the lobby server counts; the status passes through connected straight to LoggingIn,
		// and OnLogin completes it.
		if (type == ServerConnection.LobbyServer) {
			Debug.Log ("ReconnectManager.OnConnected");
			statusLabel.text = "Reconnecting...";
			this.status = Status.connected;
			this.status = Status.LoggingIn;
		}
	}

	/// <summary>
	/// Logs in success delegate.
	/// </summary>
	private void OnLogin() {
		this.status = Status.LoggedIn;
		StartCoroutine(WaitAndClosePopupForSuccess());
	}

	private IEnumerator WaitAndClosePopupForSuccess() {
		statusLabel.text = "Reconnecting...";
		yield return new WaitForSeconds(0.3f);
		this.closePopup ();
	}

	/// <summary>
	/// Checks twice: after 15 s a failure message shows, and one second later Login loads only if
	/// login still has not succeeded.
	/// </summary>
	private IEnumerator WaitAndLoadLoginScene() {
		yield return new WaitForSeconds(15);
		if (_status != Status.LoggedIn) {
			statusLabel.text = "Failed to connect to server\nRestarting game.";
			yield return new WaitForSeconds(1f);
			if (_status != Status.LoggedIn) {
				Application.LoadLevel (name:"Login");
			}
		}
	}
}
