// Stand-in for the game's servers: the console program (options in ServerOptions.Parse); runs until killed.
using System;
using System.Threading;

namespace GameServer
{
	static class Program
	{
		static void Main(string[] args)
		{
			var server = StandInServer.Start(ServerOptions.Parse(args));
			Console.WriteLine("listening https=" + server.HttpsPort + " tcp=" + server.TcpPort + " cert=" + server.CertFile);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
