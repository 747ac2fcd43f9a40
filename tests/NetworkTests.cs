/*
 * Checks how the client copes with lost or dropped connections and how its Game message handlers
 * read server values of different numeric kinds. Each test starts a server in a using block so it
 * is disposed at the end, registers a player and waits for the lobby. It then either calls popup
 * methods directly or sends Game messages with SendMessage, and watches the scene, the peer state
 * and the log. Every assertion passes Harness.Output as its message, so a failure shows the client
 * log.
 */
using System;
using System.Linq;
using Kernys.Bson;
using Peldaro;
using UnityEngine;
using Xunit;

public class NetworkTests
{
	/// <summary>
	/// Single throws when the scene has no object or several objects with this name, so a test
	/// fails at once instead of using the wrong popup.
	/// </summary>
	static ReconnectManager ReconnectPopup()
	{
		return Host.SceneObjects().Single(o => o.name == "ReconnectPopup").GetComponent<ReconnectManager>();
	}

	[Fact]
	public void ReconnectPopupReloadsLoginWhenConnectedElseReconnectsLogsInAndCloses()
	{
		using (var server = Harness.Server()) {
			Harness.Player(server);
			Assert.True(Harness.Lobby(), Harness.Output);
			var popup = ReconnectPopup();
			int finished = 0;
			// First case, still connected to the lobby: the callback counts how often the popup
			// reports it finished, and here it must stay at 0 because this branch restarts the
			// game instead.
			popup.showPopup(2000, 0, () => finished++);
			popup.checkConnection();
			var shownAt = Time.time;
			// After 15.1 s the restart text is shown, and the Login scene appears with a total of
			// 15.95 to 16.1 s since shownAt, so the reload comes about a second after the failure
			// text.
			Harness.Do("wait 15.1");
			Assert.Equal("Failed to connect to server\nRestarting game.", popup.statusLabel.text);
			Assert.NotNull(GameObject.Find("Game"));
			Assert.True(Harness.Until(() => GameObject.Find("Login") != null), Harness.Output);
			Assert.InRange(Time.time - shownAt, 15.95f, 16.1f);
			Assert.Equal(0, finished);

			// Disconnected from the lobby (in a match): reconnects, Game logs in, the popup closes.
			Assert.True(Harness.Lobby(), Harness.Output);
			// Joining a match leaves the lobby server, as the next test's OnDisconnected:
			// LobbyServer log shows, so the popup now has a reconnect to do.
			Assert.True(Harness.Match(), Harness.Output);
			// Looked up again after the scene change above.
			popup = ReconnectPopup();
			Assert.Equal("", popup.statusLabel.text);
			popup.showPopup(2000, 0, () => finished++);
			popup.checkConnection();
			// The callback runs once after the peer is back on the lobby server in the Logined
			// state, and 0.6 s later the popup object is inactive.
			Assert.True(Harness.Until(() => finished == 1), Harness.Output);
			Assert.Equal("Reconnecting...", popup.statusLabel.text);
			Assert.True(PeldaroNetwork.ConnectedToLobbyServer);
			Assert.Equal(PeerState.Logined, PeldaroNetwork.peldaroPeer.State);
			Harness.Do("wait 0.6");
			Assert.False(popup.gameObject.activeSelf);
		}
	}

	[Fact]
	public void OnlyADisconnectNotMadeOnPurposeGoesBackToLogin()
	{
		// Not in a using block, because disposing it by hand mid-test is what makes the disconnect
		// unexpected.
		var gone = Harness.Server();
		Harness.Player(gone);
		Assert.True(Harness.Lobby(), Harness.Output);
		gone.Dispose();
		Assert.True(Harness.Until(() => GameObject.Find("Login") != null), Harness.Output);
		Assert.Contains("MoveToLogin: False", Harness.Output);

		using (var server = Harness.Server()) {
			Harness.Player(server);
			Assert.True(Harness.Lobby(), Harness.Output);
			Assert.True(Harness.Match(), Harness.Output);
			Assert.Contains("OnDisconnected: LobbyServer", Harness.Output);
			// The deliberate lobby disconnect for the match is logged, but it must not reach
			// MoveToLogin.
			Assert.DoesNotContain("MoveToLogin", Harness.Output);
		}
	}

	[Fact]
	public void ScriptsReadServerNumbersUnderTheirOwnKindsAndSkipMissingKeys()
	{
		using (var server = Harness.Server(o => o.AiWait = 1)) {
			Harness.Player(server);
			Assert.True(Harness.Lobby(), Harness.Output);
			var game = GameObject.Find("Game");
			Harness.Do("tap QuickStartButton");
			var error = new BSONObject();
			// status is a double here and a long further down, so OnError has to accept both
			// numeric kinds.
			error["status"] = -400.0;
			game.SendMessage("OnError", error);
			Assert.Equal("Game server is not available for a while.\n Try again later, please.", Harness.Text("PopupBodyLabel"));
			// -400 shows the unavailable popup and moves the peer to QuickStartCanceling; the peer
			// returns to Logined on its own afterwards.
			Assert.Equal(PeerState.QuickStartCanceling, PeldaroNetwork.peldaroPeer.State);
			Assert.Equal("", Harness.Text("LobbyStatusLabel"));
			Assert.True(Harness.Until(() => PeldaroNetwork.peldaroPeer.State == PeerState.Logined), Harness.Output);

			Assert.True(Harness.Match(), Harness.Output);
			Assert.True(Harness.Until(() => GameManager.gameState == GameState.MyTurn), Harness.Output);
			// The server relays USEITEM with an int delay; OnUseItem reads it as a double.
			var count = int.Parse(Harness.Text("PItemPlusTimeCount"));
			Harness.Do("tap PItemPlusTime");
			// The count drops by one only when OnUseItem has read the relayed delay.
			Assert.True(Harness.Until(() => Harness.Text("PItemPlusTimeCount") == (count - 1).ToString(), 5), Harness.Output);

			// AddObstacle parents to "Center" + (string) of the int orbit index (free spots from the game itself).
			foreach (var obstacle in GameManager.ReserveAvailableObstaclePoints(0, 1))
				game.SendMessage("AddObstacle", obstacle);
			var placed = GameObject.FindGameObjectsWithTag("Obstacle");
			Assert.NotEmpty(placed);
			// Every obstacle ends up under Center0, matching the 0 passed when reserving the
			// points.
			Assert.All(placed, o => Assert.Equal("Center0", o.transform.parent.name));

			var noType = new BSONObject();
			noType["winnerId"] = PeldaroNetwork.userId;
			// A game over without a type key is skipped, so the state stays MyTurn.
			game.SendMessage("OnGameOver", noType);
			Assert.Equal(GameState.MyTurn, GameManager.gameState);

			error["status"] = (long)-4;
			// -4 sent as a long leads back to the Login scene within 0.1 s.
			game.SendMessage("OnError", error);
			Harness.Do("wait 0.1");
			Assert.NotNull(GameObject.Find("Login"));
		}
	}
}
