using System.Collections.Generic;
using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility
{
	/// <summary>
	/// A startup option made of a text, an optional shortcut and sub-options. An option with
	/// sub-options groups them and is not itself selectable; the text "-" stands for a separator.
	/// </summary>
	public class SimpleStartupOption : IStartupOption
	{
		private string myText;
		private Shortcut myShortcut;
		private List<IStartupOption> mySubOptions = new List<IStartupOption>();

		public SimpleStartupOption(string text) : this(text, Shortcut.None)
		{
		}

		public SimpleStartupOption(string text, Shortcut shortcut)
		{
			myText = text;
			myShortcut = shortcut;
		}

		public string Text
		{
			get { return myText; }
		}

		public Shortcut Shortcut
		{
			get { return myShortcut; }
		}

		public bool IsSelectable
		{
			get { return mySubOptions.Count == 0 && !IsSeparator; }
		}

		private bool IsSeparator
		{
			get { return myText == "-"; }
		}

		public void Add(IStartupOption subOption)
		{
			mySubOptions.Add(subOption);
		}

		public IStartupOption[] SubOptions
		{
			get { return mySubOptions.ToArray(); }
		}
	}
}
