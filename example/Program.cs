using System;

namespace GARNEBEX.Network.Example
{
	/// <summary>
	/// Mirrors a local folder to an FTP server:
	/// Example host port user password localfolder remotefolder [exclusions]
	/// </summary>
	class Program
	{
		static void Main (string[] args)
		{
			if (args.Length < 6)
			{
				Console.WriteLine ("usage: Example host port user password localfolder remotefolder [exclusions]");
				return;
			}
			FTPClientSocket ftp = new FTPClientSocket (args[0], args[2], args[3], int.Parse (args[1]));
			ftp.Open();
			stFTP_COMMAND_DEFINITION syst = ftp.FTPExecute (eFTP_COMMANDS._syst, "");
			Console.WriteLine ("Server system: " + new FTPServer (syst.servercode + " " + syst.servermessage).OS);
			if (args.Length > 6)
				ftp.XClude (args[6]);
			ftp.SendDirectory (args[4], args[5], true, true);
		}
	}
}
