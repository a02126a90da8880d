/*
 * Runs FTPClientSocket against a live FTP server on loopback and checks each effect twice, by the
 * server's reply codes and by looking at the server's folder on disk. All tests share one fixture,
 * so they reuse one logged-in client. That client's current directory and exclusions carry over
 * from test to test, so a test that depends on the directory sets it or uses absolute paths.
 * Failures that the client logs instead of throwing are checked by deleting log.txt in the working
 * directory, making the call, and reading the log back.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace GARNEBEX.Network.Tests
{
	/// <summary>
	/// The collection name ties this class to FTPCollection, so one server process and one Client
	/// serve all these tests. Tests in one collection do not run in parallel, which matters because
	/// they share the client and log.txt.
	/// </summary>
	[Collection ("ftp")]
	public class FTPClientSocketTests
	{
		private readonly FTPServerFixture ftp;

		public FTPClientSocketTests (FTPServerFixture fixture)
		{
			ftp = fixture;
		}

		/// <summary>
		/// Maps a server-side path onto the server's root folder on disk, so tests can prepare or
		/// inspect remote files without going through FTP.
		/// </summary>
		private string Remote (string path)
		{
			return Path.Combine (ftp.Root, path);
		}

		private string Local (string path)
		{
			return Path.Combine (ftp.Local, path);
		}

		[Fact]
		public void OpenLogsIn()
		{
			// 257 is the FTP reply to PWD. A second, separate connection must log in on its own,
			// and an Open on port 1 must throw FTPClientException and write "Open()" to the
			// freshly deleted log.
			Assert.Equal (257, ftp.Client.FTPExecute (eFTP_COMMANDS._pwd, "").servercode);
			FTPClientSocket second = new FTPClientSocket ("127.0.0.1", "tester", "secret", ftp.Port);
			second.Open();
			Assert.Equal (257, second.FTPExecute (eFTP_COMMANDS._pwd, "").servercode);
			File.Delete ("log.txt");
			Assert.Throws<FTPClientException> (() => new FTPClientSocket ("127.0.0.1", "tester", "secret", 1).Open());
			Assert.Contains ("Open()", File.ReadAllText ("log.txt"));
		}

		[Fact]
		public void SetCurrentDirectoryCreatesAMissingFolderOnlyWhenAsked()
		{
			// Without the create flag, changing to a missing folder leaves the server untouched.
			// With true, the folder is made and becomes current, as the PWD message shows.
			ftp.Client.SetCurrentDirectory ("/absent");
			Assert.False (Directory.Exists (Remote ("absent")));
			ftp.Client.SetCurrentDirectory ("/made", true);
			Assert.True (Directory.Exists (Remote ("made")));
			Assert.Contains ("/made", ftp.Client.FTPExecute (eFTP_COMMANDS._pwd, "").servermessage);
		}

		[Fact]
		public void FTPExecuteReturnsTheServersReply()
		{
			File.WriteAllText (Remote ("plain.txt"), "x");
			// Commands hand back the server's reply rather than throwing: 257 after MKD, 213 after
			// MDTM, 250 after a completed delete and 550 for a CWD into a missing folder.
			Assert.Equal (257, ftp.Client.FTPExecute (eFTP_COMMANDS._mkdir, "/plain").servercode);
			Assert.Equal (213, ftp.Client.FTPExecute (eFTP_COMMANDS._mdtm, "/plain.txt").servercode);
			Assert.Equal (250, ftp.Client.FTPExecute (eFTP_COMMANDS._delete, "/plain.txt").servercode);
			Assert.False (File.Exists (Remote ("plain.txt")));
			Assert.Equal (550, ftp.Client.FTPExecute (eFTP_COMMANDS._cwd, "/nowhere").servercode);
		}

		[Fact]
		public void ListAndNamesReturnTheFolder()
		{
			Directory.CreateDirectory (Remote ("listed"));
			File.WriteAllText (Remote ("listed/one.txt"), "1");
			File.WriteAllText (Remote ("listed/two.txt"), "22");
			ftp.Client.SetCurrentDirectory ("/listed");
			// ListEntry parses the raw LIST text and uses "/listed" to build each FilePath.
			// two.txt holds two bytes, hence FileSize 2.
			ListEntry list = new ListEntry (ftp.Client.FTPExecute (eFTP_COMMANDS._list, "").servermessage, "/listed");
			Assert.Equal (2, list.Item ("two.txt").FileSize);
			Assert.True (list.Contains ("one.txt"));
			string names = ftp.Client.FTPExecute (eFTP_COMMANDS._ls, "").servermessage;
			Assert.Contains ("one.txt", names);
			Assert.Contains ("two.txt", names);

			// Lines of 131 bytes put a line end at the 524th byte of the listing.
			for (int i = 0; i < 5; i++)
				File.WriteAllText (Remote ("listed/" + new string ('n', 69) + i + ".txt"), "");
			// The count of 7 is the two earlier files plus the five new ones, so the whole listing
			// must come back even with a line end at that byte.
			Assert.Equal (7, new ListEntry (ftp.Client.FTPExecute (eFTP_COMMANDS._list, "").servermessage, "/listed").Count);

			File.Delete ("log.txt");
			// A LIST of a missing folder is logged, not thrown. The PWD that follows must still
			// get 257, so the failure leaves the command channel in step.
			ftp.Client.FTPExecute (eFTP_COMMANDS._list, "/nowhere");
			Assert.Contains ("Could not execute 'LIST /nowhere", File.ReadAllText ("log.txt"));
			Assert.Equal (257, ftp.Client.FTPExecute (eFTP_COMMANDS._pwd, "").servercode);

			// A server that has closed the connection gives only empty reads.
			TcpListener closing = new TcpListener (IPAddress.Loopback, 0);
			closing.Start();
			FTPClientSocket dropped = new FTPClientSocket ("127.0.0.1", "tester", "secret", ((IPEndPoint)closing.LocalEndpoint).Port);
			// Open runs on another task because AcceptSocket blocks this thread until the client
			// connects. Shutting down the peer's sending side makes every later read on the client
			// return empty, and the LIST must then log its failure and return.
			Task opening = Task.Run (() => dropped.Open());
			Socket peer = closing.AcceptSocket();
			peer.Shutdown (SocketShutdown.Send);
			opening.Wait();
			File.Delete ("log.txt");
			dropped.FTPExecute (eFTP_COMMANDS._list, "");
			Assert.Contains ("source: listSocket", File.ReadAllText ("log.txt"));
			peer.Close();
			closing.Stop();
		}

		[Fact]
		public void SendDirectoryMirrorsWithPurgeAndExclusions()
		{
			// changed.txt (8 bytes locally, 3 remotely) must be replaced. same.txt has 5 bytes on
			// both sides and must keep its remote text. The stale, stale/deeper and empty folders
			// and stale.txt exist only remotely and must be gone afterwards.
			string local = Local ("mirror");
			Directory.CreateDirectory (Path.Combine (local, "sub"));
			Directory.CreateDirectory (Path.Combine (local, "skip"));
			File.WriteAllText (Path.Combine (local, "changed.txt"), "new text");
			File.WriteAllText (Path.Combine (local, "same.txt"), "local");
			File.WriteAllText (Path.Combine (local, "sub", "inner.txt"), "inner");
			File.WriteAllText (Path.Combine (local, "skip", "hidden.txt"), "hidden");
			Directory.CreateDirectory (Remote ("mirror/stale/deeper"));
			Directory.CreateDirectory (Remote ("mirror/empty"));
			File.WriteAllText (Remote ("mirror/stale/deeper/old.txt"), "old");
			File.WriteAllText (Remote ("mirror/stale.txt"), "stale");
			File.WriteAllText (Remote ("mirror/changed.txt"), "old");
			File.WriteAllText (Remote ("mirror/same.txt"), "sized");

			// The exclusion keeps the local skip folder from ever being created remotely.
			ftp.Client.XClude ("skip");
			ftp.Client.SendDirectory (local, "/mirror", true, true);

			Assert.Equal ("new text", File.ReadAllText (Remote ("mirror/changed.txt")));
			Assert.Equal ("sized", File.ReadAllText (Remote ("mirror/same.txt")));
			Assert.Equal ("inner", File.ReadAllText (Remote ("mirror/sub/inner.txt")));
			Assert.False (Directory.Exists (Remote ("mirror/skip")));
			Assert.False (Directory.Exists (Remote ("mirror/stale")));
			Assert.False (Directory.Exists (Remote ("mirror/empty")));
			Assert.False (File.Exists (Remote ("mirror/stale.txt")));
		}

		[Fact]
		public void DeleteDirectoryRemovesARemoteTree()
		{
			Directory.CreateDirectory (Remote ("tree/a/b"));
			File.WriteAllText (Remote ("tree/a/b/leaf.txt"), "leaf");
			File.WriteAllText (Remote ("tree/top.txt"), "top");
			// DeleteDirectory takes a name relative to the current directory, so the test first
			// moves to the root. It must remove the nested folders and their files.
			ftp.Client.SetCurrentDirectory ("/");
			ftp.Client.DeleteDirectory ("tree");
			Assert.False (Directory.Exists (Remote ("tree")));

			File.WriteAllText (Remote ("kept.txt"), "kept");
			// Deleting an absent folder must return quietly and touch nothing else.
			ftp.Client.DeleteDirectory ("absent");
			Assert.True (File.Exists (Remote ("kept.txt")));

			// A link is neither a file nor a folder to the listing, so RMD keeps refusing.
			Directory.CreateDirectory (Remote ("linked"));
			Process.Start ("ln", "-s kept.txt " + Remote ("linked/link")).WaitForExit();
			ftp.Client.DeleteDirectory ("linked");
			// The folder survives, and the call must still return.
			Assert.True (Directory.Exists (Remote ("linked")));
		}

		[Fact]
		public void StorAndPutUploadAFile()
		{
			File.WriteAllText (Local ("up.txt"), "uploaded bytes");
			// The argument packs the local source and the remote target, separated by '§'. 226 is
			// the reply that closes a finished transfer.
			Assert.Equal (226, ftp.Client.FTPExecute (eFTP_COMMANDS._stor, Local ("up.txt") + "§/stored.txt").servercode);
			ftp.Client.FTPExecute (eFTP_COMMANDS._put, Local ("up.txt") + "§/put.txt");
			Assert.Equal ("uploaded bytes", File.ReadAllText (Remote ("stored.txt")));
			Assert.Equal ("uploaded bytes", File.ReadAllText (Remote ("put.txt")));
		}

		[Fact]
		public void GetDownloadsAFile()
		{
			File.WriteAllText (Remote ("down.txt"), "downloaded bytes");
			// For _get the order is reversed: remote source first, local target second.
			ftp.Client.FTPExecute (eFTP_COMMANDS._get, "/down.txt§" + Local ("down.txt"));
			Assert.Equal ("downloaded bytes", File.ReadAllText (Local ("down.txt")));

			// 8 << 20 is 8,388,608 zero bytes. The whole length must arrive, and the following PWD
			// must still answer 257.
			File.WriteAllBytes (Remote ("big.bin"), new byte[8 << 20]);
			ftp.Client.FTPExecute (eFTP_COMMANDS._get, "/big.bin§" + Local ("big.bin"));
			Assert.Equal (8 << 20, new FileInfo (Local ("big.bin")).Length);
			Assert.Equal (257, ftp.Client.FTPExecute (eFTP_COMMANDS._pwd, "").servercode);
		}

		[Fact]
		public void GetOfAMissingFileIsLoggedAndWritesNothing()
		{
			// A failed RETR must be logged and must leave no local file behind.
			File.Delete ("log.txt");
			ftp.Client.FTPExecute (eFTP_COMMANDS._get, "/missing.txt§" + Local ("missing.txt"));
			Assert.False (File.Exists (Local ("missing.txt")));
			Assert.Contains ("Could not execute 'RETR /missing.txt", File.ReadAllText ("log.txt"));
		}
	}
}
