// Stand-in for Redemption (SafeMailItem and its recipients), which no package serves: the members
// that TaldaRia calls, on the stand-in Outlook mail item and mailbox.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Stubs;

namespace Redemption
{
	[ComImport, Guid("5B1D0000-0000-4000-8000-000000000010"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface SafeMailItem
	{
		object Item { set; }
		SafeRecipients Recipients { get; }
		string Body { set; }
		string HTMLBody { set; }
		void Send();
	}

	[ComImport, Guid("5B1D0000-0000-4000-8000-000000000011"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface SafeRecipients
	{
		SafeRecipient Add(string name);
		void ResolveAll();
	}

	[ComImport, Guid("5B1D0000-0000-4000-8000-000000000012"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface SafeRecipient
	{
		void Resolve(bool showDialog);
		int Type { set; }
	}

	class SafeMailItemClass : SafeMailItem
	{
		MailItemClass item;
		public object Item { set { item = Registry.Unwrap<MailItemClass>(value); } }
		public SafeRecipients Recipients { get { return Registry.Wrap<SafeRecipients>(new SafeRecipientsClass(item.Recipients)); } }
		public string Body { set { item.Body = value; } }
		public string HTMLBody { set { item.Body = value; item.Html = true; } }
		public void Send() { item.Send(); }
	}

	class SafeRecipientsClass : SafeRecipients
	{
		readonly List<SafeRecipientClass> recipients;
		public SafeRecipientsClass(List<SafeRecipientClass> recipients) { this.recipients = recipients; }

		public SafeRecipient Add(string name)
		{
			SafeRecipientClass recipient = new SafeRecipientClass { Name = name };
			recipients.Add(recipient);
			return Registry.Wrap<SafeRecipient>(recipient);
		}

		public void ResolveAll() { recipients.ForEach(r => r.Resolve(false)); }
	}

	class SafeRecipientClass : SafeRecipient
	{
		public string Name, Address;
		public int Type { get; set; } = (int)OlMailRecipientType.olTo;
		/// <summary>
		/// showDialog is ignored in this stub, unlike Redemption, which can show a name-checking
		/// dialog. A name with no match just leaves Address null.
		/// </summary>
		public void Resolve(bool showDialog) { Address = Mailbox.Resolve(Name); }
	}
}
