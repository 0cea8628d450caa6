using System;
using System.Windows.Forms;
using ThemeRecord = DalleZo.Avalanche.SpreadMatrix.ThemeRecord;

namespace DalleZo.Avalanche.RssReader
{
	/// <summary>
	/// The RSS item grid themes, shared by all RSS windows through a reference-counted instance.
	/// Grids take the default theme from it and listen to it for theme updates, deletions and
	/// applications.
	/// </summary>
	public class ThemeRecordCollection : IDisposable
	{
		public delegate void UpdatedEventHandler(object sender, UpdatedArgs args);
		public delegate void DeletedEventHandler(object sender, DeletedArgs args);
		public delegate void ApplyToEventHandler(object sender, ApplyToArgs args);

		public class UpdatedArgs : EventArgs
		{
			public string ThemeName;
			public UpdatedArgs(string themeName)
			{
				ThemeName = themeName;
			}
		}

		public class DeletedArgs : EventArgs
		{
			public string ThemeName;
			public DeletedArgs(string themeName)
			{
				ThemeName = themeName;
			}
		}

		/// <summary>
		/// A theme to apply to one control, the controls of one form, or, with neither, every grid.
		/// </summary>
		public class ApplyToArgs : EventArgs
		{
			public ThemeRecord Theme;
			public Control Control;
			public Form Form;
			public ApplyToArgs(ThemeRecord theme, Control control, Form form)
			{
				Theme = theme;
				Control = control;
				Form = form;
			}
		}

		private static ThemeRecordCollection ourInstance;
		private static int ourRefCount;
		private ThemeRecord myDefaultTheme = ThemeRecordFactory.CreateDefault();

		public event UpdatedEventHandler ThemeUpdated;
		public event DeletedEventHandler ThemeDeleted;
		public event ApplyToEventHandler ThemeApply;

		/// <summary>
		/// The shared instance; each call must be matched by a ReleaseInstance.
		/// </summary>
		public static ThemeRecordCollection GetInstance()
		{
			if (ourInstance == null)
				ourInstance = new ThemeRecordCollection();
			ourRefCount++;
			return ourInstance;
		}

		/// <summary>
		/// The last release disposes the shared instance.
		/// </summary>
		public static void ReleaseInstance()
		{
			if (ourInstance == null)
				return;
			if (--ourRefCount <= 0)
			{
				ourInstance.Dispose();
				ourInstance = null;
				ourRefCount = 0;
			}
		}

		public ThemeRecord DefaultTheme
		{
			get { return myDefaultTheme; }
		}

		/// <summary>
		/// The theme of that name, or null when there is none.
		/// </summary>
		public ThemeRecord this[string name]
		{
			get { return myDefaultTheme.Name == name ? myDefaultTheme : null; }
		}

		public void Dispose()
		{
			myDefaultTheme.Dispose();
		}
	}
}
