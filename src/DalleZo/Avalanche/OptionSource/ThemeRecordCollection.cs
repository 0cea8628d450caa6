/*
 * Keeps ThemeRecord objects in a dictionary keyed by name, each mirrored as a file in a Themes
 * folder under the user's application-data directory, plus an options file that stores only the
 * default theme's name. Construction loads every theme file, creates and saves a "Default" theme
 * when none was loaded, then reads the options. Add, update and delete keep the dictionary and the
 * files in step. Update, delete and apply raise events rather than changing any controls here. A
 * static, use-counted instance lets callers share one collection that is disposed when the last
 * user releases it.
 */
namespace DalleZo.Avalanche.OptionSource
{
    public class ThemeRecordCollection : System.Collections.DictionaryBase, System.IDisposable
    {
        /// <summary>
        /// The same formatter writes and reads both the theme files and the options file.
        /// </summary>
        private System.Runtime.Serialization.IFormatter myFormatter = new DalleZo.Utility.Serialization.HierarchicalXmlFormatter();

        public delegate void UpdatedEventHandler(object sender, UpdatedArgs args);
        public delegate void DeletedEventHandler(object sender, DeletedArgs args);
        public delegate void ApplyToEventHandler(object sender, ApplyToArgs args);

        public class UpdatedArgs : System.EventArgs
        {
            public string ThemeName;
            public UpdatedArgs(string themeName)
            {
                ThemeName = themeName;
            }
        }

        public class DeletedArgs : System.EventArgs
        {
            public string ThemeName;
            public DeletedArgs(string themeName)
            {
                ThemeName = themeName;
            }
        }

        /// <summary>
        /// Carries the theme plus an optional control and form; the ApplyThemeTo wrappers leave one
        /// or both targets null.
        /// </summary>
        public class ApplyToArgs : System.EventArgs
        {
            public ThemeRecord Theme;
            public System.Windows.Forms.Control Control;
            public System.Windows.Forms.Form Form;
            public ApplyToArgs(ThemeRecord theme, System.Windows.Forms.Control control, System.Windows.Forms.Form form)
            {
                Theme = theme;
                Control = control;
                Form = form;
            }
        }

        /// <summary>
        /// Disposes each stored ThemeRecord before emptying the dictionary; ReleaseInstance calls
        /// this when the use count drops to zero.
        /// </summary>
        public void Dispose()
        {
            foreach (System.Collections.DictionaryEntry entry in Dictionary)
            {
                ThemeRecord theme = ((ThemeRecord)entry.Value);
                theme.Dispose();
            }
            Dictionary.Clear();
        }

        /// <summary>
        /// Rebuilt on every read from the application-data folder, a fixed data subfolder and
        /// "Themes".
        /// </summary>
        private string ThemeDirectory
        {
            get
            {
                string specialFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                string dataDir = System.IO.Path.Combine(specialFolder, "DalleZo Workstation Data");
                return System.IO.Path.Combine(dataDir, "Themes");
            }
        }

        private string ThemeExtension
        {
            get { return "ostm1"; }
        }

        /// <summary>
        /// Example: theme "Dark" maps to ThemeDirectory/Dark.ostm1, the path DeleteTheme removes.
        /// </summary>
        private string getThemeFileName(string themeName)
        {
            string fileName = themeName + "." + ThemeExtension;
            return System.IO.Path.Combine(ThemeDirectory, fileName);
        }

        private string OptionsFileName
        {
            get
            {
                return System.IO.Path.Combine(ThemeDirectory, "OSThemeOptions.opt");
            }
        }

        /// <summary>
        /// Runs before loading, so the directory listing and the options check always find an
        /// existing folder.
        /// </summary>
        private void createThemeDir()
        {
            if (!System.IO.Directory.Exists(ThemeDirectory))
            {
                System.IO.Directory.CreateDirectory(ThemeDirectory);
            }
        }

        /// <summary>
        /// Returns how many loaded items were ThemeRecord instances; other INamedLoadSave results
        /// are skipped. Each theme is keyed by its own Name, so two files giving the same Name make
        /// Dictionary.Add throw.
        /// </summary>
        public int LoadThemes()
        {
            createThemeDir();
            DalleZo.Utility.INamedLoadSave[] themes = DalleZo.Utility.LoadSaveSerializer.LoadNamedFromDirectory(myFormatter, ThemeDirectory, ThemeExtension);
            int recordCnt = 0;
            foreach (DalleZo.Utility.INamedLoadSave t in themes)
            {
                ThemeRecord theme = (t as ThemeRecord);
                if (theme != null)
                {
                    Dictionary.Add(theme.Name, theme);
                    recordCnt++;
                }
            }
            return recordCnt;
        }

