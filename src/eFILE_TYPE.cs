/*
 * Entry kinds chosen from the first character of a Unix listing line.
 */
namespace GARNEBEX.Network
{
	public enum eFILE_TYPE
	{
		FILE_TYPE_UNKNOWN		= 0,
		FILE_TYPE_FILE			= 1,
		FILE_TYPE_DIRECTORY		= 2,
		FILE_TYPE_SYSTEM		= 3
	}
}
