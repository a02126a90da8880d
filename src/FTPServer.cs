#region Using directives
using System;
#endregion

namespace GARNEBEX.Network
{
	#region FTP server class
	public class FTPServer
	{
		private eSERVER_OS os;
		private int offset;
		/// <summary>
		/// Extract OS from
		/// FTP __SYST__ command.
		/// </summary>
		/// <param name="syst">__SYST__ command return string.</param>
		public FTPServer(string syst)
		{
			// Check for 215.
			string strOS = null;
			string[] arrLines = syst.Split('\n');
			for (int i = 0; i < arrLines.Length; i++)
			{
				if( arrLines[i].StartsWith("215") )
				{
					// Only the four characters after "215 " are kept, so "215 UNIX Type: L8" gives
					// "UNIX"; a shorter line is padded first.
					strOS = arrLines[i].Trim().PadRight(8).Substring(4,4);
					break;
				}
			}
			// With no 215 line the reply falls through to NOT_SUPPORTED.
			if (strOS == null)
				strOS = "";
			switch( strOS.ToUpper() )
			{
				case "UNIX":
					os = eSERVER_OS.UNIX;
					break;
				case "WIND":
					os = eSERVER_OS.WINDOWS;
					break;
				case "MACO":
					os = eSERVER_OS.MAC_OS;
					break;
				case "NETW":
					os = eSERVER_OS.NETWARE;
					break;
				default:
					os = eSERVER_OS.NOT_SUPPORTED;
					break;
			}
		}

		//// Properties
		public eSERVER_OS OS
		{
			get { return os; }
		}
	}
	#endregion
}
