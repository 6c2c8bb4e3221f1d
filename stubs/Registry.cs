// Stand-in for COM's class registry and for the mailbox behind Outlook. libole32.so's
// CoCreateInstance calls Registry.Create; Mailbox is the folder named by OUTLOOK_MAILBOX.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Redemption;

namespace Stubs
{
	static class Registry
	{
		delegate int QueryInterfaceMethod(IntPtr self, ref Guid iid, out IntPtr ppv);

		static readonly QueryInterfaceMethod queryInterface = QueryInterface;

		static void Create(Guid clsid, IntPtr ppv)
		{
			object created = null;
			if (clsid == new Guid("0006F03A-0000-0000-C000-000000000046"))
				created = new ApplicationClass();
			else if (clsid == new Guid("741BEEFD-AEC0-4AFF-84AF-4F61D15F5526"))
				created = new SafeMailItemClass();
			if (created != null)
				Marshal.WriteIntPtr(ppv, Copy(Marshal.GetIUnknownForObject(created), Guid.Empty));
		}

		// Hands out an object as a COM object (an RCW), which Marshal.ReleaseComObject accepts.
		internal static T Wrap<T>(object o)
		{
			return (T)Marshal.GetObjectForIUnknown(Copy(Marshal.GetIUnknownForObject(o), Guid.Empty));
		}

		// The managed object behind an object that Wrap handed out.
		internal static T Unwrap<T>(object o)
		{
			return (T)Marshal.GetObjectForIUnknown(Marshal.ReadIntPtr(Marshal.GetIUnknownForObject(o), 2 * IntPtr.Size));
		}

		// Mono hands back the managed object itself for an interface pointer of its own, so the
		// pointers given out are copies { vtable, ccw, original } that Mono does not know: the
		// vtable is a copy of Mono's whose QueryInterface copies its result the same way.
		static IntPtr Copy(IntPtr original, Guid iid)
		{
			Type type = typeof(Registry).Assembly.GetTypes().FirstOrDefault(t => t.IsInterface && t.GUID == iid);
			int slots = 3 + (type == null ? 0 : type.GetMethods().Length);
			IntPtr vtable = Marshal.AllocHGlobal(slots * IntPtr.Size), copy = Marshal.AllocHGlobal(3 * IntPtr.Size);
			for (int i = 1; i < slots; i++)
				Marshal.WriteIntPtr(vtable, i * IntPtr.Size, Marshal.ReadIntPtr(Marshal.ReadIntPtr(original), i * IntPtr.Size));
			Marshal.WriteIntPtr(vtable, Marshal.GetFunctionPointerForDelegate(queryInterface));
			Marshal.WriteIntPtr(copy, vtable);
			Marshal.WriteIntPtr(copy, IntPtr.Size, Marshal.ReadIntPtr(original, IntPtr.Size));
			Marshal.WriteIntPtr(copy, 2 * IntPtr.Size, original);
			return copy;
		}

		static int QueryInterface(IntPtr self, ref Guid iid, out IntPtr ppv)
		{
			int result = Marshal.QueryInterface(Marshal.ReadIntPtr(self, 2 * IntPtr.Size), ref iid, out ppv);
			if (result == 0)
				ppv = Copy(ppv, iid);
			return result;
		}
	}

	static class Mailbox
	{
		static string Folder
		{
			get { return Environment.GetEnvironmentVariable("OUTLOOK_MAILBOX") ?? Directory.GetCurrentDirectory(); }
		}

		// The global address list, an entry's fields a line; null when the mailbox is not an Exchange store.
		internal static string[][] AddressBook
		{
			get
			{
				string file = Path.Combine(Folder, "AddressBook.txt");
				return File.Exists(file) ? File.ReadAllLines(file).Where(l => l != "").Select(l => l.Split('\t')).ToArray() : null;
			}
		}

		// The address a recipient resolves to, or null.
		internal static string Resolve(string name)
		{
			string[] entry = (AddressBook ?? new string[0][]).FirstOrDefault(e => e.Where((f, i) => i == 0 || i == 9).Contains(name, StringComparer.OrdinalIgnoreCase));
			return entry != null ? entry[Math.Min(9, entry.Length - 1)] : name.Contains("@") ? name : null;
		}

		internal static void Send(string mail)
		{
			string sent = Path.Combine(Folder, "Sent");
			Directory.CreateDirectory(sent);
			File.WriteAllText(Path.Combine(sent, Directory.GetFiles(sent).Length + 1 + ".txt"), mail);
		}
	}
}
