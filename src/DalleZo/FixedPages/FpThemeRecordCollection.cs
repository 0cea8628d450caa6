/*
 * Keeps every theme found as a .fpt file in a folder under the user's application data, as a
 * lazily created shared instance. Construction loads the options file and every theme file, then
 * makes sure a "Default" theme exists and that the stored default name refers to a loaded theme.
 * Adding, updating and dropping themes write or delete the matching file and raise the matching
 * event. The default name is saved to the options file whenever it changes. ApplyThemeTo only
 * raises ThemeApply; handlers do the actual styling of controls.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;

namespace DalleZo.FixedPages
{
	public class FpThemeRecordCollection
	{
		/// <summary>
		/// Keys are case-insensitive, so "default" and "Default" are the same entry. That is why
		/// Load checks "DEFAULT" for a theme named "Default".
		/// </summary>
		private Hashtable myThemeRecords = CollectionsUtil.CreateCaseInsensitiveHashtable();
		private FpThemeOptionsRecord myOptions = new FpThemeOptionsRecord();

		/// <summary>
		/// Load runs here, so file and directory errors surface from the constructor and therefore
		/// from Instance.
		/// </summary>
		public FpThemeRecordCollection()
		{
			Load();
		}

		public event FpThemeDelegate ThemeAdded;
		public event FpThemeDelegate ThemeChanged;
		public event FpThemeDelegate ThemeDeleted;
		public event FpThemeDelegate DefaultThemeChanged;

		/// <summary>
		/// The equality check is case-sensitive, so changing "default" to "Default" still rewrites
		/// the options file and raises DefaultThemeChanged.
		/// </summary>
		public string DefaultThemeName
		{
			get {return myOptions.DefaultThemeName;}
			set
			{
				if (myOptions.DefaultThemeName == value)
				{
					return;
				}

				myOptions.DefaultThemeName = value;
				myOptions.SaveToFile(OptionsFileName);

				OnDefaultThemeChanged();
			}
		}

		/// <summary>
		/// Null if the default name has no entry, because the indexer uses "as".
		/// </summary>
		public FpThemeRecord DefaultTheme
		{
			get {return this[DefaultThemeName];}
		}

		/// <summary>
		/// The setter renames value to the key, saves it to the key's file, and raises ThemeChanged
		/// if the key already existed, otherwise ThemeAdded.
		/// </summary>
		public FpThemeRecord this [string themeName]
		{
			get {return myThemeRecords[themeName] as FpThemeRecord;}
			set
			{
				bool exists = myThemeRecords.Contains(themeName);
				myThemeRecords[themeName] = value;
				value.Name = themeName;
				value.SaveToFile(getThemeFileName(themeName));

				if (exists)
				{
					OnThemeChanged(themeName);
				}
				else
				{
					OnThemeAdded(themeName);
				}
			}
		}

		/// <summary>
		/// The order is whatever the Hashtable yields. The names are the keys as first stored.
		/// </summary>
		public string [] GetAllNames()
		{
			string [] names = new string [myThemeRecords.Keys.Count];
			myThemeRecords.Keys.CopyTo(names, 0);
			return names;
		}

		/// <summary>
		/// Compares names case-insensitively with invariant upper-casing. Two nulls are equal; one
		/// null is not equal to anything.
		/// </summary>
		private static bool EqNames(string name1, string name2)
		{
			if ((name1 == null) || (name2 == null))
			{
				return (name1 == name2);
			}

			return (name1.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == name2.ToUpper(System.Globalization.CultureInfo.InvariantCulture));
		}

		public bool Contains(string themeName)
		{
			return myThemeRecords.Contains(themeName);
		}

		/// <summary>
		/// The file name comes from theme.Name. It returns true whenever it returns, since save
		/// errors throw instead.
		/// </summary>
		public bool SaveTheme(FpThemeRecord theme)
		{
			theme.SaveToFile(getThemeFileName(theme.Name));
			return true;
		}

		/// <summary>
		/// The theme is stored directly rather than through the indexer, so the save and the event
		/// happen once.
		/// </summary>
		public bool AddNewTheme(string themeName, FpThemeRecord theme)
		{
			// Contains is case-insensitive, so "Blue" is rejected if "blue" exists.
			if (Contains(themeName))
			{
				return false;
			}

			theme.Name = themeName;
			myThemeRecords[themeName] = theme;
			SaveTheme(theme);

			OnThemeAdded(themeName);

			return true;
		}

		/// <summary>
		/// The theme is stored directly rather than through the indexer, so the save and the event
		/// happen once.
		/// </summary>
		public bool UpdateTheme(string themeName, FpThemeRecord theme)
		{
			if (!Contains(themeName))
			{
				return false;
			}

			theme.Name = themeName;
			myThemeRecords[themeName] = theme;
			SaveTheme(theme);

			OnThemeChanged(themeName);

			return true;
		}

		/// <summary>
		/// The current default theme cannot be dropped (compared case-insensitively), and unknown
		/// names return false. The file is deleted only if it exists.
		/// </summary>
		public bool DropTheme(string themeName)
		{
			if (EqNames(themeName, DefaultThemeName))
			{
				return false;
			}

			if (!myThemeRecords.Contains(themeName))
			{
				return false;
			}

			myThemeRecords.Remove(themeName);

			string file = getThemeFileName(themeName);
			if (File.Exists(file))
			{
				File.Delete(file);
			}

			OnThemeDeleted(themeName);

			return true;
		}

		/// <summary>
		/// The null control or form used by the wrappers below is passed on unchanged; what it
		/// means is up to the ThemeApply handlers.
		/// </summary>
		public void ApplyThemeTo(FpThemeRecord theme, Control control, Form form)
		{
			OnThemeApplyTo(new ApplyToArgs(theme, control, form));
		}

		public void ApplyThemeToControl(FpThemeRecord theme, Control control)
		{
			ApplyThemeTo(theme, control, null);
		}

		public void ApplyThemeToForm(FpThemeRecord theme, Form form)
		{
			ApplyThemeTo(theme, null, form);
		}

		public void ApplyThemeToAll(FpThemeRecord theme)
		{
			ApplyThemeTo(theme, null, null);
		}

		/// <summary>
		/// The order matters: the directory must exist before the options file and theme files are
		/// read, and the Default theme must exist before the stored default name is checked.
		/// </summary>
		protected void Load()
		{
			createThemeDir();

			if (File.Exists(OptionsFileName))
			{
				myOptions.LoadFromFile(OptionsFileName);
			}

			string [] fileList = Directory.GetFiles(ThemeDirectory, "*." + ThemeExtension);
			foreach (string filePath in fileList)
			{
				try
				{
					FpThemeRecord theme = new FpThemeRecord();
					// Parse errors in doc.Load throw and are caught below, so the file is skipped.
					// Errors inside the content are mostly absorbed by FpThemeRecord.Load, which
					// falls back to defaults.
					theme.LoadFromFile(filePath);

					// The file name wins over any Name attribute stored inside the file.
					theme.Name = getThemeName(filePath);
					myThemeRecords[getThemeName(filePath)] = theme;
				}
				catch
				{
					// Ignore bad themes
				}
			}

			// Make sure the default theme exists
			if (!myThemeRecords.Contains("DEFAULT"))
			{
				// Stored under the key "DEFAULT" but named "Default" and saved as Default.fpt. The
				// next Load finds that file under the key "Default", which is the same key because
				// keys ignore case.
				FpThemeRecord defaultTheme = new FpThemeRecord();
				defaultTheme.SetDefaults();
				defaultTheme.Name = "Default";
				defaultTheme.SaveToFile(getThemeFileName(defaultTheme.Name));
				myThemeRecords["DEFAULT"] = defaultTheme;
			}

			// Make sure the user-specified default theme exists
			if (!myThemeRecords.Contains(myOptions.DefaultThemeName))
			{
				// This goes through the property setter, so the options file is written. No
				// handlers can be attached during construction, so the event reaches nobody. For
				// example, with no options file the name is "", which is not a key, so it becomes
				// "Default".
				DefaultThemeName = "Default";
			}
		}

		#region Events

		/// <summary>
		/// Handlers receive the collection and the theme name as passed in.
		/// </summary>
		protected void OnThemeAdded(string themeName)
		{
			if (ThemeAdded != null)
			{
				ThemeAdded(this, themeName);
			}
		}

		protected void OnThemeChanged(string themeName)
		{
			if (ThemeChanged != null)
			{
				ThemeChanged(this, themeName);
			}
		}

		protected void OnThemeDeleted(string themeName)
		{
			if (ThemeDeleted != null)
			{
				ThemeDeleted(this, themeName);
			}
		}

		protected void OnDefaultThemeChanged()
		{
			if (DefaultThemeChanged != null)
			{
				DefaultThemeChanged(this, DefaultThemeName);
			}
		}

		#endregion Events

		#region Implementation

		/// <summary>
		/// Every theme and options path is built from this folder.
		/// </summary>
		private string ThemeDirectory {get {return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"DalleZo Workstation Data\Themes");}}
		private string ThemeExtension {get {return "fpt";}}

		/// <summary>
		/// The theme name is used directly as the file name: "Night" maps to Themes\Night.fpt.
		/// </summary>
		private string getThemeFileName(string themeName)
		{
			return Path.Combine(ThemeDirectory, themeName + "." + ThemeExtension);
		}

		/// <summary>
		/// The inverse of getThemeFileName: the file name without folder or extension.
		/// </summary>
		private string getThemeName(string themeFileName)
		{
			return Path.GetFileNameWithoutExtension(themeFileName);
		}

		#region PersistentOptions

		/// <summary>
		/// Its ".opt" extension keeps it out of the "*.fpt" search in Load.
		/// </summary>
		private string OptionsFileName
		{
			get {return Path.Combine(ThemeDirectory, "FPTOptions.opt");}
		}

		#endregion PersistentOptions

		#region Directory structure

		private void createThemeDir()
		{
			if (!Directory.Exists(ThemeDirectory))
			{
				Directory.CreateDirectory(ThemeDirectory);
			}
		}

		#endregion Directory structure

		#endregion Implementation

		public delegate void ApplyToEventHandler(object sender, ApplyToArgs args);
		/// <summary>
		/// Carries the theme and the optional target control and form to ThemeApply handlers.
		/// </summary>
		public class ApplyToArgs : EventArgs
		{
			public FpThemeRecord Theme;
			public Control Control;
			public Form Form;

			public ApplyToArgs(FpThemeRecord theme, Control control, Form form)
			{
				Theme = theme;
				Control = control;
				Form = form;
			}
		}

		public event ApplyToEventHandler ThemeApply;
		protected void OnThemeApplyTo(ApplyToArgs args)
		{
			if (ThemeApply != null)
			{
				ThemeApply(this, args);
			}
		}

		#region Singleton

		/// <summary>
		/// Created on the first read of Instance, which runs the full Load.
		/// </summary>
		private static FpThemeRecordCollection ourInstance = null;
		public static FpThemeRecordCollection Instance
		{
			get
			{
				if (ourInstance == null)
				{
					ourInstance = new FpThemeRecordCollection();
				}
				return ourInstance;
			}
		}

		#endregion
	}
}
