/*
 * Tests the parsers without a server: ListEntry on a fixed Unix-style listing, Excludes matching,
 * and FTPServer reading the system type from SYST replies.
 */
using System;
using Xunit;

namespace GARNEBEX.Network.Tests
{
	public class ParserTests
	{
		const string listing = "total 12\r\n"
			+ "drwxr-xr-x   2 root     root         4096 Dec 13 18:54 .\r\n"
			+ "drwxr-xr-x   3 root     root         4096 Jan  5  2024 ..\r\n"
			+ "-rw-r--r--   1 alice    staff          42 Jan  1 09:15 notes.txt\r\n"
			+ "drwxr-xr-x   2 alice    staff        4096 Jan  5  2024 photos\r\n"
			+ "crw-rw-rw-   1 root     root            0 Feb 11  2023 null\r\n"
			+ "-rw-r--r--   1 bob      users         300 Jun  1  2022 my report.doc\r\n"
			+ "-rw-r--r--   1 bob      users  3000000000 Jun  1  2022 disk.img\r\n"
			+ "-rw-r--r--   1 bob      users          10 Dez  1  2022 lokal.txt\r\n";

		[Fact]
		public void ListEntryParsesUnixListing()
		{
			ListEntry entries = new ListEntry (listing, "/pub");
			// Nine lines give six entries because the "total" line and the "." and ".." entries
			// are skipped.
			Assert.Equal (6, entries.Count);

			ListItem file = entries.Item (0);
			Assert.Equal (eFILE_TYPE.FILE_TYPE_FILE, file.FileType);
			Assert.Equal ("notes.txt", file.FileName);
			Assert.Equal ("/pub/notes.txt", file.FilePath);
			Assert.Equal (42, file.FileSize);
			Assert.Equal ("alice", file.FileOwner);
			Assert.Equal ("staff", file.FileGroup);
			// CreateDate keeps the date columns joined by single spaces. A date given with a time
			// takes the current year.
			Assert.Equal ("Jan 1 09:15", file.CreateDate);
			Assert.Equal (new DateTime (DateTime.Now.Year, 1, 1, 9, 15, 0), file.FileDate);

			ListItem folder = entries.Item ("photos");
			Assert.Equal (eFILE_TYPE.FILE_TYPE_DIRECTORY, folder.FileType);
			// A date given with a year has no time, so it falls at midnight.
			Assert.Equal (new DateTime (2024, 1, 5), folder.FileDate);
			Assert.Equal (eFILE_TYPE.FILE_TYPE_SYSTEM, entries.Item ("null").FileType);
			Assert.Equal (300, entries.Item ("my report.doc").FileSize);
			// 3000000000 is beyond int range, so FileSize must hold it as a long.
			Assert.Equal (3000000000, entries.Item ("disk.img").FileSize);
			// A month abbreviation that isn't recognized yields DateTime.MinValue, not an
			// exception.
			Assert.Equal (DateTime.MinValue, entries.Item ("lokal.txt").FileDate);

			Assert.True (entries.Contains ("my report.doc"));
			// Name lookup is case-sensitive, a missing name gives null, and a trailing slash on
			// the folder is not doubled in FilePath.
			Assert.False (entries.Contains ("Notes.txt"));
			Assert.Null (entries.Item ("missing"));
			Assert.Equal ("/pub/photos", new ListEntry (listing, "/pub/").Item ("photos").FilePath);
		}

		[Fact]
		public void ExcludesMatchWildcardsAnywhereAndOtherEntriesExactlyIgnoringCase()
		{
			// Entries are split on ';'. A plain entry must match the whole name ignoring case, so
			// "SKIP" matches and "skipped" does not. "*.bak" becomes ".bak", matched anywhere
			// ignoring case, so "old.BAK.txt" matches but "bak", lacking the dot, does not.
			Excludes excludes = new Excludes ("Skip;*.bak");
			Assert.True (excludes.Contains ("SKIP"));
			Assert.False (excludes.Contains ("skipped"));
			Assert.True (excludes.Contains ("old.BAK.txt"));
			Assert.False (excludes.Contains ("bak"));
		}

		/// <summary>
		/// A 215 reply names the system, even when it follows another reply line. Non-215 replies
		/// and unlisted systems give NOT_SUPPORTED.
		/// </summary>
		[Theory]
		[InlineData ("215 UNIX Type: L8", eSERVER_OS.UNIX)]
		[InlineData ("215 Windows_NT", eSERVER_OS.WINDOWS)]
		[InlineData ("215 MACOS Peter's Server", eSERVER_OS.MAC_OS)]
		[InlineData ("215 NetWare system", eSERVER_OS.NETWARE)]
		[InlineData ("215 VMS system", eSERVER_OS.NOT_SUPPORTED)]
		[InlineData ("200 ok\r\n215 UNIX Type: L8", eSERVER_OS.UNIX)]
		[InlineData ("500 SYST not understood", eSERVER_OS.NOT_SUPPORTED)]
		[InlineData ("500 SYST not understood\r\n", eSERVER_OS.NOT_SUPPORTED)]
		[InlineData ("215 VMS", eSERVER_OS.NOT_SUPPORTED)]
		public void FTPServerTellsSystemFromSystReply (string reply, eSERVER_OS os)
		{
			Assert.Equal (os, new FTPServer (reply).OS);
		}
	}
}
