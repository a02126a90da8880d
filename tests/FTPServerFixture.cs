/*
 * Starts pyftpdlib through python3 on a free loopback port, with write access and a test user,
 * serving a fresh temporary Root. Local is a separate scratch folder for the client side. The
 * constructor waits until the port accepts connections, then opens the shared Client. Dispose
 * kills the server and deletes both folders. FTPCollection makes xunit build one instance for the
 * whole "ftp" collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace GARNEBEX.Network.Tests
{
	/// <summary>
	/// Starts Debian's pyftpdlib on a free loopback port over a temporary folder and opens the one
	/// FTPClientSocket that the integration tests share.
	/// </summary>
	public class FTPServerFixture : IDisposable
	{
		public readonly string Root = Path.Combine (Path.GetTempPath(), "ftproot-" + Guid.NewGuid().ToString("N"));
		public readonly string Local = Path.Combine (Path.GetTempPath(), "ftplocal-" + Guid.NewGuid().ToString("N"));
		public readonly FTPClientSocket Client;
		public readonly int Port;
		private readonly Process server;

		public FTPServerFixture()
		{
			Directory.CreateDirectory (Root);
			Directory.CreateDirectory (Local);
			TcpListener probe = new TcpListener (IPAddress.Loopback, 0);
			probe.Start();
			// Binding a listener to port 0 lets the system pick a free port. The listener is
			// stopped so the server can take that port.
			int port = Port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			server = Process.Start (new ProcessStartInfo ("/usr/bin/python3",
				"-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -d " + Root + " -u tester -P secret")
				{ UseShellExecute = false, RedirectStandardError = true });
			// Reading stderr asynchronously with a no-op handler drains the pipe, so the server
			// cannot stall on a full buffer.
			server.ErrorDataReceived += (s, e) => {};
			server.BeginErrorReadLine();
			// Retries up to 100 times, 100 ms apart. The exception filter lets the 101st
			// SocketException escape and fail the fixture.
			for (int i = 0; ; i++)
			{
				try
				{
					using (TcpClient c = new TcpClient ("127.0.0.1", port)) break;
				}
				catch (SocketException) when (i < 100)
				{
					Thread.Sleep (100);
				}
			}
			Client = new FTPClientSocket ("127.0.0.1", "tester", "secret", port);
			Client.Open();
		}

		public void Dispose()
		{
			server.Kill();
			Directory.Delete (Root, true);
			Directory.Delete (Local, true);
		}
	}

	[CollectionDefinition ("ftp")]
	public class FTPCollection : ICollectionFixture<FTPServerFixture> {}
}
