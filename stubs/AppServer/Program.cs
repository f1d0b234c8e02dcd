// Stand-in for the SDK's backend, in memory: the program. Options: --port N (0, the default: a free
// port), --cert-out FILE (where the public certificate is written, PEM), --seed FILE (default: seed.json
// beside the program). Prints the base URL, the provisioning end point and the certificate file, then
// serves until Ctrl+C or SIGTERM.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace AppServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 0;
			string certOut = null;
			string seed = null;
			for (int i = 0; i < args.Length; i++)
			{
				string value = i + 1 < args.Length ? args[i + 1] : null;
				if (args[i] == "--port" && value != null) { port = int.Parse(value); i++; }
				else if (args[i] == "--cert-out" && value != null) { certOut = value; i++; }
				else if (args[i] == "--seed" && value != null) { seed = value; i++; }
				else
				{
					Console.Error.WriteLine("usage: AppServer [--port N] [--cert-out FILE] [--seed FILE]");
					return 2;
				}
			}

			var (url, certFile, stop) = AppServerHost.Start(port, seed, certOut);
			Console.WriteLine("AppServer stand-in on " + url);
			Console.WriteLine("provisioning: " + url + "/provisioning");
			Console.WriteLine("certificate: " + certFile);

			ManualResetEventSlim done = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; done.Set(); };
			using PosixSignalRegistration term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => done.Set());
			done.Wait();
			stop();
			return 0;
		}
	}
}
