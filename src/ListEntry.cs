#region Using directives
using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.Globalization;
#endregion

namespace GARNEBEX.Network
{
	#region ListEntry class
	/// <summary>
	/// Holds one ListItem per Unix listing line, excluding "." and "..", with paths built under the
	/// given working directory.
	/// </summary>
	public class ListEntry : System.Collections.CollectionBase
	{
		private string m_strCurrentWorkingDir;

		public ListEntry(string sList, string sDir)
		{
			m_strCurrentWorkingDir = sDir;

			ParseStringArrayForUnix(sList.Split("\n".ToCharArray()));
		}

		private void ParseStringArrayForUnix(string[] l_arrFiles)
		{
			string[] strSplitLine = null;
			foreach (string l_strDirString in l_arrFiles)
			{
				if (l_strDirString != "")
				{               
					strSplitLine = SplitStringForUnix(l_strDirString);

					// Lines that give only one field, or whose first field is empty, such as a
					// "total" line, are not parsed.
					if ((strSplitLine.Length != 1) && (strSplitLine[0].Length > 0))
					{
						GetFileInfoForUnix(strSplitLine);
					}
				}
			}
		} // end ParseStringArray

		private void GetFileInfoForUnix(string[] arrFields)
		{
			string strFileName="", strFilePath="";
			string strFileCreateDate="", strFileOwner="", strFileGroup="";
			long lngFileSize=0;
			eFILE_TYPE eType=eFILE_TYPE.FILE_TYPE_UNKNOWN;

			int iTabNum=0;
			char cFileType='\0';

			// Fields are read by position: 0 permissions, 2 owner, 3 group, 4 size, 5 to 7 date, 8
			// name. The link count at position 1 is ignored.
			foreach (string strTemp in arrFields)
			{
				if (!string.IsNullOrEmpty(strTemp))
				{
					switch (iTabNum)
					{
						case 0:
							#region Privileges
							// Position 0 contains type of file in linux environment.
							cFileType = strTemp[0];
							if (cFileType == '-')
							{
								eType = eFILE_TYPE.FILE_TYPE_FILE;
							}
							else if (cFileType == 'd')
							{
								eType = eFILE_TYPE.FILE_TYPE_DIRECTORY;
							}
							else if (cFileType == 'c')
							{
								eType = eFILE_TYPE.FILE_TYPE_SYSTEM;
							}
							else
							{
								eType = eFILE_TYPE.FILE_TYPE_UNKNOWN;
							}
							break;
							#endregion
						case 2:
							#region Owner
							strFileOwner = strTemp;
							break;
							#endregion
						case 3:
							#region Group
							strFileGroup = strTemp;
							break;
							#endregion
						case 4:
							#region File size
							// long.Parse throws on non-numeric text.
							lngFileSize = long.Parse(strTemp);
							break;
							#endregion
						case 5:
							#region file create date : (december)/(23)/(2001)

							strFileCreateDate = strTemp;
							break;
							#endregion
						case 6:
							// previous position in token is month
							// and position 7 is day of month
							strFileCreateDate= strFileCreateDate + " " + strTemp;
							break;
						case 7:
							strFileCreateDate= strFileCreateDate + " " + strTemp;
							break;
						case 8:
							#region file name : can contain space

							strFileName = strTemp;
							strFileName = strFileName.Trim();
							if (strFileName.Length == 0)
								strFileName = "<unknown>";
							break;
							#endregion
						default:
							break;
					}
				}
				else
				{
					// An empty or missing field ends parsing of this line, so lines with fewer
					// than nine fields add nothing.
					return;
				}

				iTabNum++;
			}

			if ((strFileName == ".") || (strFileName == ".."))
			{
				return;
			} // end if 

			// Cleanup dir string
			if (m_strCurrentWorkingDir.EndsWith("/"))
				strFilePath = m_strCurrentWorkingDir + strFileName;
			else
				strFilePath = m_strCurrentWorkingDir + "/" + strFileName;

			ListItem li = new ListItem();

			li.FileType		= eType;
			li.FileName		= strFileName;
			li.FilePath		= strFilePath;
			li.CreateDate	= strFileCreateDate;
			DateTimeFormatInfo dtFormat = new DateTimeFormatInfo();
			dtFormat.MonthDayPattern = "MMM d";
			dtFormat.ShortTimePattern="HH:mm";
			dtFormat.ShortDatePattern="yyyy MMM d";
			dtFormat.FullDateTimePattern="yyyy MMM d HH:mm";
			string strFullDate = strFileCreateDate;
			// Recent entries show a time instead of a year, as in "Dec 23 10:15", so the current
			// year is prepended before parsing, and a date that lands in the future belongs to
			// the year before.
			if (strFileCreateDate.IndexOf(':') >= 0)
				strFullDate = DateTime.Now.Year.ToString() + " " + strFileCreateDate;
			// Date fields that do not fit these patterns leave FileDate at DateTime.MinValue.
			DateTime mod;
			DateTime.TryParse(strFullDate, dtFormat, DateTimeStyles.AllowWhiteSpaces, out mod);
			if (strFileCreateDate.IndexOf(':') >= 0 && mod > DateTime.Now.AddDays(1))
				mod = mod.AddYears(-1);
			li.FileDate		= mod;
			li.FileSize		= lngFileSize;
			li.FileOwner	= strFileOwner;
			li.FileGroup	= strFileGroup;

			this.Add(li);
		} // end GetFileInfoForUnix
    
