/*
 * Keeps one shared set of named time templates and a separate set of transient templates named by
 * fresh GUIDs, and looks up a template's entry for a given aggregation. Persistent templates are
 * read from an XML file, first from the user's application-data folder and then from the
 * executable's folder. Edits happen on clones in a dialog and are swapped in only on OK. Change
 * events then fire and, once a file name is known, the set is written back to the user folder.
 * Failed lookups are recorded so callers can later collect and clear the missing names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Linq;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
    public class TimeTemplatesManager
    {
        public delegate void TimeTemplateChangedDelegate(string templateName);
        public event TimeTemplateChangedDelegate TimeTemplateChanged;

        public delegate void TimeTemplatesChangedDelegate(string[] changedTemplatesNames);
        public event TimeTemplatesChangedDelegate TimeTemplatesChanged;

        /// <summary>
        /// Persistent templates. The dialog replaces this reference outright, so a reference taken
        /// earlier keeps pointing at the old collection.
        /// </summary>
        private TimeTemplatesCollection myTimeTemplates = new TimeTemplatesCollection();
        /// <summary>
        /// Transient templates are never written to disk and are reached only through the GUID name
        /// handed out on creation.
        /// </summary>
        private TimeTemplatesCollection myTransientTimeTemplates = new TimeTemplatesCollection();
        /// <summary>
        /// Names that were asked for but not found, stored without duplicates until
        /// GetMissingTemplatesNames drains them.
        /// </summary>
        private ArrayList myMissingTemplates = new ArrayList();

        /// <summary>
        /// Set by LoadTemplatesDataWithFallback. While it is null, the dialog applies edits but
        /// does not save them.
        /// </summary>
        private string myFileName;

        #region Singleton

        private static TimeTemplatesManager ourManager = null;
        /// <summary>
        /// Created on first access. Every caller shares this one instance and its collections.
        /// </summary>
        public static TimeTemplatesManager Instance
        {
            get
            {
                if (ourManager == null)
                {
                    ourManager = new TimeTemplatesManager();
                }
                return ourManager;
            }
        }

        #endregion

        #region Templates Access

        /// <summary>
        /// Persistent templates are searched before transient ones, so a name present in both
        /// resolves to the persistent one. A null or blank name returns null without being recorded
        /// as missing. A template that is found but has no entry for the aggregation also returns
        /// null, yet its name is not recorded.
        /// </summary>
        public TimeTemplateEntry GetEntryForTemplate(string templateName, Aggregation ag)
        {
            if (templateName == null || templateName.Trim().Length == 0) { return null; }

            foreach (TimeTemplate tt in myTimeTemplates)
            {
                if (tt.Name == templateName)
                {
                    return tt.GetEntryForAggregation(ag);
                }

            }
            foreach (TimeTemplate tt in myTransientTimeTemplates)
            {
                if (tt.Name == templateName)
                {
                    return tt.GetEntryForAggregation(ag);
                }
            }

            if (!myMissingTemplates.Contains(templateName))
            {
                myMissingTemplates.Add(templateName);
            }

            return null;
        }

        public string[] GetTemplatesNames()
        {
            ArrayList namesList = new ArrayList();
            foreach (TimeTemplate tt in myTimeTemplates)
            {
                namesList.Add(tt.Name);
            }
            return (string[])namesList.ToArray(typeof(string));
        }

        /// <summary>
        /// Draining read: a second call returns an empty array until new lookups fail.
        /// </summary>
        public string[] GetMissingTemplatesNames()
        {
            string[] namesList = (string[])myMissingTemplates.ToArray(typeof(string));
            myMissingTemplates.Clear();
            return namesList;
        }

        /// <summary>
        /// Wraps a single entry in a template with a GUID name. The caller must keep the returned
        /// name to look the template up or remove it later.
        /// </summary>
        public string AddTransientTimeTemplate(TimeTemplateEntry entry)
        {
            string newName = Guid.NewGuid().ToString();
            TimeTemplate tt = new TimeTemplate(newName);
            tt.Entries.Add(entry);
            myTransientTimeTemplates.Add(tt);

            return newName;
        }

        /// <summary>
        /// Removing inside the foreach does not disturb enumeration, because the method returns
        /// straight after the first match.
        /// </summary>
        public bool RemoveTransientTimeTemplate(string templateName)
        {
            foreach (TimeTemplate tt in myTransientTimeTemplates)
            {
                if (tt.Name == templateName)
                {
                    myTransientTimeTemplates.Remove(tt);
                    return true;
                } 
            } 
            return false;
        }

        public bool IsTemplateTransient(string templateName)
        {
            foreach (TimeTemplate tt in myTransientTimeTemplates)
            {
                if (tt.Name == templateName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Persistent templates compare by name only. Transient ones compare by their entries for
        /// the aggregation, so two transient templates with different GUIDs but equal entries are
        /// equal. A transient and a persistent name are never equal.
        /// </summary>
        public bool AreTemplatesEqual(string templateName1, string templateName2, Aggregation ag)
        {
            if (templateName1 == null && templateName2 == null) { return true; }
            if (templateName1 == null || templateName2 == null) { return false; }
            if (IsTemplateTransient(templateName1) != IsTemplateTransient(templateName2)) { return false; }

            if (!IsTemplateTransient(templateName1))
            {
                return templateName1 == templateName2;
            }
            else
            {
                TimeTemplateEntry tt1 = GetEntryForTemplate(templateName1, ag);
                TimeTemplateEntry tt2 = GetEntryForTemplate(templateName2, ag);
                // Both entries missing counts as equal; if only the first is missing, the result
                // is false.
                if (tt1 == null) { return tt2 == null; }
                return tt1.IsEqual(tt2);
            }
        }

        /// <summary>
        /// Mirrors the split in AreTemplatesEqual: the name's hash for persistent templates, the
        /// entry's ToString hash for transient ones. A null name or a missing entry gives 0.
        /// </summary>
        public int GetTemplateHashCode(string templateName, Aggregation ag)
        {
            if (templateName == null) { return 0; };
            if (!IsTemplateTransient(templateName))
            {
                return templateName.GetHashCode();
            }
            else
            {
                TimeTemplateEntry tt = GetEntryForTemplate(templateName, ag);
                if (tt == null) { return 0; }
                return tt.ToString().GetHashCode();
            }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Setting Xml replaces the persistent collection's content before validity is checked.
        /// File read errors propagate to the caller.
        /// </summary>
        public bool LoadTemplatesData(string fileName)
        {
            myTimeTemplates.Xml = File.ReadAllText(fileName);
            return myTimeTemplates.IsInValidState;
        }

        public void SaveTemplatesData(string fileName)
        {
            // The directory is created first because XmlDocument.Save cannot write into a folder
            // that does not exist. Round-tripping through XmlDocument also rejects malformed XML
            // before anything is written.
            DirectoryInfo info = new DirectoryInfo(Path.GetDirectoryName(fileName));
            if (!info.Exists) { info.Create(); }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(myTimeTemplates.Xml);
            xmlDoc.Save(fileName);
        }

        /// <summary>
        /// The user copy wins only if it exists and loads into a valid state. Otherwise the copy
        /// beside the executable is loaded, and its validity is not checked. If neither exists, the
        /// collection is left unchanged.
        /// </summary>
        public void LoadTemplatesDataWithFallback(string fileName)
        {
            myFileName = fileName;

            FileInfo userFile = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"DalleZo Workstation Data\" + fileName));
            FileInfo appFile = new FileInfo(Path.Combine(new FileInfo(Application.ExecutablePath).DirectoryName, fileName));

            if (userFile.Exists && LoadTemplatesData(userFile.FullName))
            {
                return;
            }
            else if (appFile.Exists)
            {
                LoadTemplatesData(appFile.FullName);
            }
        }

        #endregion

        #region New Templates Dialog

        /// <summary>
        /// The dialog edits clones, so Cancel or closing the dialog leaves the live templates and
        /// their objects untouched.
        /// </summary>
        public void InvokeTemplatesDialog(IWin32Window parent)
        {
            bool saveTemplates = false;

            TimeTemplatesCollection newTemplatesCollection = new TimeTemplatesCollection();
            foreach (TimeTemplate tt in myTimeTemplates)
            {
                newTemplatesCollection.Add(tt.Clone());
            }

            using (TimeTemplatesDialog dialog = new TimeTemplatesDialog(newTemplatesCollection))
            {
                if (dialog.ShowDialog(parent) != DialogResult.OK)
                {
                    return;
                }
            }

            // After this swap, myTimeTemplates holds the edited set and newTemplatesCollection
            // holds the previous one.
            TimeTemplatesCollection oldTemplatesCollection = newTemplatesCollection; 
            newTemplatesCollection = myTimeTemplates;
            myTimeTemplates = oldTemplatesCollection;

            ArrayList changedTemplatesNames = new ArrayList();

            // Here "changed" actually means an equal previous template was found. An edited or
            // newly added template with no equal in the previous set raises TimeTemplateChanged
            // and is listed.
            foreach (TimeTemplate tt in myTimeTemplates)
            {
                bool changed = false;
                foreach (TimeTemplate ttNew in newTemplatesCollection)
                {
                    if (tt.IsEqual(ttNew))
                    {
                        changed = true;
                        break;
                    }
                }
                if (!changed)
                {
                    saveTemplates = true;
                    NotifyTemplateChanged(tt);
                    changedTemplatesNames.Add(tt.Name);
                }
            }

            // GetTemplatesNames now reads the edited set, so this loop picks out previous
            // templates whose names no longer exist, such as deleted ones. These go into the bulk
            // event only, with no single-template event.
            ArrayList oldTemplatesNamesList = new ArrayList(GetTemplatesNames());
            foreach (TimeTemplate ttNew in newTemplatesCollection)
            {
                if (!oldTemplatesNamesList.Contains(ttNew.Name))
                {
                    changedTemplatesNames.Add(ttNew.Name);
                    saveTemplates = true;
                }
            }

            // Listeners receive the bulk event before the file is written. Nothing is saved when
            // no difference was found.
            if (saveTemplates)
            {
                if (TimeTemplatesChanged != null)
                {
                    TimeTemplatesChanged((string[])changedTemplatesNames.ToArray(typeof(string)));
                }
                if (myFileName != null)
                {
                    FileInfo userFile = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"DalleZo Workstation Data\" + myFileName));
                    SaveTemplatesData(userFile.FullName);
                }
            } 
        }

        /// <summary>
        /// Raises the single-template event by name. It is skipped when no handler is attached.
        /// </summary>
        private void NotifyTemplateChanged(TimeTemplate template)
        {
            if (TimeTemplateChanged != null)
            {
                TimeTemplateChanged(template.Name);
            }
        }

        #endregion

        #region Copying, Import and Export

        /// <summary>
        /// Yields persistent templates only, never transient ones, and reads the collection as
        /// enumeration proceeds instead of copying it.
        /// </summary>
        public IEnumerable<TimeTemplate> TimeTemplates
        {
            get
            {
                foreach (TimeTemplate tt in myTimeTemplates)
                {
                    yield return tt;
                }
            }
        }

        public void Import(String xml, TimeTemplateResolverDelegate conflictResolver)
        {
            // Parses the XML into a standalone collection, then merges it through the overload
            // below.
            TimeTemplatesCollection incomingTimeTemplates = new TimeTemplatesCollection(xml);
            Import(incomingTimeTemplates, conflictResolver);
        }

        /// <summary>
        /// ToDictionary throws if either collection holds two templates with the same name. The
        /// local snapshot is taken before any changes, so later incoming templates are checked only
        /// against the original names. Cancel stops at once but keeps earlier additions. AddRenamed
        /// adds the incoming object as it is after the resolver returns. A solution not listed in
        /// the switch skips that template. No change events are raised and nothing is saved.
        /// </summary>
        public void Import(TimeTemplatesCollection timeTemplates, TimeTemplateResolverDelegate conflictResolver)
        {
            Dictionary<string, TimeTemplate> localTimeTemplates = Enumerable.ToDictionary(myTimeTemplates.OfType<TimeTemplate>(), es => es.Name);
            Dictionary<string, TimeTemplate> incomingTimeTemplates = Enumerable.ToDictionary(timeTemplates.OfType<TimeTemplate>(), tt => tt.Name);

            foreach (KeyValuePair<string, TimeTemplate> incomingNameTimeTemplatesPair in incomingTimeTemplates)
            {
                if (localTimeTemplates.ContainsKey(incomingNameTimeTemplatesPair.Key))
                {
                    TimeTemplatesConflictSolution solution = conflictResolver(localTimeTemplates[incomingNameTimeTemplatesPair.Key], incomingNameTimeTemplatesPair.Value);

                    switch (solution)
                    {
                        case TimeTemplatesConflictSolution.Discard: continue;
                        case TimeTemplatesConflictSolution.Cancel: return;
                        case TimeTemplatesConflictSolution.AddRenamed: myTimeTemplates.Add(incomingNameTimeTemplatesPair.Value); continue;
                        case TimeTemplatesConflictSolution.Overwrite:
                            myTimeTemplates.Remove(localTimeTemplates[incomingNameTimeTemplatesPair.Key]);
                            myTimeTemplates.Add(incomingNameTimeTemplatesPair.Value);
                            continue;
                    }
                }
                else
                {
                    myTimeTemplates.Add(incomingNameTimeTemplatesPair.Value);
                }
            }
        }

        #endregion
    }
}
