using System;

namespace DalleZo.Utility
{
	/// <summary>
	/// Services that depend on the platform the program runs on.
	/// </summary>
	public class Platform
	{
		private static readonly Platform ourInstance = new Platform();

		public static Platform Instance
		{
			get { return ourInstance; }
		}

		protected Platform()
		{
		}

		/// <summary>
		/// The full text of an exception for a log: type, message, stack trace and inner
		/// exceptions.
		/// </summary>
		public virtual string GetExceptionString(Exception e)
		{
			return e == null ? "<null>" : e.ToString();
		}
	}
}
