using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Tests
{
	public class TaldaRiaTests : IDisposable
	{
		readonly string mailbox = Directory.CreateTempSubdirectory().FullName;
		readonly Process outlook = Process.Start(Path.Combine(Run.Bin, "Outlook.exe"));

		public void Dispose()
		{
			outlook.Kill();
			outlook.WaitForExit();
		}

		string Job(string to, string preview, string attachments = "", string cc = "", string bcc = "", string html = "html:0", string workingFolder = null)
		{
			File.WriteAllText(Path.Combine(mailbox, "AddressBook.txt"), "Kari Nordmann\tKari\tNordmann\tFirma AS\tOslo\t0150\tOSLO\t22000000\t90000000\tkari@firma.no\n");
			string job = Path.Combine(mailbox, "jobb.txt");
			// The job file's lines are: pdf, folder, To, Cc, Bcc, subject, attachments, html flag,
			// preview flag, then the body. It is written in Latin-1 and read back as UTF-8 from
			// the sent mail, so the "æøå" text checks that the job is decoded and not passed
			// through as raw bytes.
			File.WriteAllText(job, "pdf\nmappe\n" + to + "\n" + cc + "\n" + bcc + "\nEmne æøå\n" + attachments + "\n" + html + "\n" + preview + "\nHei på deg,\nblåbærsyltetøy\n", Encoding.Latin1);
			return Run.Mono(mailbox, workingFolder ?? Run.Bin, "\n", "TaldaRia.exe", job);
		}

		string Log()
		{
			return File.ReadLines(Path.Combine(mailbox, "jobb.txt.log")).First();
		}

		string[] Sent()
		{
			string sent = Path.Combine(mailbox, "Sent");
			return Directory.Exists(sent) ? Directory.GetFiles(sent) : new string[0];
		}

		[Fact]
		public void WithoutJobFileItSaysSoAndWritesNoLog()
		{
			Assert.Contains("Ikke gyldig plassering av filer, sjekk programoppsett", Run.Mono(mailbox, Run.Bin, "", "TaldaRia.exe"));
			// Without a job path, a log name built from it would be just ".log", so the test
			// checks that no such file appears in the working folder.
			Assert.False(File.Exists(Path.Combine(Run.Bin, ".log")));
		}

		[Fact]
		public void SendWritesTheMailWithResolvedAddressesAndAttachments()
		{
			string first = Path.Combine(mailbox, "faktura.pdf"), second = Path.Combine(mailbox, "vedlegg.txt");
			File.WriteAllText(first, "1");
			File.WriteAllText(second, "2");
			Job("kari nordmann;ola@example.no", "Preview:0", first + ";" + second + ";", "per@example.no", "Kari Nordmann");
			Assert.Equal("OK", Log());
			Assert.Equal("To: kari@firma.no; ola@example.no\nCc: per@example.no\nBcc: kari@firma.no\nSubject: Emne æøå\nAttachment: " + first + "\nAttachment: " + second + "\n\nHei på deg,\nblåbærsyltetøy\n",
				File.ReadAllText(Assert.Single(Sent())));
		}

		[Fact]
		public void Html1SendsTheBodyAsHtml()
		{
			Job("Kari Nordmann", "Preview:0", html: "html:1");
			Assert.Contains("Subject: Emne æøå\nContent-Type: text/html\n", File.ReadAllText(Assert.Single(Sent())));
		}

		[Fact]
		public void PreviewShowsTheMailAndSendsNothing()
		{
			Assert.Contains("To: kari@firma.no\nSubject: Emne æøå\n\nHei på deg,\nblåbærsyltetøy\n", Job("Kari Nordmann", "preview:1"));
			Assert.Equal("OK", Log());
			Assert.Empty(Sent());
		}

		[Fact]
		public void UnresolvedRecipientEndsInErrorAndSendsNothing()
		{
			Job("Kari Nordmann;Ukjent Person", "Preview:0");
			Assert.Equal("Error", Log());
			Assert.Empty(Sent());
		}

		[Fact]
		public void OutlookThatDoesNotStartEndsInErrorAndSendsNothing()
		{
			outlook.Kill();
			outlook.WaitForExit();
			// /bin/true is copied as Outlook.exe into the folder TaldaRia runs in, so that
			// "Outlook" exits at once without doing anything.
			File.Copy("/bin/true", Path.Combine(mailbox, "Outlook.exe"));
			Job("Kari Nordmann", "Preview:0", workingFolder: mailbox);
			Assert.Equal("Error", Log());
			Assert.Empty(Sent());
		}
	}
}
