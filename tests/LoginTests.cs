/*
 * Covers login: a guest account kept between starts, win records and coins after a two-player
 * match, master-info failures, notices and a required update, and the version comparison used for
 * the update check. Each call to Harness.Player restarts the player against the given server and
 * data directory, so the second start of a data directory shows what was saved.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

public class LoginTests
{
	/// <summary>
	/// Joins rank, wins and coins with slashes, for example 1/0/0.
	/// </summary>
	static string Figures()
	{
		return Harness.Text("RankLabel") + "/" + Harness.Text("WonCountLabel") + "/" + Harness.Text("CoinCountLabel");
	}

	[Fact]
	public void LogsInAsAGuestAndKeepsTheGuestOnTheNextStart()
	{
		using (var server = Harness.Server(o => o.AiWait = 60)) {
			// Separate data directories become separate guest accounts.
			var data = Harness.NewData();
			var otherData = Harness.NewData();
			Harness.Player(server, data);
			Assert.True(Harness.Lobby(), Harness.Output);
			Assert.Equal("1/0/0", Figures());
			var guest = PeldaroNetwork.metaKey;
			var id = PeldaroNetwork.userId;
			var name = PeldaroNetwork.userName;
			// Guest keys start with Temp, and the guest name is kept under the GuestName
			// preference.
			Assert.StartsWith("Temp", guest);
			Assert.Equal(name, PlayerPrefs.GetString("GuestName"));

			// A second player (its own process) meets this one and gives up: this one wins.
			using (var other = new OtherPlayer(server, otherData)) {
				Assert.True(other.Until("showTutorial"), other.Output);
				other.Do("tap QuickStartButton");
				Assert.True(Harness.Until(() => Harness.Logged(" QUICKSTART")), Harness.Output);
				Assert.True(Harness.Match(), Harness.Output + other.Output);
				// The first GiveUpButton tap slides the button in, the second asks, and
				// PopupButton1 confirms.
				foreach (var c in new[] { "wait 0.5", "tap GiveUpButton", "wait 0.5", "tap GiveUpButton", "wait 0.3", "tap PopupButton1" })
					other.Do(c);
				Assert.True(other.Until("Give up"), other.Output);
				Assert.True(Harness.Until(() => GameObject.Find("GameOverPopup") != null), Harness.Output);
			}
			Assert.True(GameObject.Find("GameOverWin").transform.localPosition.y < 0);
			var coins = int.Parse(Harness.Text("GameOverCoinCountLabel"));
			// A win pays at least 10 coins.
			Assert.True(coins >= 10);

			Harness.Player(server, data);
			Assert.True(Harness.Lobby(), Harness.Output);
			Assert.Equal(guest, PeldaroNetwork.metaKey);
			Assert.Equal(id, PeldaroNetwork.userId);
			Assert.Equal(name, PeldaroNetwork.userName);
			// Coins are shown with thousands separators, so 1234 would read 1,234.
			Assert.Equal("1/1/" + coins.ToString("#,##0"), Figures());

			Harness.Player(server, otherData);
			Assert.True(Harness.Lobby(), Harness.Output);
			// The losing player ranks second with no wins and no coins.
			Assert.Equal("2/0/0", Figures());
		}
	}

	[Fact]
	public void ShowsTheMasterInfoErrorNoticeAndUpdatePopups()
	{
		// The server is disposed before the player starts, so its master-info request fails and
		// the player shows the network error.
		var down = Harness.Server();
		down.Dispose();
		Harness.Player(down);
		Assert.True(Harness.Until(() => Harness.Text("PopupBodyLabel") == "Please check network connection."), Harness.Output);
		Assert.Equal("OK", Harness.Text("PopupButtonCenterLabel"));
		// A new server takes over the same HTTPS port. The player stays on the popup until OK is
		// tapped, then retries and reaches the lobby.
		using (var server = Harness.Server(o => o.HttpsPort = down.HttpsPort)) {
			Harness.Do("wait 1");
			Assert.Null(GameObject.Find("Game"));
			Harness.Do("tap PopupButtonCenter");
			Assert.True(Harness.Lobby(), Harness.Output);
		}

		using (var server = Harness.Server(o => o.Notice = "Down at noon")) {
			Harness.Player(server);
			Assert.True(Harness.Until(() => Harness.Text("PopupBodyLabel") == "Down at noon"), Harness.Output);
			Assert.Equal("Close", Harness.Text("PopupButtonCenterLabel"));
			// The notice stops the login: no LOGIN, no lobby; Close reloads Login, which asks again.
			Assert.False(Harness.Until(() => Harness.Logged(" LOGIN") || GameObject.Find("Game") != null, 3), Harness.Output);
			Assert.Equal("Down at noon", Harness.Text("PopupBodyLabel"));
			Harness.Do("tap PopupButtonCenter");
			// Two masterInfo entries split the output into three parts, which shows the notice was
			// requested a second time.
			Assert.True(Harness.Until(() => Harness.Output.Split("masterInfo:").Length == 3 && Harness.Text("PopupBodyLabel") == "Down at noon"), Harness.Output);
			Assert.False(Harness.Logged(" LOGIN"), Harness.Output);
		}

		// With this marker in the notice, the login goes through to the lobby.
		using (var server = Harness.Server(o => o.Notice = "Down at noon #PASSTHROUGH#")) {
			Harness.Player(server);
			Assert.True(Harness.Lobby(), Harness.Output);
		}

		// A minimum version above the version shown in the lobby brings up the update popup; its
		// button opens the store page on this server's HTTPS port.
		using (var server = Harness.Server(o => o.MinVersion = "0.3.10")) {
			Harness.Player(server);
			Assert.True(Harness.Until(() => Harness.Text("PopupBodyLabel") == "업데이트가 필요합니다."), Harness.Output);
			Harness.Do("tap PopupButtonCenter");
			Assert.True(Harness.Until(() => Harness.Logged("OpenURL: https://127.0.0.1:" + server.HttpsPort + "/store\n"), 5), Harness.Output);
			Assert.Null(GameObject.Find("Game"));
		}
	}

	/// <summary>
	/// Parts are compared as numbers, so a required 1.10.0 is more than 1.9.5 because 10 &gt; 9,
	/// although "10" sorts before "9" as text.
	/// </summary>
	[Theory]
	[InlineData("1.10.0", "1.9.5", false)]
	[InlineData("1.9.5", "1.10.0", true)]
	[InlineData("1.2.3", "1.2.3", true)]
	[InlineData("1.2", "1.2.0", true)]
	[InlineData("1.2.1", "1.2", false)]
	[InlineData("1.x.0", "1.0.0", true)]
	[InlineData("1.1.0", "1.x.9", false)]
	[InlineData("1.2.3.9", "1.2.3", true)]
	[InlineData("1.0.9", "1.1.0", true)]
	public void ComparesAppVersionsPartByPartAsNumbers(string required, string current, bool currentIsEnough)
	{
		// GetUninitializedObject creates a Login without running any constructor, so the private
		// CompareAppVersion can be called through reflection without a scene.
		var login = (Login)RuntimeHelpers.GetUninitializedObject(typeof(Login));
		var compare = typeof(Login).GetMethod("CompareAppVersion", BindingFlags.Instance | BindingFlags.NonPublic);
		Assert.Equal(currentIsEnough, compare.Invoke(login, new object[] { required, current }));
	}
}
