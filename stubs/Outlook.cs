// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), which no package serves:
// the members that the two programs call, working on the stand-in mailbox (Stubs.Mailbox).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Redemption;
using Stubs;

namespace Microsoft.Office.Interop.Outlook
{
	public enum OlItemType { olMailItem }

	public enum OlMailRecipientType { olOriginator, olTo, olCC, olBCC }

	public enum OlExchangeStoreType { olPrimaryExchangeMailbox, olNotExchange }

	public enum OlAddressListType { olExchangeGlobalAddressList, olOutlookAddressBook }

	[ComImport, Guid("5B1D0000-0000-4000-8000-000000000001"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface Application
	{
		NameSpace GetNamespace(string type);
		object CreateItem(OlItemType itemType);
		Explorer ActiveExplorer();
		NameSpace Session { get; }
	}

	[ComImport, Guid("5B1D0000-0000-4000-8000-000000000002"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface NameSpace
	{
		SelectNamesDialog GetSelectNamesDialog();
		AddressLists AddressLists { get; }
	}

	[ComImport, Guid("5B1D0000-0000-4000-8000-000000000003"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface MailItem
	{
		string Subject { set; }
		Attachments Attachments { get; }
		Inspector GetInspector { get; }
	}

	[ComImport, Guid("5B1D0000-0000-4000-8000-000000000004"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface Attachments
	{
		void Add(string source);
	}

	[ComImport, Guid("5B1D0000-0000-4000-8000-000000000005"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface Inspector
	{
		void Display(bool modal);
	}

	[ComImport, Guid("5B1D0000-0000-4000-8000-000000000006"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface Explorer
	{
		Folder CurrentFolder { get; }
	}

	[ComImport, Guid("5B1D0000-0000-4000-8000-000000000007"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface Folder
	{
		Store Store { get; }
	}

	[ComImport, Guid("5B1D0000-0000-4000-8000-000000000008"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface Store
	{
		OlExchangeStoreType ExchangeStoreType { get; }
		PropertyAccessor PropertyAccessor { get; }
	}

	[ComImport, Guid("5B1D0000-0000-4000-8000-000000000009"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface PropertyAccessor
	{
		object GetProperty(string schemaName);
		string BinaryToString(object value);
	}

	[ComImport, Guid("5B1D0000-0000-4000-8000-00000000000A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface SelectNamesDialog
	{
	}

	[ComImport, Guid("5B1D0000-0000-4000-8000-00000000000B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface AddressLists : IEnumerable
	{
	}

	[ComImport, Guid("5B1D0000-0000-4000-8000-00000000000C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface AddressList
	{
		PropertyAccessor PropertyAccessor { get; }
		OlAddressListType AddressListType { get; }
		AddressEntries AddressEntries { get; }
	}

	[ComImport, Guid("5B1D0000-0000-4000-8000-00000000000D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface AddressEntries : IEnumerable
	{
	}

	[ComImport, Guid("5B1D0000-0000-4000-8000-00000000000E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface AddressEntry
	{
		string Name { get; }
		ExchangeUser GetExchangeUser();
	}

	[ComImport, Guid("5B1D0000-0000-4000-8000-00000000000F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ExchangeUser
	{
		string FirstName { get; }
		string LastName { get; }
		string CompanyName { get; }
		string OfficeLocation { get; }
		string PostalCode { get; }
		string City { get; }
		string BusinessTelephoneNumber { get; }
		string MobileTelephoneNumber { get; }
		string PrimarySmtpAddress { get; }
	}

	// The session, its explorer and the folder it shows are one object; the store is the mailbox.
	class ApplicationClass : Application, NameSpace, Explorer, Folder
	{
		/// <summary>
		/// The type argument is ignored in this stub, whereas Outlook supports only "MAPI".
		/// </summary>
		public NameSpace GetNamespace(string type) { return Registry.Wrap<NameSpace>(this); }
		public object CreateItem(OlItemType itemType) { return Registry.Wrap<MailItem>(new MailItemClass()); }
		public Explorer ActiveExplorer() { return this; }
		public NameSpace Session { get { return this; } }
		public SelectNamesDialog GetSelectNamesDialog() { return new SelectNamesDialogClass(); }
		public Folder CurrentFolder { get { return this; } }
		public Store Store { get { return new StoreClass(); } }

		public AddressLists AddressLists
		{
			get
			{
				// This stub always gives the same two lists instead of the address books of the
				// profile, and its Contacts list never holds entries.
				return new AddressListsClass { new AddressListClass(OlAddressListType.olOutlookAddressBook, "Contacts"), new AddressListClass(OlAddressListType.olExchangeGlobalAddressList, StoreClass.GlobalAddressList) };
			}
		}
	}

	class SelectNamesDialogClass : SelectNamesDialog
	{
	}

	class MailItemClass : MailItem, Inspector
	{
		public string Subject { get; set; }
		public string Body;
		public bool Html;
		public readonly List<SafeRecipientClass> Recipients = new List<SafeRecipientClass>();
		readonly AttachmentsClass attachments = new AttachmentsClass();
		public Attachments Attachments { get { return attachments; } }
		public Inspector GetInspector { get { return this; } }

		/// <summary>
		/// Instead of opening an inspector window as Outlook does, this stub prints the mail's
		/// header-and-body text to the console. A modal display waits for one line of standard
		/// input, not for a window to close.
		/// </summary>
		public void Display(bool modal)
		{
			Console.Write(Text());
			if (modal)
				Console.ReadLine();
		}

		internal void Send()
		{
			SafeRecipientClass unresolved = Recipients.FirstOrDefault(r => r.Address == null);
			if (unresolved != null)
				throw new InvalidOperationException("The recipient \"" + unresolved.Name + "\" is not recognized.");
			Mailbox.Send(Text());
		}

		string Text()
		{
			return Addresses("To", OlMailRecipientType.olTo) + Addresses("Cc", OlMailRecipientType.olCC) + Addresses("Bcc", OlMailRecipientType.olBCC)
				+ "Subject: " + Subject + "\n" + (Html ? "Content-Type: text/html\n" : "")
				+ string.Concat(attachments.Select(a => "Attachment: " + a + "\n")) + "\n" + Body;
		}

		// A header line with the recipients of one type; none for Cc or Bcc without such recipients.
		string Addresses(string header, OlMailRecipientType type)
		{
			string[] addresses = Recipients.Where(r => r.Type == (int)type).Select(r => r.Address ?? r.Name).ToArray();
			return addresses.Length > 0 || type == OlMailRecipientType.olTo ? header + ": " + string.Join("; ", addresses) + "\n" : "";
		}
	}

	class AttachmentsClass : List<string>, Attachments
	{
		public new void Add(string source)
		{
			// Only the path is kept here, whereas Outlook copies the file's content into the item.
			if (!File.Exists(source))
				throw new FileNotFoundException("Cannot find the attachment.", source);
			base.Add(source);
		}
	}

	class StoreClass : Store
	{
		internal const string GlobalAddressList = "Global Address List";
		public OlExchangeStoreType ExchangeStoreType { get { return Mailbox.AddressBook == null ? OlExchangeStoreType.olNotExchange : OlExchangeStoreType.olPrimaryExchangeMailbox; } }
		public PropertyAccessor PropertyAccessor { get { return new PropertyAccessorClass(GlobalAddressList); } }
	}

	// Reads the one property that the programs ask for: the address-book id of an address list (a store's is its global address list's).
	class PropertyAccessorClass : PropertyAccessor
	{
		readonly string addressList;
		public PropertyAccessorClass(string addressList) { this.addressList = addressList; }

		public object GetProperty(string schemaName)
		{
			// Any other schema name throws ArgumentException in this stub, whereas Outlook reads
			// the properties the object has. The bytes returned are the list's name in UTF-8.
			if (schemaName != "http://schemas.microsoft.com/mapi/proptag/0x3D150102")
				throw new ArgumentException("The property is not supported: " + schemaName);
			return Encoding.UTF8.GetBytes(addressList);
		}

		public string BinaryToString(object value) { return BitConverter.ToString((byte[])value).Replace("-", ""); }
	}

	class AddressListsClass : List<AddressList>, AddressLists
	{
	}

	class AddressListClass : AddressList
	{
		readonly string name;
		public AddressListClass(OlAddressListType type, string name) { AddressListType = type; this.name = name; }
		public PropertyAccessor PropertyAccessor { get { return new PropertyAccessorClass(name); } }
		public OlAddressListType AddressListType { get; private set; }

		public AddressEntries AddressEntries
		{
			get
			{
				AddressEntriesClass entries = new AddressEntriesClass();
				if (AddressListType == OlAddressListType.olExchangeGlobalAddressList)
					entries.AddRange(Mailbox.AddressBook.Select(fields => new AddressEntryClass(fields)));
				return entries;
			}
		}
	}

	class AddressEntriesClass : List<AddressEntry>, AddressEntries
	{
	}

	// An address book line: display name, first name, last name, company, office, postal code, city,
	// business phone, mobile phone, SMTP address; a display name alone has no Exchange user.
	class AddressEntryClass : AddressEntry, ExchangeUser
	{
		readonly string[] fields;
		public AddressEntryClass(string[] fields) { this.fields = fields; }
		public string Name { get { return fields[0]; } }
		public ExchangeUser GetExchangeUser() { return fields.Length > 1 ? this : null; }
		public string FirstName { get { return fields[1]; } }
		public string LastName { get { return fields[2]; } }
		public string CompanyName { get { return fields[3]; } }
		public string OfficeLocation { get { return fields[4]; } }
		public string PostalCode { get { return fields[5]; } }
		public string City { get { return fields[6]; } }
		public string BusinessTelephoneNumber { get { return fields[7]; } }
		public string MobileTelephoneNumber { get { return fields[8]; } }
		public string PrimarySmtpAddress { get { return fields[9]; } }
	}
}
