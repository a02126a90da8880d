/*
 * Runs an FTP session over a raw control socket. Open connects and logs in. FTPExecute builds each
 * command through FTPCommandList and keeps the command, with the server's code and text, in the
 * shared stcd field. Transfers and listings open a passive data connection through listSocket.
 * Every reply is read by getReply, which spins while a thread-pool timer calls receiveServerReply
 * until a reply arrives or about 30 seconds pass. SendDirectory mirrors a local tree to the
 * server, optionally purging remote entries, and DeleteDirectory removes remote trees. Transfer
 * and directory methods log failures to log.txt and return, while Open, List and listSocket
 * rethrow them as FTPClientException.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Threading;
using System.Net;
namespace GARNEBEX.Network
{
	/// <summary>
	/// Carries an error code and a message. A code of 0 is replaced by the exception's HResult, and
	/// Message returns the stored text, which stays null after the parameterless constructor.
	/// </summary>
	public sealed class FTPClientException : Exception
	{
		private int m_iErrorCode = 0;
		private string m_sMsg = null;

		public FTPClientException(){}

		public FTPClientException (int code, string message)
		{
			if (code == 0)
				m_iErrorCode = base.HResult;
			else
				m_iErrorCode = code;
			m_sMsg = message;
		}		

		public FTPClientException (int code, string message, string source)
		{
			if (code == 0)
				m_iErrorCode = base.HResult;
			else
				m_iErrorCode = code;
			m_sMsg = message;
			// This overload logs the error; the exception then reaches the caller as thrown.
			WriteLog (code, message, source);
		}

		public static void WriteLog (int code, string message, string source)
		{
			// Appends to log.txt in the process's current directory; each call opens and closes
			// the file, so every entry is flushed on its own.
			FileStream logFile = new FileStream(@"log.txt", FileMode.Append, FileAccess.Write, FileShare.Write);
			StreamWriter sw = new StreamWriter(logFile);
			sw.Write("\r\nsource: " + source + " message: " + message + " code: " + code);
			sw.Close();
		}

		public static void WriteLog (string message)
		{
			FileStream logFile = new FileStream(@"log.txt", FileMode.Append, FileAccess.Write, FileShare.Write);
			StreamWriter sw = new StreamWriter(logFile);
			sw.Write("\r\n" + message);
			sw.Close();
		}

		public int ErrorCode
		{
			get {return m_iErrorCode;}
		}

		public override string Message
		{
			get {return m_sMsg;}
		}
	}


	/// <summary>
	/// Per-wait state shared by getReply and the timer callback. tmr is set to null to end the
	/// wait, and counter counts ticks against timeOut. pollInt is the Socket.Poll wait in
	/// microseconds, timerInt is the tick period in milliseconds, and reply holds the latest
	/// reading.
	/// </summary>
	internal class timerState
	{
		public System.Threading.Timer tmr;
		public int counter = 0;
		public string commandtext;
		public int pollInt = 1000;
		public int timeOut = 30;
		public int timerInt = 1000;
		public FTPClientSocket.serverMessage reply;
		public Socket sock;
		public bool replyRead = false;
	}


	public class FTPClientSocket
	{
		/// <summary>
		/// One server reply: code is the three-digit number, message is the text after it without
		/// the trailing CRLF, and fullmessage is everything read.
		/// </summary>
		public struct serverMessage
		{
			public int code;
			public string message;
			public string fullmessage;
		}

		/// <summary>
		/// Null until XClude is called; while it is null, nothing is excluded.
		/// </summary>
		private Excludes m_xclude;
		private string m_sUsername = "";
		private string m_sPassword = "";
		private string m_sHost = "";
		private int m_iPort = 21;
		private FTPServer server;
		/// <summary>
		/// The command in progress and its last reply. FTPExecute and SendDirectory set it;
		/// SendFile, ReceiveFile, List, getReply and evalRetCode read it, so it must hold the
		/// current command before those run.
		/// </summary>
		private stFTP_COMMAND_DEFINITION stcd;
		/// <summary>
		/// Each instance has its own control socket, which getReply hands to the static timer callback.
		/// </summary>
		private Socket sock = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		/// <summary>
		/// Instance field pointing at the static callback; the per-call timerState carries the
		/// socket, so the callback needs no instance.
		/// </summary>
		private System.Threading.TimerCallback timerDelegate = new System.Threading.TimerCallback (receiveServerReply);

		public FTPClientSocket (string sHost, string sUser, string sPassword, int iPort)
		{
			m_sHost = sHost;
			m_sUsername = sUser;
			m_sPassword = sPassword;
			m_iPort = iPort;
		}

		public FTPClientSocket (string sHost, string sUser, string sPassword)
		{
			m_sHost = sHost;
			m_sUsername = sUser;
			m_sPassword = sPassword;
		}

		public FTPClientSocket (string sHost)
		{
			m_sHost = sHost;
		}

		public FTPClientSocket()
		{
		}

		public FTPClientSocket (string sHost, int iPort)
		{
			m_sHost = sHost;
			m_iPort = iPort;
		}

		public string Username
		{
			get {return m_sUsername;}
			set {m_sUsername = value;}
		}

		public void XClude (string xclude)
		{
			m_xclude = new Excludes (xclude);
		}

		public string Password
		{
			get {return m_sPassword;}
			set {m_sPassword = value;}
		}

		public string Host
		{
			get {return m_sHost;}
			set {m_sHost = value;}
		}

		public int Port
		{
			get {return m_iPort;}
			set {m_iPort = value;}
		}

		public void Open()
		{
			try
			{				
				// Dns.Resolve may return several addresses; only the first is tried.
				IPAddress ipAddress = Dns.Resolve (Host).AddressList[0];
				IPEndPoint ipEndPoint = new IPEndPoint (ipAddress, Port);
				sock.Connect (ipEndPoint);

				if (!sock.Connected)
					throw new FTPClientException (2002,"Could noe establish connection for  " + Host, "Open()");

				if (sock.Connected)
				{
					
					Console.WriteLine ("Connected to " + ((IPEndPoint)sock.RemoteEndPoint).Address + ", port " + ((IPEndPoint)sock.RemoteEndPoint).Port);
					Console.WriteLine ("Local IP address is :" + ((IPEndPoint)sock.LocalEndPoint).Address + ", Connected on port " + ((IPEndPoint)sock.LocalEndPoint).Port);
					
					// Encoding an empty string gives a zero-length array, so this Send transmits
					// no data.
					Byte[] bGreeting = System.Text.Encoding.ASCII.GetBytes( "");
					sock.Send (bGreeting, 0, bGreeting.Length, SocketFlags.None);

					if (sock.Connected)
					{
						User_Login();
						Console.WriteLine ("--- Connected to Server  " + Host);						
					}
				
					if (!sock.Connected)
						throw new FTPClientException (2002,"FTP Tranfer Denied by server  " + Host, "Open()");
				}				
			}
			catch (FTPClientException fe)
			{
				// Rewrapping through the three-argument constructor writes another log entry, so
				// an error thrown above is logged twice.
				throw new FTPClientException (fe.ErrorCode, fe.Message, fe.Source);
			}
			catch (Exception _e)
			{
				// Other exceptions get the exception object's hash code as their error code.
				throw new FTPClientException (_e.GetHashCode(), _e.Message, "Open()");
			}
			
		}

		/// <summary>
		/// Sends USER, PASS, SYST and PWD in that order. Each reply is stored in stcd, but none is
		/// checked here, so a refused login raises no error in this method.
		/// </summary>
		private void User_Login()
		{
			FTPExecute (eFTP_COMMANDS._user, Username);
			FTPExecute (eFTP_COMMANDS._password, Password);
			FTPExecute (eFTP_COMMANDS._syst, "");
			FTPExecute (eFTP_COMMANDS._pwd, "");
		}
		
		public void SetCurrentDirectory (string sDirectory)
		{
			FTPExecute (eFTP_COMMANDS._cwd, sDirectory);
		}
		public void SetCurrentDirectory (string sDirectory, bool bCreate)
		{
			SetCurrentDirectory (sDirectory);
			// A missing directory is recognised by code 550 or by "550" anywhere in the reply
			// text. The retry uses the one-argument overload, so creation is tried only once.
			if (bCreate)
				if (stcd.servermessage.IndexOf("550") != -1 || stcd.servercode == 550)
				{
						// 550 Path not found
					Console.Write ("--- Attempting to create directory " + sDirectory + "\r\n");
					FTPExecute (eFTP_COMMANDS._mkdir, sDirectory);
					SetCurrentDirectory (sDirectory);
				}
		}

		private void SendFile (string localfilepath)
		{
			try
			{
				//			    <------------ send file information ie. STOR 'filename' --------------<
				FileStream oFS = new FileStream (localfilepath, FileMode.Open, FileAccess.Read, FileShare.Read, 1024, false);
				Socket tcpSender = listSocket();
				
				stFTP_COMMAND_DEFINITION ftpsend = FTPCommandList.FTPcommand (eFTP_COMMANDS._type, "I");
				sock.Send (ASCIIEncoding.ASCII.GetBytes (ftpsend.commandtext), ftpsend.commandtext.Length, SocketFlags.None);
				serverMessage ftpreply = getReply();
					
				if (ftpreply.code != ftpsend.retcode[0])
					throw new FTPClientException (ftpreply.code, ftpreply.message);
				
				sock.Send (ASCIIEncoding.ASCII.GetBytes (stcd.commandtext), stcd.commandtext.Length, SocketFlags.None);
				ftpreply = getReply();
					
				if (!evalRetCode (ftpreply.code))
					throw new FTPClientException (ftpreply.code, ftpreply.message);
					// 150 opening
				Console.WriteLine ("Sending " + localfilepath + "...");
				byte[] readBuf = new Byte[1024];
				int read;
				do
				{
					// Chunks go out until a read comes back shorter than the buffer. A 2500-byte
					// file reads as 1024, 1024 and 452; a 2048-byte file reads as 1024, 1024 and
					// 0, and the last Send carries no bytes.
					read = oFS.Read (readBuf, 0, readBuf.Length);
					tcpSender.Send (readBuf, read, SocketFlags.None);
					Console.Write ('.');
				}
				while (read == readBuf.Length);			
				
				oFS.Close();
				// Closing the data socket marks the end of the file for the server; the completion
				// reply is then read into stcd.
				tcpSender.Close();
					// 226 Transfer complete
				ftpreply = getReply();
				stcd.servercode = ftpreply.code;
				stcd.servermessage = ftpreply.message;
			}

			catch (FTPClientException feSend)
			{
				FTPClientException.WriteLog (feSend.ErrorCode, "Could not execute '" + stcd.commandtext + "' " + feSend.Message, "SendFile("+localfilepath + ")");
			}
			catch (IOException ioEx)
			{
				FTPClientException.WriteLog (80004008, ioEx.Message, "SendFile("+localfilepath + ")");
			}
			catch (Exception _sendE)
			{
				FTPClientException.WriteLog (_sendE.GetHashCode(), _sendE.Message, "SendFile("+localfilepath + ")");
			}
		
		}

		private void ReceiveFile (string sFileDest)
		{
			try
			{
				//			    <------------ receive file information ie. RETR 'filename' --------------<
				Socket tcpReceiver = listSocket();
	
				stFTP_COMMAND_DEFINITION ftpsend = FTPCommandList.FTPcommand (eFTP_COMMANDS._type, "I");
				sock.Send (ASCIIEncoding.ASCII.GetBytes (ftpsend.commandtext), ftpsend.commandtext.Length, SocketFlags.None);
				serverMessage ftpreply = getReply();
					
				if (ftpreply.code != ftpsend.retcode[0])
					throw new FTPClientException (ftpreply.code, ftpreply.message);
				
				sock.Send (ASCIIEncoding.ASCII.GetBytes (stcd.commandtext), stcd.commandtext.Length, SocketFlags.None);
				ftpreply = getReply();
					
				if (!evalRetCode (ftpreply.code))
					throw new FTPClientException (ftpreply.code, ftpreply.message);

				byte[] receiveData;
				int ret;
				FileStream saveFile = new FileStream (sFileDest, FileMode.Create);
				// The data connection is read until the server closes it.
				do
				{
					// Each pass writes exactly the bytes received; a Receive of 0 means the server
					// closed the data connection, and the loop ends after an empty write.
					receiveData = new byte[1024];
					ret = tcpReceiver.Receive (receiveData, receiveData.Length, SocketFlags.None);
					saveFile.Write (receiveData, 0, ret); 
				} 
				while (ret > 0);
				saveFile.Close();
				tcpReceiver.Close();
				// The completion reply (226) may have come with the opening one; else it is read now.
				if (ftpreply.fullmessage.TrimEnd().IndexOf ("\r\n") == -1)
					getReply();
				stcd.servercode = ftpreply.code;
				stcd.servermessage = ftpreply.message;

			}
			catch (FTPClientException fe)
			{
				FTPClientException.WriteLog (fe.ErrorCode, "Could not execute '" + stcd.commandtext + "', " + fe.Message, "ReceiveFile("+sFileDest + ")");
			}
			catch (System.Net.Sockets.SocketException se)
			{
				FTPClientException.WriteLog (se.ErrorCode, se.Message, "ReceiveFile("+sFileDest + ")");
			}
			catch (ArgumentNullException Ae)
			{
				FTPClientException.WriteLog (80004003, Ae.Message, "ReceiveFile("+sFileDest + ")");
			}
			catch (ObjectDisposedException Oe)
			{
				FTPClientException.WriteLog (80004004, Oe.Message, "ReceiveFile("+sFileDest + ")");
			}

		}

		public void SendDirectory (string sLocalDirectory, string sRemoteDirectory, bool bSub, bool bPurge)
		{
			// Stays null unless the purge listing ran, so the same-size skip below applies only
			// when bPurge is true.
			ListEntry rItems = null;
			SetCurrentDirectory (sRemoteDirectory, true);
			try
			{
				if (bPurge)
				{
					// Remote files with no local file of the same name are deleted. Remote folders
					// with no local folder, or whose name is excluded, are removed with their
					// contents.
					FTPExecute (eFTP_COMMANDS._list, "");
					if (stcd.servermessage != "")
					{
						rItems = new ListEntry(stcd.servermessage, sRemoteDirectory);
						for (int i = 0; i < rItems.Count; i++)
						{
							if (rItems.Item(i).FileType == eFILE_TYPE.FILE_TYPE_FILE)
								if (!System.IO.File.Exists(sLocalDirectory + @"\" + rItems.Item(i).FileName))
									FTPExecute (eFTP_COMMANDS._delete, rItems.Item(i).FileName);

							if (rItems.Item(i).FileType == eFILE_TYPE.FILE_TYPE_DIRECTORY)
								if (!System.IO.Directory.Exists(sLocalDirectory + @"\" + rItems.Item(i).FileName) || (m_xclude != null && m_xclude.Contains(rItems.Item(i).FileName))) 
								{
									DeleteDirectory (rItems.Item(i).FileName);
								};
						}
					}
				}
				string[] lDirFiles = System.IO.Directory.GetFiles (sLocalDirectory);
				foreach (string sFile in lDirFiles)
				{
					System.IO.FileInfo fileInfo = new System.IO.FileInfo(sFile);
		
					if (rItems != null)
						if (rItems.Contains (fileInfo.Name))
						{
							// A file already on the server with the same byte size is not uploaded
							// again; any size difference sends it again.
							if (fileInfo.Length  == rItems.Item (fileInfo.Name).FileSize)
							{
								Console.WriteLine ("--- " + fileInfo.Name + " same size");
								continue;
							}
						}
					// stcd must hold the STOR command before SendFile runs, because its status
					// check and upload request both read it.
					stcd = FTPCommandList.FTPcommand (eFTP_COMMANDS._stor, System.IO.Path.GetFileName (sFile));
					SendFile (sFile);

				}
				if (bSub)
				{
					string[] lDirs = System.IO.Directory.GetDirectories (sLocalDirectory);
					foreach (string sDir in lDirs)
					{
						System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(sDir);
						// Excluded local subfolders are neither uploaded nor entered. The remote
						// path is built by appending "//" and the folder name.
						if (m_xclude == null || !m_xclude.Contains(di.Name))
						SendDirectory (sDir,sRemoteDirectory + @"//" + di.Name,bSub,bPurge);
					}
				}

			}
			catch (Exception _e)
			{
				// Any failure ends this folder's pass and is only logged, so a parent call goes on
				// with its next subfolder.
				FTPClientException.WriteLog (_e.GetHashCode(), _e.Message, "SendDirectory");
			}

		}

		/// <summary>
		/// Empties a remote folder depth first, then goes up one level and removes it; an RMD
		/// refused with a transient (4xx) reply starts the whole pass again. A folder that cannot
		/// be entered is left alone, so the current one is not emptied in its place.
		/// </summary>
		public void DeleteDirectory (string sRemoteDirectory)
		{
			ListEntry rItems = null;
			// The name goes to CWD relative to the current remote folder, so each nested call
			// descends one level and the CDUP below returns to the parent.
			SetCurrentDirectory (sRemoteDirectory);
			if (!evalRetCode (stcd.servercode))
				return;
			
			FTPExecute (eFTP_COMMANDS._list, "");
			if (stcd.servermessage != "")
			{
				rItems = new ListEntry(stcd.servermessage, sRemoteDirectory);
				for (int i = 0; i < rItems.Count; i++)
				{
					if (rItems.Item(i).FileType == eFILE_TYPE.FILE_TYPE_FILE)
						FTPExecute (eFTP_COMMANDS._delete, rItems.Item(i).FileName);
					
					if (rItems.Item(i).FileType == eFILE_TYPE.FILE_TYPE_DIRECTORY)
						DeleteDirectory (rItems.Item(i).FileName);
				}
			}

			FTPExecute (eFTP_COMMANDS._cdup, "");
			FTPExecute (eFTP_COMMANDS._rmd, sRemoteDirectory);
			// No count bounds this retry; it ends only when RMD stops answering with a 4xx code.
			if (!evalRetCode (stcd.servercode) && stcd.servercode / 100 == 4)
				DeleteDirectory (sRemoteDirectory);
		}

		public stFTP_COMMAND_DEFINITION FTPExecute (eFTP_COMMANDS cmd, string sarg)
		{
			// The previous command and its reply are replaced before anything is sent.
			stcd = FTPCommandList.FTPcommand (cmd,sarg);
			try
			{
				switch (cmd)
				{
					case (eFTP_COMMANDS._ls):
					case (eFTP_COMMANDS._list):
					case (eFTP_COMMANDS._dir):
						stcd.servermessage = List();
						break;

					// For get, sarg is "remote§local": "a.txt§C:\in\a.txt" builds the command for
					// a.txt and writes to C:\in\a.txt. For put and stor the order is
					// "local§remote". Without §, the [1] lookup throws IndexOutOfRangeException
					// out of FTPExecute.
					case (eFTP_COMMANDS._get):
	
						stcd = FTPCommandList.FTPcommand (cmd,sarg.Split('§')[0]);
						ReceiveFile (sarg.Split('§')[1]);
						break;

					case (eFTP_COMMANDS._put):
					case (eFTP_COMMANDS._stor):
						stcd = FTPCommandList.FTPcommand (cmd,sarg.Split('§')[1]);
						SendFile (sarg.Split('§')[0]);
						break;

					default:
						sock.Send (ASCIIEncoding.ASCII.GetBytes (stcd.commandtext), stcd.commandtext.Length, SocketFlags.None);
						serverMessage ftpreply = getReply();
					
						stcd.servercode = ftpreply.code;
						stcd.servermessage = ftpreply.message;
						break;
				}
			}
			catch (FTPClientException fe)
			{
				FTPClientException.WriteLog (fe.ErrorCode, "Could not execute '" + stcd.commandtext + "', " + fe.Message, "FTPExecute");
			}
			return stcd;
		}

		private string List()
		{
			serverMessage ftpreply;
			try
			{
				Socket tcpListen = listSocket();

				sock.Send (ASCIIEncoding.ASCII.GetBytes (stcd.commandtext), stcd.commandtext.Length, SocketFlags.None);
				ftpreply = getReply();
					// 150 Opening Ascii Mode
				if (!evalRetCode (ftpreply.code))
					throw new FTPClientException (ftpreply.code, ftpreply.message);
				string sOpening = ftpreply.fullmessage;
				
				// getReply always reads sock, so the data socket is swapped in briefly
				// to collect the listing, then the control socket is put back.
				Socket socketBackup = sock;
				sock = tcpListen;
				ftpreply = getReply();
				sock = socketBackup;
				// getReply stops at a short read or at a line end, so the rest of the listing is
				// read until the server closes the data connection.
				byte[] receiveData = new byte[1024];
				int ret;
				while ((ret = tcpListen.Receive (receiveData)) > 0)
					ftpreply.fullmessage += ASCIIEncoding.ASCII.GetString (receiveData, 0, ret);
				tcpListen.Close();
				// The completion reply (226) may have come with the opening one; else it is read now.
				if (sOpening.TrimEnd().IndexOf ("\r\n") == -1)
					getReply();
				
			}


			catch (FTPClientException fe)
			{
				// Each wrapper below logs through the three-argument constructor before
				// propagating; with code 0, the error code becomes the HResult.
				throw new FTPClientException (fe.ErrorCode, "Could not execute '" + stcd.commandtext + "', " + fe.Message, "List()");
			}

			catch (SocketException se)
			{
				throw new FTPClientException (0, se.Message, "List()");
			}

			catch (ArgumentNullException Ae)
			{
				throw new FTPClientException( 0, Ae.Message, "List");
			}
			catch (ObjectDisposedException Oe)
			{
				throw new FTPClientException( 0, Oe.Message, "List");
				
			}
			return ftpreply.fullmessage;
		}

		private Socket listSocket()
		{
			string _cmd = null;
			serverMessage ftpMsg;
			Socket sDataSocket = null;
			string message = null;
			try
			{
				 _cmd = "PASV\r\n";
				sock.Send (ASCIIEncoding.ASCII.GetBytes (_cmd), _cmd.Length, SocketFlags.None);
				// Replies with an empty text are skipped; an empty read (a closed connection or a
				// timeout) ends the wait.
				do
				{
					ftpMsg = getReply();
				}
				while (((ftpMsg.message == "") || (ftpMsg.message == null)) && (ftpMsg.fullmessage != ""));
				
				// If the reply kept lacks 227, one more reply is read and taken as the PASV
				// answer.
				if (ftpMsg.fullmessage.IndexOf ("227") == -1)//PASV 227 Entering Passive Mode
					ftpMsg = getReply();
				
				message = ftpMsg.message;
				// Keeps the text between the parentheses and splits it at commas. For
				// "(10,0,0,5,19,137)" the port is 19 * 256 + 137 = 5001; the four address numbers
				// are not used.
				message = message.Remove (0,message.IndexOf('(') + 1);
				message = message.Substring (0, message.IndexOf (')'));
				string[] octetts = message.Split(',');
				
				int dataPort = (Convert.ToInt32 (octetts[4]) * 256) + Convert.ToInt32 (octetts[5]);
				
				sDataSocket  = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

				// the data connection goes to the host of the control connection
				IPAddress controlAddress = ((IPEndPoint)sock.RemoteEndPoint).Address;
				System.Net.IPEndPoint dataEndPoint = new System.Net.IPEndPoint (controlAddress, dataPort);

				sDataSocket.Connect (dataEndPoint);
				if (!sDataSocket.Connected)
					sDataSocket.Connect (dataEndPoint);
				
			}
			catch (Exception _e)
			{
				// Any failure, including a reply without parentheses, surfaces as
				// FTPClientException with code 0 and is logged on creation.
				throw new FTPClientException (0, _e.Message, "listSocket");
			}

			return sDataSocket;
		}

		private serverMessage getReply()
		{
			// A fresh timerState is made for each call; the first tick comes after 100 ms, then
			// one every timerInt ms.
			timerState tm = new timerState();
			tm.sock = sock;
			tm.tmr = new Timer (timerDelegate, tm, 100, tm.timerInt);
			// A PASS command is recorded only by its name, so a timeout log line does not contain
			// the password.
			tm.commandtext = (stcd.commandtext != null && stcd.commandtext.StartsWith("PASS", StringComparison.OrdinalIgnoreCase)) ? "PASS" : stcd.commandtext;
			// Spins with Sleep(0) until the callback sets tmr to null, after data arrives or on
			// timeout; the calling thread stays busy for the whole wait.
			while (tm.tmr != null)
			{
				Thread.Sleep(0);
			}
			
				return tm.reply;
		}

		/// <summary>
		/// Timer callback on a pool thread: polls the socket handed in the state, reads one reply and
		/// stores it in the state, and clears the timer once data has arrived so getReply stops
		/// waiting.
		/// </summary>
		private static void receiveServerReply (object state)
		{
			
			serverMessage ftpServerMessage;
			ftpServerMessage.code = 0;
			ftpServerMessage.message = "";
			ftpServerMessage.fullmessage = "";
			
			byte[] receiveData;
			int ret;
			string fullserverMsg = "";

			timerState _t = (timerState) state;
			
			// After timeOut ticks (30 by default, one per timerInt of 1000 ms, so about 30
			// seconds) the timeout is logged and the timer is disposed and cleared, which lets the
			// waiting loop in getReply end with an empty reply of code 0.
			if (_t.counter == _t.timeOut)
			{
				FTPClientException.WriteLog (0, "operation " + _t.commandtext + " timed out.", "receiveServerReply");
				_t.tmr.Dispose();
				_t.tmr = null;
				return;
			}
			_t.counter++;
	
			// Poll waits at most pollInt microseconds. A tick with nothing to read leaves
			// replyRead false and stores the empty reply, so the timer keeps ticking.
			if (_t.sock.Poll (_t.pollInt, SelectMode.SelectRead))
			{
				do
				{
					// Reads 524-byte chunks while each one fills the buffer and the text so far
					// does not end in CRLF. A Receive returning 0 on a closed socket ends the loop
					// with empty text.
					receiveData = new byte[524];
					ret = _t.sock.Receive (receiveData);
					fullserverMsg += ASCIIEncoding.ASCII.GetString (receiveData , 0, ret);
					
				}
				while ((ret == receiveData.Length) & (!fullserverMsg.EndsWith("\r\n")));

				ftpServerMessage.fullmessage = fullserverMsg;

				try
					{
						// For "230 OK\r\n" (8 characters), message is Substring(4, 2) = "OK" and
						// code is 230. Message is set before code is parsed, so a reply without a
						// leading number keeps its text with code 0, and one under 6 characters
						// leaves both empty.
						ftpServerMessage.message = fullserverMsg.Substring (4, fullserverMsg.Length - 6);
						ftpServerMessage.code = Convert.ToInt32 (fullserverMsg.Substring (0,3));
						Console.WriteLine (ftpServerMessage.code + " " + ftpServerMessage.message);
					}
				catch (Exception)
					{
						// An empty reading, such as a data connection that closed at once, prints
						// the directory-empty line.
						Console.WriteLine (((ftpServerMessage.fullmessage == "")?"--- Directory is empty.":ftpServerMessage.fullmessage));
					}			

				_t.replyRead = true;
			}
			_t.reply = ftpServerMessage;
			if (_t.replyRead)
			{
				_t.tmr.Dispose();
				_t.tmr = null;
			}
		}

		/// <summary>
		/// True when the code is in the retcode list of the current stcd, so the result depends on
		/// which command stcd holds at the time of the call.
		/// </summary>
		private bool evalRetCode (int codereceived)
		{
			bool ret = false;
			for (int i = 0 ; i < stcd.retcode.Length ; i++)
				if (stcd.retcode[i] == codereceived)
				{
					ret = true;
					break;
				}
			return ret;
		}

		/// <summary>
		/// Finalizer clears this instance's socket and logs the end of the run.
		/// </summary>
		~FTPClientSocket()
		{
			sock = null;
			FTPClientException.WriteLog (0x00000000, "Run completed", "FTPClientSocket");
		}

	}


}
