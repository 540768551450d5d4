// Stands in for the sync server that SyncroManager talks to, which is outside code not available
// here: runs SyncroServer on the port given on the command line until the process is stopped.
using System;
using System.Threading;

namespace SyncServer
{
	static class Program
	{
		static int Main(string[] args)
		{
			int port;
			if (args.Length != 1 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: SyncServer <port>");
				return 1;
			}

			var server = new SyncroServer() { Log = Console.Out };
			server.Start(port);
			Console.WriteLine("Sync server stand-in on http://127.0.0.1:{0}/ (Ctrl+C stops it)", port);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
