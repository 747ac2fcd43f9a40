using UnityEngine;
using Xunit;

public class LoginTests
{
	[Fact]
	public void LogsInAsAGuestAndKeepsTheGuestOnTheNextStart()
	{
		using (var server = Harness.Server()) {
			var data = Harness.NewData();
			Harness.Player(server, data);
			Assert.True(Harness.Lobby(), Harness.Output);
			Assert.Equal("0", Harness.Text("WonCountLabel"));
			var guest = PeldaroNetwork.metaKey;
			var id = PeldaroNetwork.userId;
			Assert.StartsWith("Temp", guest);

			Harness.Player(server, data);
			Assert.True(Harness.Lobby(), Harness.Output);
			Assert.Equal(guest, PeldaroNetwork.metaKey);
			Assert.Equal(id, PeldaroNetwork.userId);
		}
	}
}