		private string[] SplitStringForUnix(string sLine)
		{
			// Always nine slots; unused slots stay null.
			string[] arrFields = new String[9];
			// Splitting on single spaces yields empty strings between runs of spaces; those are
			// skipped before the name field.
			char[] arrSeparators = new char[] { ' ', '\0' };
			int l_iTabNum = 0; 
			string[] arrTemp = sLine.Split(arrSeparators);
			for (int i=0; i<arrTemp.Length; i++) 
			{  
				// Once eight fields are filled, every remaining token, empty ones included, is
				// part of the name, so embedded spaces survive.
				if (l_iTabNum == 8) 
				{
					// Filename - concate if null or space
					if (arrFields[8] == "") 
						arrFields[8] = arrTemp[i];
					else 
					{ // we had a leading space for filename
						// The last token is trimmed to drop a trailing carriage return or space.
						if (i == arrTemp.Length - 1) 
							arrFields[8] = arrFields[8] + ' ' + arrTemp[i].Trim();
						else
							arrFields[8] = arrFields[8] + ' ' + arrTemp[i];
					}
				} 
				else 
				{
					// just continue gathering
					if (arrTemp[i] != "")
					{
						arrFields[l_iTabNum] = arrTemp[i].Trim();
						l_iTabNum++;
					}
				} // End if File Name
			} // End for
       
			return arrFields;
		} // end SplitStringForUnix
	
		#region Custom List and Item methods

		public void Add(ListItem le) 
		{
			List.Add(le);
		}

		public ListItem Item(int Index)
		{
			// The appropriate item is retrieved from the List object
			// and explicitly cast to the Item type, then returned to the 
			// caller.
			return (ListItem) List[Index];
		}

		public ListItem Item(object li) 
		{ 
			// Retrieve the index for the Item specified.
			return (ListItem)(List[List.IndexOf(li)]); 
		}

		/// <summary>
		/// Returns the first entry with an exact, case-sensitive name match, or null.
		/// </summary>
		public ListItem Item(string name) 
		{
			foreach(ListItem Itm in this)
			{
				if ( Itm.FileName == name )
					return Itm;
			}
			return null;
		}

		/// <summary>
		/// Item returns null when nothing matches, and the list holds no nulls, so the result is
		/// false.
		/// </summary>
		public bool Contains(string name) 
		{
			// Check to see if there is a Item object stored in the
			// collection with a Name property value matching name. 
			return(List.Contains( Item(name) ));
		}

		#endregion
	}
	#endregion
}
