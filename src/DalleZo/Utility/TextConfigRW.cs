/*
 * Loads and saves one text configuration file using two sidecar files in the same folder: ".new"
 * receives the new content first, and ".bak" holds the previous main file during the swap. Save
 * writes .new, moves the main file to .bak, moves .new to the main name and then deletes .bak.
 * Load discards a leftover .new and restores .bak when the main file is missing, so an interrupted
 * Save leaves either the old or the new content. The static overloads build a one-off instance for
 * a single call.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace DalleZo.Utility
{
    public class TextConfigRW
    {
        /// <summary>
        /// Built by initFilePaths; e.g. folder F, name "settings.txt" and extension "bak" give
        /// F\settings.txt and F\settings.txt.bak.
        /// </summary>
        string myFilePath;
        string myBakPath;
        string myNewPath;

        public TextConfigRW(string fName, string bakExt, string newExt, string folder)
        {
            Param.NotNull(fName, bakExt, newExt, folder);
            initFilePaths(folder, fName, bakExt, newExt);
        }

        [SC.ParametersChecked]
        public TextConfigRW(string fName, string bakExt, string newExt)
            : this(fName, bakExt, newExt, AvalancheAppDataFolder)
        {}

        /// <summary>
        /// Defaults to the "bak" and "new" extensions in the application-data folder.
        /// </summary>
        [SC.ParametersChecked]
        public TextConfigRW(string fName)
            : this(fName, "bak", "new")
        {}

        public static string AvalancheAppDataFolder
        {
            get
            {
                // Resolves under the current user's ApplicationData folder.
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                return Path.Combine(appData, "DalleZo Workstation Data");
            }
        }

        // Returns:
        //  - loaded text, or 
        //  - null if file is not exists
        public string Load()
        {
            // if .new exists then drop it
            if (File.Exists(myNewPath))
                File.Delete(myNewPath);

            // if there is no main config file and there is backup then copy from backup
            if (!File.Exists(myFilePath) && File.Exists(myBakPath))
                File.Move(myBakPath, myFilePath);

            // read main config file or return null
            string loadedStr = null;
            // Reads the whole file into memory as one string; returns null when the main file
            // exists neither directly nor through a restored backup.
            if (File.Exists(myFilePath))
            {
                StreamReader f = File.OpenText(myFilePath);
                loadedStr = f.ReadToEnd();
                f.Close();
            }
            return loadedStr;
        }

        // Saves text and performs all required file actions to guarantee successfull saving in case of any error
        public void Save(string content)
        {
            // Rejects null content before touching any file.
            Param.NotNull(content);

            // if .new exists then drop it
            if (File.Exists(myNewPath))
                File.Delete(myNewPath);

            // save string to .new
            StreamWriter f = File.AppendText(myNewPath);
            // .new was deleted just above, so AppendText starts an empty file rather than adding
            // to old content.
            f.Write(content);
            f.Close();

            // if main exists then remove backup and copy main to backup
            if (File.Exists(myFilePath))
            {
                // File.Move throws if the destination exists, so any old backup is removed first.
                if (File.Exists(myBakPath))
                    File.Delete(myBakPath);
                // Until .new is moved into place, only .bak holds the previous content; if that
                // step fails, Load sees the main file missing and restores it.
                File.Move(myFilePath, myBakPath);
            }

            // copy .new to main
            File.Move(myNewPath, myFilePath);


            // if backup exists then drop it
            if (File.Exists(myBakPath))
                File.Delete(myBakPath);
        }

        // Deletes all files (e.g. resetting to default setting)
        public void Drop()
        {
            // Removes the temporary, backup and main files, skipping any that do not exist.
            if (File.Exists(myNewPath))
                File.Delete(myNewPath);
            if (File.Exists(myBakPath))
                File.Delete(myBakPath);
            if (File.Exists(myFilePath))
                File.Delete(myFilePath);
        }

        void initFilePaths(string folder, string fName, string bakExt, string newExt)
        {
            myFilePath = Path.Combine(folder, fName);
            myBakPath = Path.Combine(folder, fName + "." + bakExt);
            myNewPath = Path.Combine(folder, fName + "." + newExt);
        }

        // =================================================================================
        // STATICS
        // =================================================================================

        [SC.ParametersChecked]
        public static string Load(string fName, string bakExt, string newExt, string folder)
        {
            // Each static helper builds a temporary instance and discards it after one operation.
            TextConfigRW rw = new TextConfigRW(fName, bakExt, newExt, folder);
            return rw.Load();
        }

        [SC.ParametersChecked]
        public static string Load(string fName, string bakExt, string newExt)
        {
            TextConfigRW rw = new TextConfigRW(fName, bakExt, newExt);
            return rw.Load();
        }

        [SC.ParametersChecked]
        public static string Load(string fName)
        {
            TextConfigRW rw = new TextConfigRW(fName);
            return rw.Load();
        }

        [SC.ParametersChecked]
        public static void Save(string content, string fName, string bakExt, string newExt, string folder)
        {
            TextConfigRW rw = new TextConfigRW(fName, bakExt, newExt, folder);
            rw.Save(content);
        }

        [SC.ParametersChecked]
        public static void Save(string content, string fName, string bakExt, string newExt)
        {
            TextConfigRW rw = new TextConfigRW(fName, bakExt, newExt);
            rw.Save(content);
        }

        [SC.ParametersChecked]
        public static void Save(string content, string fName)
        {
            TextConfigRW rw = new TextConfigRW(fName);
            rw.Save(content);
        }

        [SC.ParametersChecked]
        public static void Drop(string fName, string bakExt, string newExt, string folder)
        {
            TextConfigRW rw = new TextConfigRW(fName, bakExt, newExt, folder);
            rw.Drop();
        }

        [SC.ParametersChecked]
        public static void Drop(string fName, string bakExt, string newExt)
        {
            TextConfigRW rw = new TextConfigRW(fName, bakExt, newExt);
            rw.Drop();
        }

        [SC.ParametersChecked]
        public static void Drop(string fName)
        {
            TextConfigRW rw = new TextConfigRW(fName);
            rw.Drop();
        }
    }
}
