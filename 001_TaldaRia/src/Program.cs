/*
 * Sends one Outlook mail described by a control file whose path is the only argument, then reports
 * the result in that path plus ".log". Main stores the path, calls startOutlook, then reads the
 * control file and builds the item through Outlook interop and its Redemption safe wrapper. It
 * adds recipients, attachments and a body, and either shows or sends the item. Success writes OK
 * to the log; any exception writes Error with its details.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Redemption;

namespace TaldaRia
{
	class Program
	{
        /// <summary>
        /// Starts unsignaled; newMail_OnClose is the only code shown that sets it.
        /// </summary>
        private static ManualResetEvent _manualEvent = new ManualResetEvent(false);
        /// <summary>
        /// Main sets this before calling startOutlook, which also builds its log file name from it.
        /// </summary>
        private static string path = "";
        
        
		static void Main(string[] args)
		{
			bool debugFil = false;
			bool ok = false;
			
			if (debugFil) Console.WriteLine("1");
			
			for (int i = 0; i < args.Length; i++)  Console.WriteLine(i.ToString() + ": " + args[i]) ;
			
			ok = true;
			// With any other argument count the program only prints a message and writes no log,
			// since no path is known.
			if (args.Length != 1) {
				Console.WriteLine("Ikke gyldig plassering av filer, sjekk programoppsett");
				ok = false;
			} else {
				path = args[0];
			}
			
			if (debugFil) Console.WriteLine("2");
			
			if (ok) {
				try		{
					if (debugFil) Console.WriteLine("3");
					
					ok = startOutlook(true);
						
					if (debugFil) Console.WriteLine("4");
						
					if (ok) {
						Console.WriteLine("Initierer innhold");
						
						// Lines are read in fixed order as Latin-1: pdf, folder, to, cc, bcc,
						// subject, attachments, HTML flag, preview flag, then the rest as body. A
						// missing line makes ReadLine return null, so the ToUpper call throws and
						// the catch logs Error.
						StreamReader file = new StreamReader(path, System.Text.Encoding.GetEncoding("iso-8859-1"));
						string pdf = file.ReadLine();
						string folder = file.ReadLine();
						string to = file.ReadLine();
						string cc = file.ReadLine();
						string bcc = file.ReadLine();
						string subject = file.ReadLine();
						string attachementlist = file.ReadLine();
						// Upper-casing makes the flag test case-insensitive, so "html:1" anywhere
						// on the line also selects an HTML body.
						string htmlconvert = file.ReadLine().ToUpper();
						bool convertHTML = htmlconvert.Contains("HTML:1");
						string linePreview = file.ReadLine().ToUpper();
						bool preview = linePreview.Contains("PREVIEW:1");
						string data = file.ReadToEnd();
						file.Close();

						// Empty entries from a trailing or doubled ';' or an empty line are skipped,
						// both when attaching and when adding recipients.
						string[] vedlegg = attachementlist.Split(';');
						string[] toList = to.Split(';');
						string[] ccList = cc.Split(';');
						string[] bccList = bcc.Split(';');
						
						bool full = true;
						if (debugFil) Console.WriteLine("5");

						if (full) {
							
							if (debugFil) Console.WriteLine("5.1");
							
							if (debugFil) Console.WriteLine("5.2");
							Microsoft.Office.Interop.Outlook.Application OutlookApp = (Microsoft.Office.Interop.Outlook.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
							Microsoft.Office.Interop.Outlook.NameSpace OutlookName = OutlookApp.GetNamespace("MAPI");
							Microsoft.Office.Interop.Outlook.MailItem OutlookMailItem = OutlookApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem) as Microsoft.Office.Interop.Outlook.MailItem;
							Redemption.SafeMailItem OutlookSafeMailItem = (Redemption.SafeMailItem)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("741BEEFD-AEC0-4AFF-84AF-4F61D15F5526")));
							// Recipients, body and Send go through the safe wrapper, while
							// subject, attachments and the inspector use the plain item.
							OutlookSafeMailItem.Item = OutlookMailItem;
														
							if (debugFil) Console.WriteLine("5.3");
							

							Console.WriteLine("Klargjør");
							if (debugFil) Console.WriteLine("5.3a");
							Redemption.SafeRecipients safeRecipients = OutlookSafeMailItem.Recipients;
							List<Redemption.SafeRecipient> liste = new List<Redemption.SafeRecipient>();
							// To entries keep the type Add gives them; Cc and Bcc entries retype
							// the recipient just added, which Last returns.
							foreach(string item in toList) if (item!=""){
								Console.WriteLine("To:" + item);
								liste.Add(safeRecipients.Add(item));
							}
							foreach(string item in ccList) if (item!=""){
								Console.WriteLine("Cc:" + item);
								liste.Add(safeRecipients.Add(item));
								liste.Last().Type = (int)OlMailRecipientType.olCC;
							}
							foreach(string item in bccList) if (item!=""){
								Console.WriteLine("Bcc:" + item);
								liste.Add(safeRecipients.Add(item));
								liste.Last().Type = (int)OlMailRecipientType.olBCC;
							}
							// Each recipient is resolved on its own, then the collection and every
							// recipient are released before ResolveAll runs on a freshly fetched
							// collection.
							foreach(Redemption.SafeRecipient item in liste){
								item.Resolve(false);
							}
							System.Runtime.InteropServices.Marshal.ReleaseComObject(safeRecipients);
							foreach(Redemption.SafeRecipient item in liste){
								System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
							}
							
							if (debugFil) Console.WriteLine("5.3c");
							
							if (debugFil) Console.WriteLine("5.4");
							OutlookSafeMailItem.Recipients.ResolveAll();
							
							//Legg til vedlegg
							foreach(string item in vedlegg) if (item!="")
							{
								Console.WriteLine("Vedlegg:" + item) ;
								// A failing add throws into the catch before Send is reached, so
								// nothing is sent.
								OutlookMailItem.Attachments.Add(item);
							}							
							
							
							if (debugFil) Console.WriteLine("5.5");
							OutlookMailItem.Subject = subject;
							if (convertHTML) OutlookSafeMailItem.HTMLBody = data;
							else OutlookSafeMailItem.Body = data;

							if (debugFil) Console.WriteLine("6");
							// Display(true) opens the item modally, so the program waits here
							// until the window closes and leaves sending to the user.
							if (preview)
							{
								if (debugFil) Console.WriteLine("7");
								Console.WriteLine("Preview");
								Inspector oInspector = OutlookMailItem.GetInspector;
								oInspector.Display(true);
								
								if (debugFil) Console.WriteLine("8");
							} else {
								Console.WriteLine("Sender mail");
								OutlookSafeMailItem.Send();
							}

							if (debugFil) Console.WriteLine("9");
							
							System.Runtime.InteropServices.Marshal.ReleaseComObject(OutlookSafeMailItem);
							System.Runtime.InteropServices.Marshal.ReleaseComObject(OutlookMailItem);
							System.Runtime.InteropServices.Marshal.ReleaseComObject(OutlookName);
							System.Runtime.InteropServices.Marshal.ReleaseComObject(OutlookApp);
							
							if (debugFil) Console.WriteLine("10");
						}					
						Console.WriteLine("Avslutter");
						if (debugFil) Console.WriteLine("ok:");
				        // The log is overwritten, not appended, so it holds only this run's
				        // result.
				        StreamWriter ControlFile = new StreamWriter(path + ".log", false, System.Text.Encoding.ASCII);
				        ControlFile.Write("OK\r\n");
				        ControlFile.Close();
						
						Console.WriteLine("Avsluttet");
					}
				} catch (System.Exception E) {
					Console.WriteLine("Error:" + E.Message);
					StreamWriter ControlFile = new StreamWriter(path + ".log", false, System.Text.Encoding.ASCII);
			        ControlFile.Write("Error\r\n");
			        // Writing the exception object writes its ToString text, including the stack
			        // trace.
			        ControlFile.Write(E);
			        ControlFile.Close();
				}
			}
		}
		
        private static void newMail_OnClose()
        {
            _manualEvent.Set();
        }
		
		
		/// <summary>
		/// Returns true at once if an OUTLOOK process exists; otherwise starts Outlook and checks
		/// up to seven times, one second apart. Once the process is seen it waits twelve more
		/// seconds and returns true; if not, it writes the Error log itself and returns false, so
		/// Main skips the rest and leaves that log as is.
		/// </summary>
		private static bool startOutlook(bool beskjed)
		{
			bool ret = true;
			if (Process.GetProcessesByName("OUTLOOK").Any()) 
			{
				Console.WriteLine("Outlook kjører");
			} else {
				Console.WriteLine("Outlook kjører ikke");
				ProcessStartInfo pStartInfo = new ProcessStartInfo();
                pStartInfo.FileName = "Outlook.exe";
                pStartInfo.UseShellExecute = true;
				Process.Start(pStartInfo);
				int n = 0;
				while (n<7  && !(Process.GetProcessesByName("OUTLOOK").Any()))
				{
					Console.WriteLine("Venter");
					n = n + 1;
					System.Threading.Thread.Sleep(1000);
				}

				if (Process.GetProcessesByName("OUTLOOK").Any()) 
				{
					Console.WriteLine("Outlook kjører");
					System.Threading.Thread.Sleep(12000);
				} else {
					Console.WriteLine("Outlook kjører ikke");
					Console.WriteLine("Kunne ikke starte Outlook!");
					
					if (beskjed) Console.WriteLine("Kunne ikke starte Outlook!");
					
					// The failure goes to the same ".log" that the caller checks.
					StreamWriter ControlFile = new StreamWriter(path + ".log", false, System.Text.Encoding.ASCII);
					ControlFile.Write("Error\r\nKunne ikke starte Outlook!\r\n");
					ControlFile.Close();
					ret = false;
				}
			}
			Console.WriteLine("Ferdig");
			return ret;													
		}
		

        /// <summary>
        /// Strips leading "re:" and "fw:" in any case, repeatedly: "Re: FW: Hello" becomes "FW:
        /// Hello", then "Hello". Null or empty input returns null, as does a subject of only
        /// prefixes such as "re:", since the recursion then gets an empty string.
        /// </summary>
        private static string makeConversationTopic(String emailSubject)
        {
            if (string.IsNullOrEmpty(emailSubject)) return (null);
            bool needIterate = stripPrefix(ref emailSubject, "re:") || stripPrefix(ref emailSubject, "fw:");
            if (needIterate) return (makeConversationTopic(emailSubject));
            return (emailSubject);
        }

        /// <summary>
        /// On a match the prefix is cut off and the rest trimmed in place, and true is returned.
        /// </summary>
        private static bool stripPrefix(ref String strToCheck, String prefixToCheck)
        {
            if (strToCheck.StartsWith(prefixToCheck, StringComparison.CurrentCultureIgnoreCase))
            {
                strToCheck = strToCheck.Substring(prefixToCheck.Length); // Strip off the prefix
                if (strToCheck.Length > 0) strToCheck = strToCheck.Trim(); // Strip off any leading or trailing whitespace
                return (true);
            }
            return (false);
        }

		
	}
}
