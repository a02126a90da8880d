/*
 * Groups a command text with return codes and a server code and message.
 */
namespace GARNEBEX.Network
{
	public struct stFTP_COMMAND_DEFINITION
	{
		public int[] retcode;
		public string commandtext;
		public int servercode;
		public string servermessage;
	}
}