        /// <summary>
        /// Returns whatever SaveNamedToFile reports; the dictionary is not touched here.
        /// </summary>
        public bool SaveTheme(ThemeRecord theme)
        {
            return DalleZo.Utility.LoadSaveSerializer.SaveNamedToFile(myFormatter, ThemeDirectory, ThemeExtension, theme);
        }

        /// <summary>
        /// Name of the chosen default theme; LoadOptions sets it to "Default" whenever the options
        /// file is missing or cannot be read.
        /// </summary>
        private string myDefaultThemeName;
        /// <summary>
        /// The options file holds one serialized string. Returns true only when it was read; any
        /// exception while opening or deserializing falls back to "Default" and returns false.
        /// </summary>
        public bool LoadOptions()
        {
            createThemeDir();
            if (!System.IO.File.Exists(OptionsFileName))
            {
                myDefaultThemeName = "Default";
                return false;
            }
            try
            {
                System.IO.Stream stream = new System.IO.FileStream(OptionsFileName, System.IO.FileMode.Open);
                string defaultThemeName = (string)myFormatter.Deserialize(stream);
                stream.Close();
                stream = null;
                myDefaultThemeName = defaultThemeName;
                return true;
            }
            catch
            {
                myDefaultThemeName = "Default";
                return false;
            }
        }
        /// <summary>
        /// FileMode.Create overwrites any earlier options file; any exception is caught and
        /// reported as false.
        /// </summary>
        public bool SaveOptions()
        {
            try
            {
                System.IO.Stream stream = new System.IO.FileStream(OptionsFileName, System.IO.FileMode.Create);
                string defaultThemeName = myDefaultThemeName;
                myFormatter.Serialize(stream, defaultThemeName);
                stream.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        private UpdatedEventHandler myUpdatedHandler;
        private DeletedEventHandler myDeletedHandler;
        private ApplyToEventHandler myApplyToHandler;

        /// <summary>
        /// Order matters: themes load first so the "Default" check sees files already on disk. A
        /// missing Default is created and saved through AddNewTheme, so later runs load it from
        /// file. Options are read last and may name any theme.
        /// </summary>
        public ThemeRecordCollection()
        {
            LoadThemes();
            if (!Contains("Default"))
            {
                ThemeRecord defaultTheme = ThemeRecordFactory.CreateDefault();
                AddNewTheme(defaultTheme.Name, defaultTheme);
            }
            LoadOptions();
        }

        /// <summary>
        /// Fails without change when the name is taken. The theme's Name is overwritten with the
        /// key so the key and the stored name agree before saving. No event is raised for
        /// additions.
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
        /// Only replaces an existing entry; unknown names return false. The object is stored under
        /// the key, renamed to it and saved, and then ThemeUpdated fires with that name.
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
        /// Removes the entry, then deletes name.ostm1 from the theme folder; File.Delete does
        /// nothing when that file is absent. ThemeDeleted fires after both steps.
        /// </summary>
        public bool DeleteTheme(string themeName)
        {
            if (!Contains(themeName)) return false;
            Dictionary.Remove(themeName);
            System.IO.File.Delete(getThemeFileName(themeName));
            OnThemeDeleted(new DeletedArgs(themeName));
            return true;
        }

        /// <summary>
        /// Changes nothing itself: it only raises ThemeApply, and subscribers receive the theme
        /// with the given control and form, either of which may be null.
        /// </summary>
        public void ApplyThemeTo(ThemeRecord theme, System.Windows.Forms.Control control, System.Windows.Forms.Form form)
        {
            OnThemeApplyTo(new ApplyToArgs(theme, control, form));
        }
        public void ApplyThemeToControl(ThemeRecord theme, System.Windows.Forms.Control control)
        {
            ApplyThemeTo(theme, control, null);
        }
        public void ApplyThemeToForm(ThemeRecord theme, System.Windows.Forms.Form form)
        {
            ApplyThemeTo(theme, null, form);
        }
        /// <summary>
        /// Passes both targets as null.
        /// </summary>
        public void ApplyThemeToAll(ThemeRecord theme)
        {
            ApplyThemeTo(theme, null, null);
        }

        public bool Contains(string name)
        {
            return Dictionary.Contains(name);
        }

        /// <summary>
        /// The getter returns null for an unknown name; the setter adds or replaces without saving
        /// or raising events.
        /// </summary>
        public ThemeRecord this[string name]
        {
            get
            {
                return Contains(name) ? ((ThemeRecord)Dictionary[name]) : null;
            }
            set { Dictionary[name] = value; }
        }

        /// <summary>
        /// Both methods copy the keys or values at call time, in the dictionary's unspecified
        /// order.
        /// </summary>
        public string[] GetAllNames()
        {
            string[] names = new string[Dictionary.Count];
            Dictionary.Keys.CopyTo(names, 0);
            return names;
        }
        public ThemeRecord[] GetAllThemes()
        {
            ThemeRecord[] themes = new ThemeRecord[Dictionary.Count];
            Dictionary.Values.CopyTo(themes, 0);
            return themes;
        }

        /// <summary>
        /// Add and remove run a compare-and-swap loop: read the current delegate, build the
        /// combined or reduced one, and store it only if the field still holds what was read;
        /// otherwise retry with the newer value. ThemeDeleted and ThemeApply follow the same
        /// pattern.
        /// </summary>
        public event UpdatedEventHandler ThemeUpdated
        {
            add
            {
                UpdatedEventHandler original, comparand;
                original = myUpdatedHandler;
                do
                {
                    comparand = original;
                    UpdatedEventHandler combined = comparand + value;
                    original = System.Threading.Interlocked.CompareExchange(ref myUpdatedHandler, combined, comparand);
                } while (original != comparand);
            }
            remove
            {
                UpdatedEventHandler original, comparand;
                original = myUpdatedHandler;
                do
                {
                    comparand = original;
                    UpdatedEventHandler removed = comparand - value;
                    original = System.Threading.Interlocked.CompareExchange(ref myUpdatedHandler, removed, comparand);
                } while (original != comparand);
            }
        }
        /// <summary>
        /// Invokes the current handler chain synchronously, with this collection as sender.
        /// </summary>
        protected void OnThemeUpdated(UpdatedArgs args)
        {
            if (myUpdatedHandler != null)
                myUpdatedHandler(this, args);
        }

        public event DeletedEventHandler ThemeDeleted
        {
            add
            {
                DeletedEventHandler original, comparand;
                original = myDeletedHandler;
                do
                {
                    comparand = original;
                    DeletedEventHandler combined = comparand + value;
                    original = System.Threading.Interlocked.CompareExchange(ref myDeletedHandler, combined, comparand);
                } while (original != comparand);
            }
            remove
            {
                DeletedEventHandler original, comparand;
                original = myDeletedHandler;
                do
                {
                    comparand = original;
                    DeletedEventHandler removed = comparand - value;
                    original = System.Threading.Interlocked.CompareExchange(ref myDeletedHandler, removed, comparand);
                } while (original != comparand);
            }
        }
        protected void OnThemeDeleted(DeletedArgs args)
        {
            if (myDeletedHandler != null)
                myDeletedHandler(this, args);
        }

        public event ApplyToEventHandler ThemeApply
        {
            add
            {
                ApplyToEventHandler original, comparand;
                original = myApplyToHandler;
                do
                {
                    comparand = original;
                    ApplyToEventHandler combined = comparand + value;
                    original = System.Threading.Interlocked.CompareExchange(ref myApplyToHandler, combined, comparand);
                } while (original != comparand);
            }
            remove
            {
                ApplyToEventHandler original, comparand;
                original = myApplyToHandler;
                do
                {
                    comparand = original;
                    ApplyToEventHandler removed = comparand - value;
                    original = System.Threading.Interlocked.CompareExchange(ref myApplyToHandler, removed, comparand);
                } while (original != comparand);
            }
        }
        protected void OnThemeApplyTo(ApplyToArgs args)
        {
            if (myApplyToHandler != null)
                myApplyToHandler(this, args);
        }

        /// <summary>
        /// The shared instance and the number of GetInstance calls not yet matched by
        /// ReleaseInstance.
        /// </summary>
        private static ThemeRecordCollection ourInstance;
        private static int ourUseCnt;

        /// <summary>
        /// Every call counts as one use, even when the instance already exists; the first call
        /// creates it, which loads themes and options from disk.
        /// </summary>
        public static ThemeRecordCollection GetInstance()
        {
            ourUseCnt++;
            if (ourInstance == null)
                ourInstance = new ThemeRecordCollection();
            return ourInstance;
        }

        /// <summary>
        /// Example: two GetInstance calls give a count of 2. The first release leaves 1 and keeps
        /// the instance; the second reaches 0, disposes every theme and clears the field, so the
        /// next GetInstance rebuilds from disk.
        /// </summary>
        public static void ReleaseInstance()
        {
            if ((--ourUseCnt) == 0)
            {
                ourInstance.Dispose();
                ourInstance = null;
            }
        }

        /// <summary>
        /// The setter writes the options file at once through SaveOptions.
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
        /// Falls back to the theme keyed "Default" when the chosen name is not in the collection,
        /// for example after that theme was deleted; the result is null only if "Default" is
        /// missing too.
        /// </summary>
        public ThemeRecord DefaultTheme
        {
            get { return Contains(DefaultThemeName) ? this[myDefaultThemeName] : this["Default"]; }
        }
    }
}
