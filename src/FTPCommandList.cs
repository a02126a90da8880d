/*
 * Builds an FTP command line and its accepted reply codes by looking both up, at the same index,
 * in two static arrays keyed by the numeric value of an eFTP_COMMANDS member.
 */
namespace GARNEBEX.Network
{
	/// <summary>
	/// The command line and the reply codes that mean success for each eFTP_COMMANDS value, both
	/// indexed by the value itself.
	/// </summary>
	public class FTPCommandList
	{
		/// <summary>
		/// Position here is the command's enum value, and some texts repeat, so entries must stay
		/// in eFTP_COMMANDS order.
		/// </summary>
		private static readonly string[] commands = {"USER", "PASS", "PWD", "TYPE", "CWD", "NLST", "LIST", "LIST",
			"STOR", "STOR", "RETR", "DELE", "MKD", "SYST", "RMD", "SITE ZONE", "SITE WHO", "MDTM", "PASV", "HELP", "CDUP"};

		/// <summary>
		/// Parallels commands entry by entry; index 0 (USER) accepts 331 or 230.
		/// </summary>
		private static readonly int[][] retcodes = {new int[] {331, 230}, new int[] {230, 202}, new int[] {257},
			new int[] {200}, new int[] {250}, new int[] {125, 150}, new int[] {125, 150}, new int[] {125, 150},
			new int[] {125, 150}, new int[] {125, 150}, new int[] {125, 150}, new int[] {250}, new int[] {257},
			new int[] {215}, new int[] {250}, new int[] {200, 210}, new int[] {200}, new int[] {213},
			new int[] {227}, new int[] {211, 214}, new int[] {200, 250}};

		public static stFTP_COMMAND_DEFINITION FTPcommand (eFTP_COMMANDS cmd, string arg)
		{
			stFTP_COMMAND_DEFINITION stcd = new stFTP_COMMAND_DEFINITION();
			// With enum value 0 and arg "x" this gives "USER x\r\n"; a null or empty arg leaves
			// the bare command plus CRLF.
			stcd.commandtext = commands[(int)cmd] + (string.IsNullOrEmpty(arg) ? "" : " " + arg) + "\r\n";
			stcd.retcode = retcodes[(int)cmd];
			return stcd;
		}
	}
}
