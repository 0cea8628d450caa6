/*
 * Opens a new mail message with an optional recipient, subject, body and one attachment, and
 * leaves it for the user to finish. InitSendMail checks the attachment first. On Windows NT
 * platforms it tries Simple MAPI, and it runs xdg-email on other platforms or when MAPI32.DLL or
 * its entry point cannot be loaded. Both paths report results as the MAPI codes declared below,
 * which IsError and ErrorDescription interpret.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace DalleZo.Unmanaged.Utility
{
	/// <summary>
	/// Starts a new mail message in the user's mail program, with one file attached, for the user
	/// to complete and send. Windows goes through Simple MAPI; elsewhere the desktop's mail
	/// program is started with xdg-email. The results are Simple MAPI codes.
	/// </summary>
	public static class EmailUtility
	{
		#region Result codes

		/// <summary>
		/// Simple MAPI result codes; the xdg-email path maps its own outcomes onto them.
		/// </summary>
		public const int SUCCESS_SUCCESS = 0;
		public const int MAPI_USER_ABORT = 1;
		public const int MAPI_E_FAILURE = 2;
		public const int MAPI_E_LOGIN_FAILURE = 3;
		public const int MAPI_E_INSUFFICIENT_MEMORY = 5;
		public const int MAPI_E_ATTACHMENT_NOT_FOUND = 11;
		public const int MAPI_E_ATTACHMENT_OPEN_FAILURE = 12;
		public const int MAPI_E_UNKNOWN_RECIPIENT = 14;
		public const int MAPI_E_BAD_RECIPTYPE = 15;
		public const int MAPI_E_TOO_MANY_FILES = 9;
		public const int MAPI_E_TOO_MANY_RECIPIENTS = 10;
		public const int MAPI_E_NOT_SUPPORTED = 26;

		#endregion

		private const int MAPI_LOGON_UI = 0x00000001;
		/// <summary>
		/// Together with MAPI_LOGON_UI, asks MAPISendMail to let the user log on and to show the
		/// message for editing rather than sending it straight away.
		/// </summary>
		private const int MAPI_DIALOG = 0x00000008;
		private const int MAPI_TO = 1;

		/// <summary>
		/// Opens the new message, addressed to the recipient when one is given. The attachment is
		/// read from attachmentPath and shown under attachmentName; it is read before this returns,
		/// so the caller may delete the file afterwards.
		/// </summary>
		public static int InitSendMail(string recipient, string subject, string body, string attachmentPath,
			string attachmentName)
		{
			// A null path means no attachment; a given path that does not exist fails here, before
			// either way of sending is tried.
			if (attachmentPath != null && !File.Exists(attachmentPath))
			{
				return MAPI_E_ATTACHMENT_NOT_FOUND;
			}
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				try
				{
					return SendWithMapi(recipient, subject, body, attachmentPath, attachmentName);
				}
				catch (DllNotFoundException)
				{
				}
				catch (EntryPointNotFoundException)
				{
				}
			}
			return SendWithMailProgram(recipient, subject, body, attachmentPath, attachmentName);
		}

		/// <summary>
		/// A cancel by the user is not an error.
		/// </summary>
		public static bool IsError(int rc)
		{
			return rc != SUCCESS_SUCCESS && rc != MAPI_USER_ABORT;
		}

		public static string ErrorDescription(int rc)
		{
			switch (rc)
			{
				case SUCCESS_SUCCESS: return "The message was handed to the mail program.";
				case MAPI_USER_ABORT: return "Sending the message was cancelled.";
				case MAPI_E_LOGIN_FAILURE: return "Could not log on to the mail program.";
				case MAPI_E_INSUFFICIENT_MEMORY: return "There was not enough memory to create the message.";
				case MAPI_E_TOO_MANY_FILES: return "Too many files were attached.";
				case MAPI_E_TOO_MANY_RECIPIENTS: return "Too many recipients were given.";
				case MAPI_E_ATTACHMENT_NOT_FOUND: return "The attachment could not be found.";
				case MAPI_E_ATTACHMENT_OPEN_FAILURE: return "The attachment could not be opened.";
				case MAPI_E_UNKNOWN_RECIPIENT: return "The recipient is not known.";
				case MAPI_E_BAD_RECIPTYPE: return "The recipient type is not valid.";
				case MAPI_E_NOT_SUPPORTED: return "No mail program is available to send the message.";
				// Codes not listed, such as MAPI_E_FAILURE, get the generic text with the number.
				default: return "The mail program failed to create the message (error " + rc + ").";
			}
		}

		#region Simple MAPI

		private static int SendWithMapi(string recipient, string subject, string body, string attachmentPath,
			string attachmentName)
		{
			MapiMessage message = new MapiMessage();
			message.subject = subject;
			message.noteText = body;

			// The descriptors are copied into unmanaged memory of these sizes, since MapiMessage
			// refers to them through pointers.
			int fileSize = Marshal.SizeOf(typeof(MapiFileDesc));
			int recipientSize = Marshal.SizeOf(typeof(MapiRecipDesc));
			IntPtr files = IntPtr.Zero;
			IntPtr recipients = IntPtr.Zero;
			try
			{
				if (attachmentPath != null)
				{
					MapiFileDesc file = new MapiFileDesc();
					file.position = -1;
					file.path = attachmentPath;
					file.name = attachmentName;
					files = Marshal.AllocHGlobal(fileSize);
					// false because the memory is fresh and holds no earlier structure to free.
					Marshal.StructureToPtr(file, files, false);
					message.fileCount = 1;
					message.files = files;
				}
				// With no recipient, the message opens unaddressed for the user to fill in.
				if (!string.IsNullOrEmpty(recipient))
				{
					MapiRecipDesc recip = new MapiRecipDesc();
					recip.recipClass = MAPI_TO;
					recip.name = recipient;
					recipients = Marshal.AllocHGlobal(recipientSize);
					Marshal.StructureToPtr(recip, recipients, false);
					message.recipCount = 1;
					message.recips = recipients;
				}
				return MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
			}
			finally
			{
				// DestroyStructure frees the strings StructureToPtr allocated for the descriptor
				// before the block itself is freed; this runs even if MAPISendMail throws.
				if (files != IntPtr.Zero)
				{
					Marshal.DestroyStructure(files, typeof(MapiFileDesc));
					Marshal.FreeHGlobal(files);
				}
				if (recipients != IntPtr.Zero)
				{
					Marshal.DestroyStructure(recipients, typeof(MapiRecipDesc));
					Marshal.FreeHGlobal(recipients);
				}
			}
		}

		/// <summary>
		/// Sequential layout with ANSI strings: the field order here is the order in memory that
		/// the native call reads.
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

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private class MapiFileDesc
		{
			public int reserved;
			public int flags;
			public int position;
			public string path;
			public string name;
			public IntPtr type;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private class MapiRecipDesc
		{
			public int reserved;
			public int recipClass;
			public string name;
			public string address;
			public int eIDSize;
			public IntPtr entryID;
		}

		[DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
		private static extern int MAPISendMail(IntPtr session, IntPtr uiParam, MapiMessage message, int flags,
			int reserved);

		#endregion

		#region Desktop mail program

		/// <summary>
		/// The mail program reads the attachment after this returns, so it gets its own copy, named
		/// as the attachment, in a folder of its own under the temporary folder.
		/// </summary>
		private static int SendWithMailProgram(string recipient, string subject, string body, string attachmentPath,
			string attachmentName)
		{
			// Run directly rather than through the shell, so WaitForExit can give xdg-email's own
			// exit code.
			ProcessStartInfo startInfo = new ProcessStartInfo("xdg-email");
			startInfo.UseShellExecute = false;
			string arguments = "--utf8";
			if (!string.IsNullOrEmpty(subject))
			{
				arguments += " --subject " + Quote(subject);
			}
			if (!string.IsNullOrEmpty(body))
			{
				arguments += " --body " + Quote(body);
			}
			try
			{
				if (attachmentPath != null)
				{
					// A fresh folder named by a new GUID lets the copy carry the attachment name
					// without meeting another file of that name.
					string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
					Directory.CreateDirectory(folder);
					// An empty or null attachment name falls back to the file name of the path.
					string copy = Path.Combine(folder, string.IsNullOrEmpty(attachmentName)
						? Path.GetFileName(attachmentPath) : attachmentName);
					File.Copy(attachmentPath, copy);
					arguments += " --attach " + Quote(copy);
				}
			}
			catch (IOException)
			{
				// Failing to create the folder or copy the file counts as not being able to open
				// the attachment.
				return MAPI_E_ATTACHMENT_OPEN_FAILURE;
			}
			catch (UnauthorizedAccessException)
			{
				return MAPI_E_ATTACHMENT_OPEN_FAILURE;
			}
			if (!string.IsNullOrEmpty(recipient))
			{
				// The recipient goes last, as the one argument without an option.
				arguments += " " + Quote(recipient);
			}
			startInfo.Arguments = arguments;

			try
			{
				using (Process process = Process.Start(startInfo))
				{
					process.WaitForExit();
					// Any non-zero exit is reported as a general failure.
					return (process.ExitCode == 0) ? SUCCESS_SUCCESS : MAPI_E_FAILURE;
				}
			}
			catch (Win32Exception)
			{
				// Process.Start throws this when xdg-email cannot be started, for example when it
				// is not installed, so no mail program is reported.
				return MAPI_E_NOT_SUPPORTED;
			}
		}

		private static string Quote(string argument)
		{
			// Backslashes are doubled before quotes are escaped, so the added backslashes are not
			// doubled again: a"b\c becomes "a\"b\\c".
			return "\"" + argument.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		#endregion
	}
}
