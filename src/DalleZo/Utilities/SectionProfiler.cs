/*
 * Measures wall-clock time from construction to Dispose, usually around a using block, then logs
 * the message with elapsed milliseconds or passes the elapsed TimeSpan to the handler.
 */
using System;
using DalleZo.Utility;

namespace DalleZo.Utilities
{
	public class SectionProfiler : IDisposable
	{
		private DateTime start;
		private String message;
		public delegate void SectionEnd( TimeSpan span );
		private SectionEnd handler;

		public SectionProfiler (String message)
		{
			this.message = message;
			start = DateTime.Now;
		}
		public SectionProfiler( SectionEnd handler )
		{
			this.handler = handler;
			start = DateTime.Now;
		}

		#region IDisposable Members

		public void Dispose()
		{
			// Each constructor sets only one of message or handler, so just one kind of report is
			// made.
			if (!String.IsNullOrEmpty(message))
				Log.Info(message, DateTime.Now.Subtract(start).TotalMilliseconds);
			if (handler != null)
				handler(DateTime.Now.Subtract(start));
		}
		#endregion
	}
}
