/*
 * Server systems recognised from a SYST reply; anything else maps to NOT_SUPPORTED.
 */
namespace GARNEBEX.Network
{
	public enum eSERVER_OS
	{
		UNIX				= 0,
		WINDOWS				= 1,
		MAC_OS				= 2,
		NETWARE				= 3,
		NOT_SUPPORTED		= 4
	}
}
