/*
 * Keeps the application's named ThemeRecord objects in a dictionary keyed by theme name and
 * mirrors them on disk. Each theme is one sptm file, and an options file holds the default theme's
 * name, all in a Themes folder under the user's application data. Construction loads every theme
 * file, adds and saves the built-in Default theme if no theme has that name, then reads the
 * options. Add, update and delete keep the dictionary and the files in step; update, delete and
 * apply raise events so that views can react. One shared instance is handed out by GetInstance and
 * counted until ReleaseInstance frees it.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Serialization;
using FGlobal = DalleZo.Avalanche;
using FUtil = DalleZo.Utility;
using FUShare = DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.SpreadMatrix
{
	public class ThemeRecordCollection : DictionaryBase, IDisposable
	{
		public class UpdatedArgs : EventArgs
		{
			public string ThemeName;
			public UpdatedArgs(string themeName)
			{
				this.ThemeName = themeName;
			}
		}
		public delegate void UpdatedEventHandler(object sender, UpdatedArgs args);

		public class DeletedArgs : EventArgs
		{
			public string ThemeName;
			public DeletedArgs(string themeName)
			{
				this.ThemeName = themeName;
			}
		}
		public delegate void DeletedEventHandler(object sender, DeletedArgs args);

		/// <summary>
		/// Carries the theme and its target; the ApplyThemeTo variants leave Control, Form or both
		/// null, and what a null target means is left to the ThemeApply handlers.
		/// </summary>
		public class ApplyToArgs : EventArgs
		{		
			public ThemeRecord Theme;
			public Control Control;
			public Form Form;
			public ApplyToArgs(ThemeRecord theme, Control control, Form form)
			{
				this.Theme = theme;
				this.Control = control;
				this.Form = form;
			}
		}
		public delegate void ApplyToEventHandler(object sender, ApplyToArgs args);
		
		private UpdatedEventHandler ourUpdatedHandlers;
		private DeletedEventHandler ourDeletedHandlers;
		private ApplyToEventHandler ourApplyToHandlers;

		/// <summary>
		/// One formatter reads and writes both the theme files and the options file.
		/// </summary>
		private IFormatter myFormatter = new FUShare.HierarchicalXmlFormatter();

		// Singleton
		static ThemeRecordCollection ourInstance;
		/// <summary>
		/// Counts GetInstance calls not yet matched by ReleaseInstance.
		/// </summary>
		static int ourUseCnt = 0;

		public ThemeRecordCollection()
			: base()
		{
			LoadThemes();
			// Makes sure a theme named Default exists once construction ends, since DefaultTheme
			// falls back to it.
			if (!Contains("Default"))
			{
				ThemeRecord rr = ThemeRecordFactory.CreateDefault();
                AddNewTheme(rr.Name, rr);
			}
			LoadOptions();
		}
		public void Dispose()
		{
			// Disposes every ThemeRecord held, then empties the dictionary.
			foreach (DictionaryEntry de in Dictionary)
			{
				ThemeRecord theme = (ThemeRecord)(de.Value);
				theme.Dispose();
			}
			Dictionary.Clear();
		}

		private string ThemeDirectory
		{
			get
			{
                string appdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string fsdir = Path.Combine(appdata, "DalleZo Workstation Data");
                return Path.Combine(fsdir, "Themes");
			}
		}
		private string ThemeExtension
		{
			get { return "sptm"; }
		}
		private string getThemeFileName(string themeName)
		{
			return Path.Combine(ThemeDirectory, themeName + "." + ThemeExtension);
		}

		private string OptionsFileName
		{
			get { return Path.Combine(ThemeDirectory, "SPTOptions.opt"); }
		}

		private void createThemeDir()
		{
			if (!Directory.Exists(ThemeDirectory))
				Directory.CreateDirectory(ThemeDirectory);
		}

		/// <summary>
		/// Loads every theme file in the folder and returns how many were ThemeRecord instances;
		/// other loaded objects are skipped. Dictionary.Add throws on a name already present, so
		/// theme names must be unique.
		/// </summary>
		public int LoadThemes()
		{
			createThemeDir();

            FUtil.INamedLoadSave[] loaded = FUtil.LoadSaveSerializer.LoadNamedFromDirectory(myFormatter, ThemeDirectory, ThemeExtension);
			int ret = 0;
			foreach(FUtil.INamedLoadSave ns in loaded)
			{
				ThemeRecord rr = ns as ThemeRecord;
				if(rr != null)
				{
					Dictionary.Add(rr.Name, rr);
					++ret;
				}
			}
			return ret;
		}
		public bool SaveTheme(ThemeRecord theme)
		{
			return FUtil.LoadSaveSerializer.SaveNamedToFile(myFormatter, ThemeDirectory, ThemeExtension, theme);
		}

		public bool LoadOptions()
		{
			createThemeDir();

			// A missing or unreadable options file leaves "Default" as the default theme name and
			// returns false.
			if (!File.Exists(OptionsFileName))
			{
				myDefaultThemeName = "Default";
				return false;
			}

			try
			{
				Stream st = new FileStream(OptionsFileName, FileMode.Open);
				string defaultName = (string)(myFormatter.Deserialize(st));
				st.Close();
				st = null;
				myDefaultThemeName = defaultName;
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
				// FileMode.Create overwrites any earlier options file; only the default theme name
				// is written.
				Stream st = new FileStream(OptionsFileName, FileMode.Create);
				string defaultName = myDefaultThemeName;
				myFormatter.Serialize(st, defaultName);
				st.Close();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Returns false with no change when the name is taken; otherwise it stores the theme, sets
		/// its Name to the key and writes its file.
		/// </summary>
		public bool AddNewTheme(string themeName, ThemeRecord theme)
		{
			if (Contains(themeName)) return false;
			Dictionary.Add(themeName, theme);
			theme.Name = themeName;
			SaveTheme(theme);
			return true;
		}
		/// <summary>
		/// Replaces an existing entry only, renames the theme to the key, saves it, then raises
		/// ThemeUpdated; an unknown name returns false with no event.
		/// </summary>
		public bool UpdateTheme(string themeName, ThemeRecord theme)
		{
			if (!Contains(themeName)) return false;
			this[themeName] = theme;
			theme.Name = themeName;
			SaveTheme(theme);
			OnThemeUpdated(new UpdatedArgs(themeName));
			return true;
		}
		/// <summary>
		/// Removes the entry and its file, then raises ThemeDeleted.
		/// </summary>
		public bool DeleteTheme(string themeName)
		{
			if (!Contains(themeName)) return false;
			Dictionary.Remove(themeName);
			File.Delete(getThemeFileName(themeName));
			OnThemeDeleted(new DeletedArgs(themeName));
			return true;
		}

		public void ApplyThemeTo(ThemeRecord theme, Control control, Form form)
		{
			OnThemeApplyTo(new ApplyToArgs(theme, control, form));
		}
		public void ApplyThemeToControl(ThemeRecord theme, Control control)
		{
			ApplyThemeTo(theme, control, null);
		}
		public void ApplyThemeToForm(ThemeRecord theme, Form form)
		{
			ApplyThemeTo(theme, null, form);
		}
		public void ApplyThemeToAll(ThemeRecord theme)
		{
			ApplyThemeTo(theme, null, null);
		}

		public bool Contains(string name)
		{
			return Dictionary.Contains(name);
		}
		/// <summary>
		/// Unknown names read as null; the setter adds or replaces an entry without touching files
		/// or raising events.
		/// </summary>
		public ThemeRecord this[string name]
		{
			get
			{
				if (!Contains(name)) return null;
				return (ThemeRecord)(Dictionary[name]);
			}
			set	{ Dictionary[name] = value; }
		}
		public string[] GetAllNames()
		{
			string[] ret = new string[Dictionary.Count];
			Dictionary.Keys.CopyTo(ret, 0);
			return ret;
		}
		public ThemeRecord[] GetAllThemes()
		{
			ThemeRecord[] ret = new ThemeRecord[Dictionary.Count];
			Dictionary.Values.CopyTo(ret, 0);
			return ret;
		}

		// events
		public event UpdatedEventHandler ThemeUpdated
		{
			add { ourUpdatedHandlers = (UpdatedEventHandler)Delegate.Combine(ourUpdatedHandlers, value); }
			remove { ourUpdatedHandlers = (UpdatedEventHandler) Delegate.Remove(ourUpdatedHandlers, value); }
		}
		protected void OnThemeUpdated(UpdatedArgs args)
		{
			if (ourUpdatedHandlers != null) ourUpdatedHandlers(this, args);
		}
		public event DeletedEventHandler ThemeDeleted
		{
			add { ourDeletedHandlers = (DeletedEventHandler)Delegate.Combine(ourDeletedHandlers, value); }
			remove { ourDeletedHandlers = (DeletedEventHandler) Delegate.Remove(ourDeletedHandlers, value); }
		}
		protected void OnThemeDeleted(DeletedArgs args)
		{
			if (ourDeletedHandlers != null) ourDeletedHandlers(this, args);
		}
		public event ApplyToEventHandler ThemeApply
		{
			add { ourApplyToHandlers = (ApplyToEventHandler)Delegate.Combine(ourApplyToHandlers, value); }
			remove { ourApplyToHandlers = (ApplyToEventHandler) Delegate.Remove(ourApplyToHandlers, value); }
		}
		protected void OnThemeApplyTo(ApplyToArgs args)
		{
			if (ourApplyToHandlers != null) ourApplyToHandlers(this, args);
		}
		
		/// <summary>
		/// Each call must be paired with one ReleaseInstance; the first call builds the instance,
		/// which loads everything from disk.
		/// </summary>
		public static ThemeRecordCollection GetInstance()
		{
			++ourUseCnt;
			if (ourInstance == null) ourInstance = new ThemeRecordCollection();
			return ourInstance;
		}
		public static void ReleaseInstance()
		{
			// When the last user releases it, the instance is disposed along with every theme it
			// holds, and the next GetInstance builds a fresh one.
			if (--ourUseCnt == 0)
			{
				ourInstance.Dispose();
				ourInstance = null;
			}
		}

		string myDefaultThemeName;
		/// <summary>
		/// Setting the name saves the options file at once.
		/// </summary>
		public string DefaultThemeName
		{
			get { return myDefaultThemeName; }
			set
			{
				myDefaultThemeName = value;
				SaveOptions();
			}
		}
		/// <summary>
		/// Falls back to the Default theme when the stored name matches no theme.
		/// </summary>
		public ThemeRecord DefaultTheme
		{
			get
			{
				return Contains(DefaultThemeName)
					? this[myDefaultThemeName]
					: this["Default"];
			}
		}
	}
}
