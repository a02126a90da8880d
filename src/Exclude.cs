namespace GARNEBEX.Network
{
	/// <summary>
	/// One entry of an exclusion list; an entry holding '*' is a wildcard, and its text without
	/// the '*' is matched anywhere in a name.
	/// </summary>
	internal class Exclude
	{
		public string sExclude;
		public bool wildcard;

		public Exclude (string exclude)
		{
			wildcard = exclude.IndexOf('*') != -1;
			sExclude = exclude.Replace("*", "");
		}
	}
}
