using System;
using System.Diagnostics;

namespace DalleZo.Utility
{
	/// <summary>
	/// Informational log of the program: a message, with optional format arguments, written to the
	/// trace listeners with the time it was logged.
	/// </summary>
	public class Log
	{
		#region Public interface

		public static void Info(string message, params object[] args)
		{
			string text = (args == null || args.Length == 0) ? message : string.Format(message, args);
			Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text, "Info");
		}

		#endregion
	}
}
