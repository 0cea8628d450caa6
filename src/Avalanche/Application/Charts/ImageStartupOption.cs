/*
 * Presents an existing MenuItem and its caption as a startup menu option. It has no shortcut and
 * no sub-options, and it can always be selected. The handler is a plain field that callers set and
 * read.
 */
using System;
using System.Windows.Forms;
using DalleZo.Windows.Forms.Utility;

namespace Avalanche.Application.Charts
{
	internal class ImageStartupOption : IStartupMenuOption
	{
		private string myText;
		private MenuItem myMenuItem;
		private StartupOptionEventHandler myStartupOptionEventHandler;

		public ImageStartupOption(string text, MenuItem menuItem)
		{
			this.myText = text;
			this.myMenuItem = menuItem;
		}

		public String Text 
		{
			get { return myText; }
		}

		public Shortcut Shortcut
		{
			get { return Shortcut.None; }
		}

		public bool IsSelectable 
		{
			get { return true; }
		}

		public MenuItem MenuItem 
		{
			get { return myMenuItem; }
		}


		public IStartupOption[] SubOptions
		{
			// Returns null rather than an empty array, so code that enumerates sub-options must
			// check for null first.
			get { return null; }
		}

		public StartupOptionEventHandler StartupOptionEventHandler
		{
			get {return myStartupOptionEventHandler;}
			set {myStartupOptionEventHandler = value;}
		}

		#region IDisposable Members

		public void Dispose()
		{
			// Disposes the wrapped item once and clears the reference, so a repeated call does
			// nothing and MenuItem returns null afterward.
			if (myMenuItem != null)
			{
				myMenuItem.Dispose ();
				myMenuItem = null;
			}
		}

		#endregion
	}
}
