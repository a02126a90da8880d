/*
 * Holds name patterns built from a semicolon-separated string and reports whether a name matches
 * any of them. Wildcard entries match as case-insensitive substrings; other entries match only a
 * whole name, ignoring case.
 */
using System;
using System.Collections;
namespace GARNEBEX.Network
{
	public class Excludes : System.Collections.ICollection
	{
		private ArrayList xArray = new ArrayList();

		public Excludes (string excludes)
		{
			// Each piece between semicolons becomes one entry, so "bin;obj" gives two.
			foreach (string x in excludes.Split(';'))
			{
				Add (new Exclude(x));
			}
		}

		internal Exclude this[int index]
		{
			get {return (Exclude)xArray[index];}
		}

		public void CopyTo (Array a, int index)
		{
			xArray.CopyTo (a, index);
		}

		public int Count
		{
			get {return xArray.Count;}
		}
		
		public object SyncRoot
		{
			get {return this;}
		}

		public bool IsSynchronized
		{
			get {return false;}
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return xArray.GetEnumerator();
		}

		internal void Add (Exclude newExclude)
		{
			xArray.Add (newExclude);
		}
		
		public bool Contains (string name)
		{
			foreach (Exclude item in this)
			{
				if (item.wildcard)
				{
					// For example, a wildcard entry "tmp" matches "MyTMPdir".
					if (name.ToUpper().IndexOf(item.sExclude.ToUpper()) != -1)
						return true;
					else
						continue;
				}

				if (item.sExclude.ToUpper() == name.ToUpper())
					return true;
			}
			return false;
		}
	}
}
