/*
 * Sends one mail through MAPISendMail. The to and cc entries become MapiRecipDesc structs, which
 * are copied into one unmanaged block laid out as an array that the message points at. A nonzero
 * result becomes a MapiException. The block and the native strings copied into it are freed in
 * finally, also when the call fails.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Shared.Tools.Mail
{
	/// <summary>
	/// A Simple MAPI call that did not succeed. The message names the MAPI result.
	/// </summary>
	public class MapiException : Exception
	{
		/// <summary>
		/// Each name sits at the index equal to its MAPI result code, since the constructor looks
		/// names up by that code.
		/// </summary>
		private static readonly string[] errorNames = new string[] {
			"SUCCESS_SUCCESS", "MAPI_USER_ABORT", "MAPI_E_FAILURE", "MAPI_E_LOGIN_FAILURE", "MAPI_E_DISK_FULL",
			"MAPI_E_INSUFFICIENT_MEMORY", "MAPI_E_ACCESS_DENIED", "MAPI_E_UNKNOWN", "MAPI_E_TOO_MANY_SESSIONS",
			"MAPI_E_TOO_MANY_FILES", "MAPI_E_TOO_MANY_RECIPIENTS", "MAPI_E_ATTACHMENT_NOT_FOUND",
			"MAPI_E_ATTACHMENT_OPEN_FAILURE", "MAPI_E_ATTACHMENT_WRITE_FAILURE", "MAPI_E_UNKNOWN_RECIPIENT",
			"MAPI_E_BAD_RECIPTYPE", "MAPI_E_NO_MESSAGES", "MAPI_E_INVALID_MESSAGE", "MAPI_E_TEXT_TOO_LARGE",
			"MAPI_E_INVALID_SESSION", "MAPI_E_TYPE_NOT_SUPPORTED", "MAPI_E_AMBIGUOUS_RECIPIENT",
			"MAPI_E_MESSAGE_IN_USE", "MAPI_E_NETWORK_FAILURE", "MAPI_E_INVALID_EDITFIELDS",
			"MAPI_E_INVALID_RECIPS", "MAPI_E_NOT_SUPPORTED" };

		/// <summary>
		/// Codes outside the table, such as -1 or 27, are named unknown; code 2 gives "MAPI error 2
		/// (MAPI_E_FAILURE)".
		/// </summary>
		public MapiException(int error)
			: base("MAPI error " + error + " (" + ((error >= 0 && error < errorNames.Length) ? errorNames[error] : "unknown") + ")") {
		}
	}

	/// <summary>
	/// Sends a mail through Simple MAPI (MAPISendMail in mapi32.dll).
	/// </summary>
	public class SendMailMapi
	{
		private const int MAPI_TO = 1;
		private const int MAPI_CC = 2;
		/// <summary>
		/// Lets MAPI show a logon dialog when it has no session to use.
		/// </summary>
		private const int MAPI_LOGON_UI = 0x1;
		/// <summary>
		/// Makes the mail program show the message for editing before it is sent.
		/// </summary>
		private const int MAPI_DIALOG = 0x8;

		/// <summary>
		/// A class, not a struct, so that passing it to MAPISendMail marshals a pointer to this
		/// layout; the field order must match the native structure.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private class MapiMessage
		{
			public int reserved;
			public string subject;
			public string noteText;
			public string messageType;
			public string dateReceived;
			public string conversationID;
			public int flags;
			public IntPtr originator;
			public int recipCount;
			public IntPtr recips;
			public int fileCount;
			public IntPtr files;
		}

		/// <summary>
		/// A struct, so that StructureToPtr can copy it into the array block. That copy allocates
		/// native ANSI strings for name and address, which DestroyStructure frees.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private struct MapiRecipDesc
		{
			public int reserved;
			public int recipClass;
			public string name;
			public string address;
			public int eIDSize;
			public IntPtr entryID;
		}

		[DllImport("mapi32.dll", CharSet = CharSet.Ansi)]
		private static extern int MAPISendMail(IntPtr session, IntPtr uiParam, MapiMessage message, int flags, int reserved);

		/// <summary>
		/// Each DictionaryEntry gives a recipient's name (Key) and address (Value); either list may
		/// be null. With showDialog the mail program shows the message before it is sent.
		/// </summary>
		public static void SendMail(string subject, string body, DictionaryEntry[] to, DictionaryEntry[] cc, bool showDialog) {
			ArrayList recips = new ArrayList();
			AddRecipients(recips, to, MAPI_TO);
			AddRecipients(recips, cc, MAPI_CC);
			int size = Marshal.SizeOf(typeof(MapiRecipDesc));
			// Math.Max keeps the allocation nonzero when there are no recipients; recipCount is
			// then 0.
			IntPtr buffer = Marshal.AllocHGlobal(Math.Max(1, recips.Count) * size);
			try {
				for (int i = 0; i < recips.Count; i++)
					Marshal.StructureToPtr(recips[i], new IntPtr(buffer.ToInt64() + i * size), false);
				MapiMessage message = new MapiMessage();
				message.subject = subject;
				message.noteText = body;
				message.recipCount = recips.Count;
				message.recips = buffer;
				// A zero session lets MAPI log on by itself, and a zero uiParam gives its dialogs
				// no parent window.
				int result = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | (showDialog ? MAPI_DIALOG : 0), 0);
				if (result != 0)
					throw new MapiException(result);
			} finally {
				// Frees the native strings of each copied recipient before the block itself is
				// freed.
				for (int i = 0; i < recips.Count; i++)
					Marshal.DestroyStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(MapiRecipDesc));
				Marshal.FreeHGlobal(buffer);
			}
		}

		private static void AddRecipients(ArrayList recips, DictionaryEntry[] entries, int recipClass) {
			// A null list adds nothing, so a call with cc null mails only the to list.
			if (entries == null)
				return;
			foreach (DictionaryEntry entry in entries) {
				MapiRecipDesc recip = new MapiRecipDesc();
				recip.recipClass = recipClass;
				recip.name = Convert.ToString(entry.Key);
				// For example, Value "a@b" gives "SMTP:a@b". A null Key or Value converts to an
				// empty string.
				recip.address = "SMTP:" + Convert.ToString(entry.Value);
				recips.Add(recip);
			}
		}
	}
}
