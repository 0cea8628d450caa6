using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DalleZo.Utility.NGen
{
	/// <summary>
	/// Keeps native images of the program in step with its version. The version the images were
	/// last made for is kept in the user's registry; a different version needs new images. A
	/// runtime without the native image generator (ngen.exe beside the runtime) needs none.
	/// </summary>
	public class NGenSupport
	{
		#region Fields
		public static readonly NGenSupport Instance = new NGenSupport();

		private const string REGISTRY_KEY = "Software\\DalleZo\\Workstation\\NGEN";
		private const string VERSION_VALUE = "Version";
		#endregion // Fields

		#region Constructor
		private NGenSupport()
		{
		}
		#endregion // Constructor

		#region Public methods
		/// <summary>
		/// Makes the native images silently when they are missing or were made for another version.
		/// </summary>
		public ENgenResult CheckNativeImages()
		{
			if (NGenPath == null || StoredVersion == ProgramVersion)
			{
				return ENgenResult.NoUpdateRequired;
			}
			return GenerateNativeImages(true);
		}

		/// <summary>
		/// Runs the native image generator on the program. Unless silent, the outcome is shown in a
		/// message box.
		/// </summary>
		public ENgenResult GenerateNativeImages(bool silent)
		{
			ENgenResult result;
			string message;
			string ngen = NGenPath;
			if (ngen == null)
			{
				result = ENgenResult.NoUpdateRequired;
				message = "This runtime does not use native images.";
			}
			else
			{
				int exitCode;
				try
				{
					ProcessStartInfo info = new ProcessStartInfo(ngen, "install \"" + Assembly.GetEntryAssembly().Location + "\"");
					info.UseShellExecute = false;
					info.CreateNoWindow = true;
					using (Process process = Process.Start(info))
					{
						process.WaitForExit();
						exitCode = process.ExitCode;
					}
				}
				catch (System.ComponentModel.Win32Exception)
				{
					exitCode = -1;
				}
				if (exitCode == 0)
				{
					StoredVersion = ProgramVersion;
					result = ENgenResult.UpdateExecuted;
					message = "Native images have been generated.";
				}
				else
				{
					result = ENgenResult.NotEnoughPrivileges;
					message = "Native images could not be generated. Administrator rights are needed.";
				}
			}
			if (!silent)
			{
				MessageBox.Show(message, "Native Images");
			}
			return result;
		}
		#endregion // Public methods

		#region Private members
		private static string NGenPath
		{
			get
			{
				string path = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "ngen.exe");
				return File.Exists(path) ? path : null;
			}
		}

		private static string ProgramVersion
		{
			get
			{
				Assembly entry = Assembly.GetEntryAssembly();
				return (entry != null) ? entry.GetName().Version.ToString() : "";
			}
		}

		private static string StoredVersion
		{
			get
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REGISTRY_KEY))
				{
					return (string)key.GetValue(VERSION_VALUE);
				}
			}
			set
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REGISTRY_KEY))
				{
					key.SetValue(VERSION_VALUE, value);
				}
			}
		}
		#endregion // Private members
	}
}
