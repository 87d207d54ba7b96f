// Stands in for the Unity player's main loop: starts the game (Host), runs frames and reads typed commands from standard
// input, one a line, while the game runs; end of input or `quit` ends the program.
using System;
using System.Collections.Concurrent;
using System.Threading;

static class Program
{
	static void Main()
	{
		var lines = new BlockingCollection<string>();
		new Thread(() =>
		{
			for (string line; (line = Console.ReadLine()) != null; ) lines.Add(line);
			lines.CompleteAdding();
		}) { IsBackground = true }.Start();

		var host = new Host(Environment.GetEnvironmentVariable("GAME_SERVER_URL"));
		host.Start();
		while (!host.Quit && !lines.IsCompleted)
		{
			if (lines.TryTake(out string command))
			{
				string shown = host.Run(command);
				if (shown.Length > 0) Console.Write(shown.EndsWith("\n") ? shown : shown + "\n");
			}
			host.Frame();
		}
		host.Stop();
	}
}
