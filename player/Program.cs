// Replaces the Unity player executable: starts a Session from the command line and feeds it standard input.
using System;

static class Program
{
	static int Main(string[] args)
	{
		try {
			Session.Start(args);
		} catch (ArgumentException e) {
			Console.Error.WriteLine(e.Message);
			Console.Error.WriteLine("usage: player [--master host:port] [--data DIR] [--phase Local|Alpha|Production] [--signin-id ID] [--signin-name NAME]");
			return 2;
		}
		Session.Run(Console.In);
		// Network threads must not keep the process alive.
		Environment.Exit(0);
		return 0;
	}
}
