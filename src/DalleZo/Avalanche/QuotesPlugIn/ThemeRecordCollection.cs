/*
 * Keeps themes by name, each backed by its own file in a Themes folder under the user's
 * application-data folder, plus an options file that names the default theme. The shared instance
 * comes from GetInstance and is torn down once ReleaseInstance has been called as many times. The
 * constructor loads every theme file, creates and saves a "Default" theme if none was found, then
 * reads the default name. Add, update and delete write through to disk. Update, delete and the
 * apply helpers raise events, and the collection itself changes no control.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Collections;
using System.Windows.Forms;

using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.DrawingResourceKit;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;



namespace DalleZo.Avalanche.QuotesPlugIn
{
	public class ThemeRecordCollection : DictionaryBase, IDisposable
	{
		#region Events
		public delegate void UpdatedEventHandler(object sender, UpdatedArgs args);
		/// <summary>
		/// Carries the name of the theme just saved by UpdateTheme.
		/// </summary>
		public class UpdatedArgs : EventArgs
		{
			public string ThemeName;
			public UpdatedArgs(string themeName)
			{
				ThemeName = themeName;
			}
		}
				
		public delegate void DeletedEventHandler(object sender, DeletedArgs args);
		public class DeletedArgs : EventArgs
		{
			public string ThemeName;
			public DeletedArgs(string themeName)
			{
				ThemeName = themeName;
			}
		}

		public delegate void ApplyToEventHandler(object sender, ApplyToArgs args);
		/// <summary>
		/// Unused targets are null; ApplyThemeToAll leaves all three null.
		/// </summary>
		public class ApplyToArgs : EventArgs
		{
			public ThemeRecord Theme;
			public Control Control;
			public Form Form;
			public Control Parent;
			public ApplyToArgs(ThemeRecord theme, Control control, Form form, Control parent)
			{
				Theme = theme;
				Control = control;
				Form = form;
				Parent = parent;
			}
		}
		#endregion

		public ThemeRecordCollection()
		{
			// myFormatter is set by a field initializer, so it is ready before this body runs.
			LoadThemes();
			if (!Contains("Default"))
			{
				ThemeRecord th = ThemeRecordFactory.CreateDefault();
				AddNewTheme(th.Name, th);
			}
			LoadOptions();
		}
		
		public void Dispose()
		{
			foreach (DictionaryEntry de in Dictionary)
			{
				ThemeRecord th = (ThemeRecord)de.Value;
				th.Dispose();
			}
			Dictionary.Clear();
		}

		private string ThemeDirectory
		{
			get
			{
				string cfgDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				string fsBase = Path.Combine(cfgDir, "DalleZo Workstation Data");
				return Path.Combine(fsBase, "Themes");
			}
		}
		
		private string ThemeExtension
		{
			get { return "qtm"; }
		}
		
		/// <summary>
		/// For example, a theme named Dark maps to Dark.qtm in the theme directory.
		/// </summary>
		private string getThemeFileName(string themeName)
		{
			return Path.Combine(ThemeDirectory, themeName + "." + ThemeExtension);
		}

		private string OptionsFileName
		{
			get { return Path.Combine(ThemeDirectory, "ThemeOptions.opt"); }
		}

		private void createThemeDir()
		{
			if (!Directory.Exists(ThemeDirectory))
				Directory.CreateDirectory(ThemeDirectory);
		}

		#region Load And Save
		/// <summary>
		/// Keys come from each theme's stored Name. A duplicate name makes Dictionary.Add throw,
		/// and objects that are not ThemeRecord are skipped and not counted.
		/// </summary>
		public int LoadThemes()
		{
			createThemeDir();
			INamedLoadSave[] nls = LoadSaveSerializer.LoadNamedFromDirectory(myFormatter, ThemeDirectory, ThemeExtension);
			int result = 0;
			foreach (INamedLoadSave nl in nls)
			{
				ThemeRecord th = nl as ThemeRecord;
				if (th==null) continue;
				Dictionary.Add(th.Name, th);
				++result;
			}
			return result;
		}

		public bool SaveTheme(ThemeRecord theme)
		{
			return LoadSaveSerializer.SaveNamedToFile(myFormatter, ThemeDirectory, ThemeExtension, theme);
		}
		
		/// <summary>
		/// A missing file or any read error sets the default name to "Default" and returns false.
		/// </summary>
		public bool LoadOptions()
		{
			createThemeDir();
			if (!File.Exists(OptionsFileName))
			{
				myDefaultThemeName = "Default";
				return false;
			}
			try
			{
				Stream stream = new FileStream(OptionsFileName, FileMode.Open);
				string theme = (string)myFormatter.Deserialize(stream);
				stream.Close();
				stream = null;
				myDefaultThemeName = theme;
				return true;
			}
			catch
			{
				myDefaultThemeName = "Default";
				return false;
			}
		}

		public bool SaveOptions()
		{
			try
			{
				Stream stream = new FileStream(OptionsFileName, FileMode.Create);
				string theme = myDefaultThemeName;
				myFormatter.Serialize(stream, theme);
				stream.Close();
				return true;
			}
			catch
			{
				return false;
			}
		}
		#endregion
		
		/// <summary>
		/// The theme is stored as given, not cloned, and its Name is overwritten with themeName
		/// before saving.
		/// </summary>
		public bool AddNewTheme(string themeName, ThemeRecord theme)
		{
			if (Contains(themeName)) return false;
			Dictionary.Add(themeName, theme);
			theme.Name = themeName;
			this.SaveTheme(theme);
			return true;
		}

		/// <summary>
		/// Returns false without saving when the name is unknown, so it never adds a theme.
		/// </summary>
		public bool UpdateTheme(string themeName, ThemeRecord theme)
		{
			if (!Contains(themeName)) return false;
			this[themeName] = theme;
			theme.Name = themeName;
			this.SaveTheme(theme);
			OnThemeUpdated(new UpdatedArgs(themeName));
			return true;
		}

		/// <summary>
		/// Removes both the entry and its file, then raises ThemeDeleted.
		/// </summary>
		public bool DeleteTheme(string themeName)
		{
			if (!Contains(themeName)) return false;
			Dictionary.Remove(themeName);
			File.Delete(getThemeFileName(themeName));
			OnThemeDeleted(new DeletedArgs(themeName));
			return true;
		}
		
		/// <summary>
		/// Only raises ThemeApply; which target is non-null tells handlers what to restyle.
		/// </summary>
		public void ApplyThemeTo(ThemeRecord theme, Control control, Form form, Control parent)
		{
			OnThemeApplyTo(new ApplyToArgs(theme, control, form, parent));
		}
		
		public void ApplyThemeToControl(ThemeRecord theme, Control control)
		{
			ApplyThemeTo(theme, control, null, null);
		}

		public void ApplyThemeToForm(ThemeRecord theme, Form form)
		{
			ApplyThemeTo(theme, null, form, null);
		}

		public void ApplyThemeToChildControls(ThemeRecord theme, Control parent)
		{
			ApplyThemeTo(theme, null, null, parent);
		}

		public void ApplyThemeToAll(ThemeRecord theme)
		{
			ApplyThemeTo(theme, null, null, null);
		}

		public bool Contains(string name)
		{
			return Dictionary.Contains(name);;
		}

		public ThemeRecord this[string name]
		{
			get
			{
				// Unknown names give null rather than an exception; the setter adds or replaces
				// the entry.
				if (!Contains(name)) return null;
				else return (ThemeRecord)Dictionary[name];
			}
			set
			{
				Dictionary[name] = value;
			}
		}

		public string[] GetAllNames()
		{
			string[] result = new string[Dictionary.Count];
			Dictionary.Keys.CopyTo(result, 0);
			return result;
		}

		public ThemeRecord[] GetAllThemes()
		{
			ThemeRecord[] result = new ThemeRecord[Dictionary.Count];
			Dictionary.Values.CopyTo(result, 0);
			return result;
		}

		#region Events
		public event UpdatedEventHandler ThemeUpdated;
		protected void OnThemeUpdated(UpdatedArgs args)
		{
			if (ThemeUpdated!=null) ThemeUpdated(this, args);
		}

		public event DeletedEventHandler ThemeDeleted;
		protected void OnThemeDeleted(DeletedArgs args)
		{
			if (ThemeDeleted!=null) ThemeDeleted(this, args);
		}
		
		public event ApplyToEventHandler ThemeApply;
		protected void OnThemeApplyTo(ApplyToArgs args)
		{
			if (ThemeApply!=null) ThemeApply(this, args);
		}
		#endregion
		
		#region Singleton
		private static ThemeRecordCollection ourInstance = null;
		private static int ourUseCnt = 0;
		
		/// <summary>
		/// Every call counts as one use, even when the instance already exists, so each call needs
		/// a matching ReleaseInstance.
		/// </summary>
		public static ThemeRecordCollection GetInstance()
		{
			++ourUseCnt;
			if (ourInstance==null) ourInstance = new ThemeRecordCollection();
			return ourInstance;
		}

		public static void ReleaseInstance()
		{
			// When the count returns to zero, every theme is disposed and the next GetInstance
			// builds a new collection from disk.
			if (--ourUseCnt==0)
			{
				ourInstance.Dispose();
				ourInstance = null;
			}
		}
		#endregion

		IFormatter myFormatter = new HierarchicalXmlFormatter();
		
		#region DefaultThemeName Property
		private string myDefaultThemeName = null;

		public string DefaultThemeName
		{
			get { return myDefaultThemeName; }
			// Each assignment is written to the options file at once.
			set { myDefaultThemeName = value; SaveOptions(); }
		}
		#endregion

		public ThemeRecord DefaultTheme
		{
			get
			{
				// Falls back to the "Default" entry when the chosen name is not present.
				if (Contains(DefaultThemeName)) return this[myDefaultThemeName];
				return this["Default"];
			}
		}		
	}
}
