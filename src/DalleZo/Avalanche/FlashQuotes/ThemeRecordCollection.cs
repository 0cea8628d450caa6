/*
 * Keeps named ThemeRecord objects in one shared, reference-counted instance and stores each theme
 * as its own "ftm" file under the user's application-data folder. The default theme's name is kept
 * in a separate options file. Construction loads the theme files, adds the factory default theme
 * if no "Default" is present, and then loads the options. Add, update and delete write to disk at
 * once, and only update and delete raise events. The apply methods only raise ThemeApply, so
 * listeners do all styling. Each GetInstance call must be matched by one ReleaseInstance call, and
 * the last release disposes every theme.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.FlashQuotes
{
	/// <summary>
	/// Summary description for ThemeRecordCollection.
	/// </summary>
	public class ThemeRecordCollection : DictionaryBase, IDisposable
	{
		//----
		public class UpdatedArgs : EventArgs
		{
			public string ThemeName;
			
			public UpdatedArgs(string themeName)
			{
				ThemeName = themeName;
			}
		}

		//----
		public delegate void UpdatedEventHandler(object sender, UpdatedArgs args);

		//----
		public class DeletedArgs : EventArgs
		{
			public string ThemeName;
			
			public DeletedArgs(string themeName)
			{
				ThemeName = themeName;
			}
		}

		//----
		public delegate void DeletedEventHandler(object sender, DeletedArgs args);

		//----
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

		//----
		public delegate void ApplyToEventHandler(object sender, ApplyToArgs args);
	
		//----
		public event UpdatedEventHandler	ThemeUpdated;
		public event DeletedEventHandler	ThemeDeleted;
		public event ApplyToEventHandler	ThemeApply;

		//----
		private IFormatter	myFormatter = new HierarchicalXmlFormatter();

		//----
		private static		ThemeRecordCollection ourInstance = null;
		/// <summary>
		/// Counts GetInstance calls not yet matched by ReleaseInstance.
		/// </summary>
		private static		int ourUseCnt = 0;
		//----

		private string		myDefaultThemeName = null;

		//----
		protected void OnThemeUpdated(UpdatedArgs args)
		{
			if (ThemeUpdated != null)
				ThemeUpdated(this, args);
		}

		//----
		protected void OnThemeDeleted(DeletedArgs args)
		{
			if (ThemeDeleted != null)
				ThemeDeleted(this, args);
		}

		//----
		protected void OnThemeApplyTo(ApplyToArgs args)
		{
			if (ThemeApply != null)
				ThemeApply(this, args);
		}


		//----
		public static ThemeRecordCollection GetInstance()
		{
			// The count rises on every call, even when the instance already exists, so every
			// caller must release once.
			ourUseCnt++;

			if (ourInstance == null)
			{ // to create new instance
				ourInstance = new ThemeRecordCollection();
			}

			return ourInstance;
		}

		//----
		public static void ReleaseInstance()
		{
			// Example: two GetInstance calls and then two releases take the count 2, then 1, then
			// 0; only the second release disposes and drops the instance.
			if (--ourUseCnt == 0)
			{
				ourInstance.Dispose();
				ourInstance = null;
			}
		}

		//----
		public ThemeRecordCollection()
		{
			LoadThemes();

			// "Default" is created only when no loaded file supplies it, and AddNewTheme saves it,
			// so the next start loads it from disk.
			if (!Contains("Default"))
			{
				ThemeRecord def = ThemeRecordFactory.CreateDefault();
				AddNewTheme(def.Name, def);
			}

			// Runs after the themes are loaded; a missing or unreadable options file makes the
			// default name "Default".
			LoadOptions();
		}

		//----
		public void Dispose()
		{
			// Disposes each stored theme before clearing, so ThemeRecord references handed out
			// earlier end up disposed.
			foreach (DictionaryEntry pair in Dictionary)
			{
				ThemeRecord theme = (ThemeRecord)pair.Value;
				theme.Dispose();
			}

			Dictionary.Clear();
		}

		//----
		private string ThemeDirectory 
		{ 
			get 
			{ 
				// Rebuilt on each access as <ApplicationData>\DalleZo Workstation Data\Themes.
				string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				
				string fsData = Path.Combine(appData, "DalleZo Workstation Data");
				string themes = Path.Combine(fsData, "Themes");

				return themes;
			} 
		}

		//----
		private string ThemeExtension { get { return "ftm"; } }

		//----
		private string getThemeFileName(string themeName)
		{
			// Example: "Dark" maps to "<ThemeDirectory>\Dark.ftm".
			string ext = themeName + "." + ThemeExtension;
			return Path.Combine(ThemeDirectory, ext);
		}

		//----
		private string OptionsFileName { get { return Path.Combine(ThemeDirectory, "FTOptions.opt"); } }

		//----
		private void createThemeDir()
		{
			if (!Directory.Exists(ThemeDirectory))
			{
				Directory.CreateDirectory(ThemeDirectory);
			}
		}

		//----		
		public int LoadThemes()
		{
			createThemeDir();

			// Loaded items that are not ThemeRecord are skipped and not counted, so the return
			// value is the number of themes added.
			INamedLoadSave[] arr = LoadSaveSerializer.LoadNamedFromDirectory(myFormatter, ThemeDirectory, ThemeExtension);

			int cnt = 0;
			
			foreach (INamedLoadSave ns in arr)
			{
				ThemeRecord theme = ns as ThemeRecord;

				if (theme != null)
				{
					// The key is the theme's own Name; if that name is already present, Add
					// throws.
					Dictionary.Add(theme.Name, theme);
					cnt++;
				}
			}

			
			return cnt;
		}

		//----		
		public bool SaveTheme(ThemeRecord theme)
		{
			// Callers inside this class ignore the returned success flag.
			return LoadSaveSerializer.SaveNamedToFile(myFormatter, ThemeDirectory, ThemeExtension, theme);
		}

		//----		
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
				// The options file holds only the default theme name as one serialized string; a
				// failed read or cast falls back to "Default".
				Stream s = new FileStream(OptionsFileName, FileMode.Open);
				string defTheme = (string)myFormatter.Deserialize(s);
				s.Close();
				s = null;
				
				myDefaultThemeName = defTheme;
				return true;
			}
			catch
			{
				myDefaultThemeName = "Default";
				return false;
			}
		}

		//----
		public bool SaveOptions()
		{
			try
			{
				// FileMode.Create overwrites an existing file; any exception yields false.
				Stream s = new FileStream(OptionsFileName, FileMode.Create);
				string defTheme = myDefaultThemeName;
				myFormatter.Serialize(s, defTheme);
				s.Close();
				return true;
			}
			catch
			{
				return false;
			}		
		}

		//----
		public bool AddNewTheme(string themeName, ThemeRecord theme)
		{
			// An existing name leaves the collection unchanged, returns false and raises no event.
			if (Contains(themeName))
				return false;

			Dictionary.Add(themeName, theme);
			// Name is set to the key before saving, so the stored name matches the dictionary key.
			theme.Name = themeName;
			SaveTheme(theme);
			
			return true;
		}

		//----
		public bool UpdateTheme(string themeName, ThemeRecord theme)
		{
			if (!Contains(themeName))
				return false;

			// The indexer setter replaces the stored object; ThemeUpdated fires only after the
			// file is saved.
			this[themeName] = theme;
			theme.Name = themeName;
			SaveTheme(theme);

			OnThemeUpdated(new UpdatedArgs(themeName));
			return true;
		}

		//----
		public bool DeleteTheme(string themeName)
		{
			if (!Contains(themeName))
				return false;

			Dictionary.Remove(themeName);
			// File.Delete does not throw when the file is absent.
			File.Delete(getThemeFileName(themeName));
			
			OnThemeDeleted(new DeletedArgs(themeName));
			return true;
		}

		//----
		public void ApplyThemeTo(ThemeRecord theme, Control control, Form form)
		{
			// Does no styling itself; with no ThemeApply subscribers, nothing happens.
			OnThemeApplyTo(new ApplyToArgs(theme, control, form));
		}

		//----
		public void ApplyThemeToControl(ThemeRecord theme, Control control)
		{
			ApplyThemeTo(theme, control, null);
		}

		//----
		public void ApplyThemeToForm(ThemeRecord theme, Form form)
		{
			ApplyThemeTo(theme, null, form);
		}

		//----
		public void ApplyThemeToAll(ThemeRecord theme)
		{
			ApplyThemeTo(theme, null, null);
		}

		//----
		public bool Contains(string name)
		{
			return Dictionary.Contains(name);
		}

		//----
		public ThemeRecord this[string name]
		{
			get
			{
				// A missing name returns null rather than throwing.
				if (!Contains(name))
					return null;
				
				return (ThemeRecord)Dictionary[name];
			}
			set
			{
				// Adds or replaces the entry without saving or raising events; UpdateTheme adds
				// those steps.
				Dictionary[name] = value;
			}
		}

		//----
		public string[] GetAllNames()
		{
			string[] arr0 = new string[Dictionary.Count];
			Dictionary.Keys.CopyTo(arr0, 0);
			return arr0;
		}

		//----
		public ThemeRecord[] GetAllThemes()
		{
			ThemeRecord[] arr0 = new ThemeRecord[Dictionary.Count];
			Dictionary.Values.CopyTo(arr0, 0);
			return arr0;
		}
		
		//----
		public string DefaultThemeName
		{
			get { return myDefaultThemeName; }
			set
			{
				myDefaultThemeName = value;
				// Saves the options at once and does not check that the name exists.
				SaveOptions();
			}
		}

		//----
		public ThemeRecord DefaultTheme
		{
			get
			{
				// Falls back to the "Default" entry when the chosen name is missing, for example
				// after that theme was deleted.
				if (Contains(DefaultThemeName))
				{
					return this[myDefaultThemeName];
				}
				else
				{
					return this["Default"];
				}
			}
		}
	}
}
