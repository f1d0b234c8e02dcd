// Starts the game as Unity would (see Boot) and runs the typed commands (see Commands) from standard
// input or a script file; the Debug.Log lines print as they come. --server URL and --cert FILE point the
// SDK at its backend (the AppServer stand-in) and trust its certificate.
using System;
using System.IO;
using UnityEngine;

namespace Player
{
	static class Program
	{
		static int Main(string[] args)
		{
			string data = null, script = null, server = null, cert = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
				else if (args[i] == "--script" && i + 1 < args.Length) script = args[++i];
				else if (args[i] == "--server" && i + 1 < args.Length) server = args[++i];
				else if (args[i] == "--cert" && i + 1 < args.Length) cert = args[++i];
				else { Console.Error.WriteLine("usage: Player [--data DIR] [--script FILE] [--server URL] [--cert FILE]"); return 2; }
			}
			if (data == null)
			{
				string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				data = Path.Combine(string.IsNullOrEmpty(home) ? Path.GetTempPath() : home, ".prirerex");
			}
			Console.WriteLine("data folder: " + Path.GetFullPath(data) + "\n" + Commands.Usage);
			Boot.Start(data, server, cert);
			Commands commands = new Commands(true);
			bool typed = script == null && !Console.IsInputRedirected;
			using (TextReader input = script != null ? new StreamReader(script) : Console.In)
			{
				while (true)
				{
					if (typed) Console.Write("> ");
					string line = input.ReadLine();
					if (line == null) break;
					if (!typed) Console.WriteLine("> " + line);
					if (!commands.Run(line, Console.Out)) break;
				}
			}
			Application.Quit();
			return 0;
		}
	}
}
