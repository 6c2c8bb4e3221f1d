using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
	public class OutlookAddressbookReaderTests
	{
		readonly string mailbox = Directory.CreateTempSubdirectory().FullName;

		static string User(int n)
		{
			return "Bruker " + n + "\tFornavn\tEtternavn" + n + "\tFirma AS\tKontor\t0150\tOSLO\t2200000" + n + "\t9000000" + n + "\tbruker" + n + "@firma.no";
		}

		void AddressBook(params string[] entries)
		{
			File.WriteAllLines(Path.Combine(mailbox, "AddressBook.txt"), entries);
		}

		string Export(string workingFolder, params string[] args)
		{
			return Run.Mono(mailbox, workingFolder, "", "OutlookAddressbookReader.exe", args);
		}

		string Folder()
		{
			return Directory.CreateDirectory(Path.Combine(mailbox, "ut")).FullName;
		}

		[Fact]
		public void ExportWritesALineForEachExchangeUser()
		{
			// "Alle ansatte" has only a display name, so GetExchangeUser gives null for it, and
			// the export below expects lines for users 1 to 3 only.
			AddressBook(User(1), "Alle ansatte", User(2), User(3));
			string folder = Folder();
			Export(Run.Bin, folder);
			// Each line is expected to be "last, first" in one column and "postal code city" in
			// another, so 0150 and OSLO become "0150 OSLO".
			Assert.Equal(new[] { 1, 2, 3 }.Select(n => "Bruker " + n + "\tEtternavn" + n + ", Fornavn\tFirma AS\tKontor\t0150 OSLO\t2200000" + n + "\t9000000" + n + "\tbruker" + n + "@firma.no"),
				File.ReadAllLines(Path.Combine(folder, "OutlookItems.txt")));
			Assert.StartsWith("ok:", File.ReadAllText(Path.Combine(folder, "OutlookItemsOk.txt")));
			Assert.StartsWith("Start:", File.ReadAllText(Path.Combine(folder, "OutlookItemsStart.txt")));
		}

		[Fact]
		public void WithoutExchangeOnlyTheStartFileIsWritten()
		{
			string folder = Folder();
			Export(Run.Bin, folder);
			Assert.Equal(new[] { "OutlookItemsStart.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName));
		}

		[Fact]
		public void AnItemsFileThatCannotBeWrittenEndsInErr13()
		{
			AddressBook(User(1));
			string folder = Folder();
			// A directory at the items file's path makes writing that file fail.
			Directory.CreateDirectory(Path.Combine(folder, "OutlookItems.txt"));
			Export(Run.Bin, folder);
			Assert.StartsWith("err:13 ", File.ReadAllText(Path.Combine(folder, "OutlookItemsOk.txt")));
		}

		[Fact]
		public void TestModeStopsAfter101LinesAndOnlyOtherRunsStartTheFollowUp()
		{
			AddressBook(Enumerable.Range(1, 150).Select(User).ToArray());
			// This test mode uses "Test" under the working folder as its output folder and is
			// expected to stop at 101 of the 150 entries.
			Directory.CreateDirectory(Path.Combine(mailbox, "Test"));
			Assert.DoesNotContain("OutlookAddressbookReader2", Export(mailbox, "Test", "x"));
			Assert.Equal(101, File.ReadAllLines(Path.Combine(mailbox, "Test", "OutlookItems.txt")).Length);
			string folder = Folder();
			// Only the run that is not in test mode is expected to print the follow-up line naming
			// its output folder.
			Assert.Contains("OutlookAddressbookReader2: " + folder + "\n", Export(Run.Bin, folder, "second"));
		}
	}
}
