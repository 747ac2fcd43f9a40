using UnityEngine;
using Xunit;

public class MatchTests
{
	[Fact]
	public void PlaysTheComputerToGameOverAndBackToTheLobby()
	{
		using (var server = Harness.Server()) {
			Harness.Player(server);
			Assert.True(Harness.Lobby(), Harness.Output);
			Assert.True(Harness.Match(), Harness.Output);
			Assert.True(Harness.PlayToGameOver(), Harness.Output);
		}
	}
}
