using System;
namespace GARNEBEX.Network
{
	/// <summary>
	/// One entry of a remote listing, filled by ListEntry.
	/// </summary>
	public class ListItem
	{
		public eFILE_TYPE FileType;
		public string FileName;
		public string FilePath;
		public string CreateDate;
		public DateTime FileDate;
		public long FileSize;
		public string FileOwner;
		public string FileGroup;
	}
}
