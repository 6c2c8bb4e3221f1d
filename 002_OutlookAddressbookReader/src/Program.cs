/*
 * Exports the entries of the Exchange global address list from the running Outlook session to a
 * tab-separated text file, in the folder given as the first argument. Main writes a start marker
 * file, reaches the current folder's store through COM, and asks GetGlobalAddressList for the
 * matching list, then writes one line per entry. The step counter sn records how far it got. A
 * failure leaves an "err:" line with that step in the file that otherwise gets the "ok:" line.
 * Afterwards it may launch a second executable with the first argument.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookAddressbookReader
{
    class Program
    {
        static void Main(string[] args)
        {
            // sn holds the last step reached and is read only by the catch block.
            string sn = "1";
            string sPath = "";
            if (args.Length>0)
            {
                Console.WriteLine("args[0]:" + args[0]);
                sPath = args[0];
                Console.WriteLine("path1:" + sPath);

                // A quoted folder that ends in a backslash, such as "C:\Data\", arrives as
                // C:\Data" because the command line turns \" into a literal quote. It is trimmed
                // to C:\Data and then becomes C:\Data\. With no arguments, sPath stays empty and
                // all files land in the working directory.
                if (sPath.Substring(sPath.Length - 1, 1) == "\"")
                {
                    Console.WriteLine("path avkortes");
                    sPath = sPath.Substring(0, sPath.Length - 1);
                }
                Console.WriteLine("path2:" + sPath);
                sPath = sPath + @"\";
                
            }

            try
            {
                Console.WriteLine("path3:" + sPath);
                sn = "2";
                // This file is written before any Outlook call, so its presence shows the program
                // started even if Outlook access fails later.
                using (StreamWriter oLogFile = new StreamWriter(sPath + @"OutlookItemsStart.txt"))
                {
                    oLogFile.WriteLine("Start:" + DateTime.Now.ToString());
                    oLogFile.WriteLine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
                }
                sn = "3";

                sn = "4";
                Microsoft.Office.Interop.Outlook.Application oApp = null;
                sn = "5";
                // Starts or attaches to Outlook through COM. If the cast yields null, the next
                // line throws and the catch reports step 6.
                oApp = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046"))) as Microsoft.Office.Interop.Outlook.Application;
                sn = "6";
                Microsoft.Office.Interop.Outlook.Folder oFolder = oApp.ActiveExplorer().CurrentFolder as Microsoft.Office.Interop.Outlook.Folder;
                sn = "7";
                Microsoft.Office.Interop.Outlook.Store oStore = oFolder.Store;
                sn = "8";
                // Only Exchange stores go on. For other stores neither the items file nor the ok
                // file is written, and no error is logged.
                if (oStore.ExchangeStoreType != Microsoft.Office.Interop.Outlook.OlExchangeStoreType.olNotExchange)
                {
                    sn = "9";
                    Microsoft.Office.Interop.Outlook.SelectNamesDialog oDlg = oApp.Session.GetSelectNamesDialog();
                    Microsoft.Office.Interop.Outlook.AddressList oGlobalAddressList = GetGlobalAddressList(oStore);
                    sn = "10";
                    if (oGlobalAddressList != null)
                    {
                        sn = "11";
                        Microsoft.Office.Interop.Outlook.AddressEntries oAddr = null;

                        oAddr = oGlobalAddressList.AddressEntries;

                        sn = "12";
                        int iCount = 0;
                        Console.WriteLine(sPath + @"OutlookItems.txt");
                        sn = "13";
                        using (StreamWriter oItemsFile = new StreamWriter(sPath + @"OutlookItems.txt"))
                        {
                            sn = "14";
                            // OfType keeps only the items that are AddressEntry.
                            foreach (Microsoft.Office.Interop.Outlook.AddressEntry e in oAddr.OfType<Microsoft.Office.Interop.Outlook.AddressEntry>())
                            {
                                try
                                {
                                    string sMessage = "";
                                    sMessage = sMessage + e.Name + "\t";
                                    // GetExchangeUser returns null for entries that are not
                                    // Exchange users, such as distribution lists. The resulting
                                    // exception is swallowed below, so that entry is dropped and
                                    // not counted. The columns are display name, "Last, First",
                                    // company, office, "postal city", business phone, mobile and
                                    // SMTP address.
                                    sMessage = sMessage + e.GetExchangeUser().LastName + ", " + e.GetExchangeUser().FirstName + "\t";
                                    sMessage = sMessage + e.GetExchangeUser().CompanyName + "\t";
                                    sMessage = sMessage + e.GetExchangeUser().OfficeLocation + "\t";
                                    sMessage = sMessage + e.GetExchangeUser().PostalCode + " " + e.GetExchangeUser().City + "\t";
                                    sMessage = sMessage + e.GetExchangeUser().BusinessTelephoneNumber + "\t";
                                    sMessage = sMessage + e.GetExchangeUser().MobileTelephoneNumber + "\t";
                                    sMessage = sMessage + e.GetExchangeUser().PrimarySmtpAddress;
                                    oItemsFile.WriteLine(sMessage);
                                    iCount++;
                                }
                                catch (Exception)
                                {
                                }
                                // Test mode stops after 101 written rows. It needs "Test" as the
                                // first argument plus a second argument.
                                if (iCount > 100 && args.Length > 1 && args[0] == "Test")
                                {
                                    break;
                                }
                            }
                        }
                        sn = "15";
                        // This file is written only after the items file is closed, so an "ok:"
                        // line signals a completed export.
                        using (StreamWriter oOkFile = new StreamWriter(sPath + @"OutlookItemsOk.txt"))
                        {
                            sn = "16";
                            oOkFile.WriteLine("ok:" + DateTime.Now.ToString());
                            if (args.Length > 0)
                                oOkFile.WriteLine(args[0]);
                            if (args.Length > 1)
                                oOkFile.WriteLine(args[1]);
                            oOkFile.WriteLine(System.Reflection.Assembly.GetExecutingAssembly().Location);
                        }

                    }
                }
                sn = "17";
            }
            catch (Exception ex)
            {
                // Uses the same file name as the success marker, so a reader tells the outcome by
                // whether the first line starts with "ok:" or "err:" followed by the step.
                using (StreamWriter oLogFile = new StreamWriter(sPath + @"OutlookItemsOk.txt"))
                {
                    oLogFile.WriteLine("err:" + sn + " " + DateTime.Now.ToString());                    
                    oLogFile.WriteLine(ex.ToString());
                }
                
            }
            // This runs after both success and failure because it sits outside the try. It needs
            // two arguments but passes on only the first.
            if (args.Length > 1 && args[0] != "Test")
            {
                System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\OutlookAddressbookReader2.exe", args[0]);
            }
        }

        /// <summary>
        /// Reads one binary property from the store and converts it to a string. Returns the first
        /// session address list whose same property matches and whose type is the Exchange global
        /// list, or null if none does. It creates its own Application object instead of taking
        /// Main's. Exceptions, including the one for a null store, propagate to Main's catch, which
        /// then reports step 9.
        /// </summary>
        private static Outlook.AddressList GetGlobalAddressList(Outlook.Store store)
        {
            Microsoft.Office.Interop.Outlook.Application oApp = null;
            oApp = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046"))) as Microsoft.Office.Interop.Outlook.Application;
            string GLOBAL_ADDRESS_LIST = "http://schemas.microsoft.com/mapi/proptag/0x3D150102";
            if (store == null)
            {
                throw new ArgumentNullException();
            }

            // Retrieve GAL's addressing using defined property.
            Outlook.PropertyAccessor oStorePA = store.PropertyAccessor;
            string sGalAddressing = oStorePA.BinaryToString(oStorePA.GetProperty(GLOBAL_ADDRESS_LIST));

            // Is this list equal to the GAL addressing string?
            foreach (Outlook.AddressList oList in oApp.Session.AddressLists)
            {
                Outlook.PropertyAccessor oListPA = oList.PropertyAccessor;
                string sListAddressing = oListPA.BinaryToString(oListPA.GetProperty(GLOBAL_ADDRESS_LIST));

                if (sListAddressing == sGalAddressing && oList.AddressListType == Outlook.OlAddressListType.olExchangeGlobalAddressList)
                    return oList;
            }


            return null;
        }

    }
}
