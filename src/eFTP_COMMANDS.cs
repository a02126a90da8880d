/*
 * Names FTP client commands; values count upward from zero in declaration order.
 */
namespace GARNEBEX.Network
{
	public enum eFTP_COMMANDS
	{
		_user			= 0,
		_password,
		_pwd,
		_type,
		_cwd,
		_ls,
		_list,
		_dir,
		_put,
		_stor,
		_get,
		_delete,
		_mkdir,
		_syst,
		_rmd,
		_site_zone,
		_site_who,
		_mdtm,
		_pasv,
		_help,
		_cdup
	}
}
