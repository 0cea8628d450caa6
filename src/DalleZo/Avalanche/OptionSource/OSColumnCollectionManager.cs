using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using System.IO;
using DalleZo.Utility.Serialization;
using DalleZo.Utility;

namespace DalleZo.Avalanche.OptionSource {

	/// <summary>
	/// This class is the managing unit for OptionSource columns.
	/// It maintains a collection of different OSColumnCollections (accessed by name)
	/// and the default column name.
	/// It also handles the loading from/saving to he disk, and notifications for changes.
	/// Noter: This class is implemeted as singleton.
	/// </summary>
	public class OSColumnCollectionManager : DictionaryBase, IDisposable {
		/// <summary>
		/// Stays null until the constructor runs LoadOptions, so Contains must not be reached with
		/// it before then.
		/// </summary>
		private string myDefaultColumnSetName = null;
		private IFormatter myFormatter = new HierarchicalXmlFormatter();

		/// <summary>
		/// Default constructor - auto loads collections & options.
		/// </summary>
		public OSColumnCollectionManager() {
			// The directory must exist before LoadCollections scans it.
			createColumnsDir();
			// Saved sets are read first, so a saved set under a built-in name wins and the
			// built-in add below returns false without overwriting it.
			LoadCollections();
			// Each built-in set that is missing is added and also written to disk, so the
			// directory holds a file for it after the first run.
			AddNewColumnSet(OSColumnCollectionFactory.CreateDefaultCollection());
			AddNewColumnSet(OSColumnCollectionFactory.CreateLegacyCollection());
			AddNewColumnSet(OSColumnCollectionFactory.CreateSummaryCollection());
			// Options load after the built-ins so that the check below can see every set the
			// stored name may refer to.
			LoadOptions();
			// A stored name that no longer matches any set falls back to the "Default Columns"
			// set.
			if (!Contains(DefaultColumnSetName)) {
				myDefaultColumnSetName = OSColumnCollectionFactory.CreateDefaultCollection().Name;
			}
		}

		/// <summary>
		/// Dispose function - to implement IDisposable
		/// </summary>
		public void Dispose() 
		{
			// Nothing to do!
		}

		/// <summary>
		/// Get the directory to save/load columns from.
		/// OSColumnSets are saved in a directory under the user's
		/// application data directory.
		/// </summary>
		private string ColumnsDirectory {
			get {
				string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				string fsWorkstationDataDir =
                    Path.Combine(appDataDir, "DalleZo Workstation Data");
				return Path.Combine(fsWorkstationDataDir, "Columns");
			}
		}

		/// <summary>
		/// Get the OSColumns files extension.
		/// </summary>
		private string ColumnsExtension {
			get {
				return "oscol2";
			}
		}

		/// <summary>
		/// Get the path for the options file.
		/// </summary>
		private string OptionsFileName {
			get {
				return Path.Combine(ColumnsDirectory, "OSColumnOptions.opt");
			}
		}

		/// <summary>
		/// Get a column set name from the given columns file name.
		/// </summary>
		/// <param name="columnsFileName">Name of the columns file.</param>
		/// <returns>The corresponding column set name.</returns>
		private string getColumnSetName(string columnsFileName) {
			return Path.GetFileNameWithoutExtension(columnsFileName);
		}

		/// <summary>
		/// Get the full path for the savefile for the given columns name.
		/// </summary>
		/// <param name="columnsName">Name of the columns set.</param>
		/// <returns>File name for the requested columns.</returns>
		private string getColumnSetFileName(string columnsName) {
			// The set name is used as the file name as is, so "My Set" maps to "My Set.oscol2" in
			// the columns directory.
			string columnsFileName = columnsName+"."+ColumnsExtension;
			return Path.Combine(ColumnsDirectory, columnsFileName);
		}

		/// <summary>
		/// Make sure the columns directory exists (create it if it doesn't)
		/// </summary>
		private void createColumnsDir() {
			if (!Directory.Exists(ColumnsDirectory)) {
				Directory.CreateDirectory(ColumnsDirectory);
			}
		}

		/// <summary>
		/// Load all saved column sets from the disk.
		/// </summary>
		/// <returns>
		/// Number of column sets that were loaded (protects against some folder error).
		/// </returns>
		public int LoadCollections() 
		{
			// Files that load as something other than OSColumnCollection are skipped and not
			// counted.
			INamedLoadSave[] ccs = LoadSaveSerializer.LoadNamedFromDirectory(myFormatter, ColumnsDirectory, ColumnsExtension, Assembly.GetAssembly(typeof(OSColumnCollection)));
			int cnt = 0;
			foreach (INamedLoadSave ci in ccs) 
			{
				OSColumnCollection cc = ci as OSColumnCollection;
				if (cc != null) 
				{
					// Dictionary.Add throws if two files give the same name with the same case,
					// which aborts the constructor.
					Dictionary.Add(cc.Name, cc);
					cnt++;
				}
			}
			return cnt;
		}

		/// <summary>
		/// Save a specific column set.
		/// </summary>
		/// <param name="cc">The column set to save.</param>
		/// <returns>true - if succeeded, false otherwise</returns>
		public bool SaveCollection(OSColumnCollection cc)
		{
			return LoadSaveSerializer.SaveNamedToFile(myFormatter, ColumnsDirectory, ColumnsExtension, cc);
		}

		/// <summary>
		/// Load global options from the disk.
		/// </summary>
		/// <returns>true - if succeeded, false otherwise.</returns>
		public bool LoadOptions() {
			createColumnsDir();
			// "Futures" is kept whenever the options file is missing or unreadable; any failure
			// returns false.
			myDefaultColumnSetName = "Futures";
			try {
				if (!File.Exists(OptionsFileName)) {
					return false;
				} 
				// The stream is not closed when Deserialize throws, since the catch swallows the
				// exception.
				Stream s = new FileStream(OptionsFileName, FileMode.Open);
				// The options file holds a single serialized string, the default set name.
				string osd = (string)myFormatter.Deserialize(s);
				s.Close(); s = null;
				myDefaultColumnSetName = osd;
				return true;
			} catch {}
			return false;
		}

		/// <summary>
		/// Save global options to the disk.
		/// </summary>
		/// <returns>true - if succesful, false otherwise</returns>
		public bool SaveOptions() {
			try {
				// FileMode.Create truncates an existing file, so a failed write can leave the
				// options file empty.
				Stream s = new FileStream(OptionsFileName, FileMode.Create);
				string osd = myDefaultColumnSetName;
				myFormatter.Serialize(s, osd);
				s.Close();
				return true;
			} catch {}
			return false;
		}

		/// <summary>
		/// Save/Load the user selected default column set name.
		/// </summary>
		public string DefaultColumnSetName {
			get {
				return myDefaultColumnSetName;
			}
			// Every assignment writes the options file at once, and the value is not checked
			// against the known sets.
			set {
				myDefaultColumnSetName = value;
				SaveOptions();
			}
		}

		/// <summary>
		/// Get the default column set (based on the default name).
		/// </summary>
		public OSColumnCollection DefaultColumns {
			get {
				// Contains ignores case but the indexer does not, so a name matching only in case
				// returns null here.
				if (Contains(DefaultColumnSetName)) {
					return this[myDefaultColumnSetName];
				} 
				// Falls back to the built-in "Default Columns" set, as the constructor does.
				return this[OSColumnCollectionFactory.CreateDefaultCollection().Name];
			}
		}

		/// <summary>
		/// Add a new column set to the manager.
		/// In order to make sure this function succedes,
		/// it is recommended to test validity of names (see IsValidColumnSetName) before.
		/// </summary>
		/// <param name="columnsName">A name for the new column set.</param>
		/// <param name="columns">The new column set.</param>
		/// <returns>False whether a name is already taken, true otherwise.</returns>
		public bool AddNewColumnSet(string columnsName, OSColumnCollection columns) {
			// The name check ignores case, so "default columns" is refused while "Default Columns"
			// exists.
			if (Contains(columnsName)) {
				return false;
			} 
			// The set is added under the given name, and its Name is then overwritten to match, so
			// key and Name stay equal.
			Dictionary.Add(columnsName, columns);
			columns.Name = columnsName;
			SaveCollection(columns);
			return true;
		}

		/// <summary>
		/// Overloaded function for the AddNewColumnSet function.
		/// </summary>
		/// <param name="columns">The new column set to add.</param>
		/// <returns>False whether a name is already taken, true otherwise.</returns>
		public bool AddNewColumnSet(OSColumnCollection columns) {
			return AddNewColumnSet(columns.Name, columns);
		}

		/// <summary>
		/// Update an existing columns set.
		/// </summary>
		/// <param name="columnsName">Name of the column set to update.</param>
		/// <param name="columns">The new columns set to place in its place.</param>
		/// <returns>False if not found.</returns>
		public bool UpdateColumns(string columnsName, OSColumnCollection columns) {
			if (!Contains(columnsName)) {
				return false;
			} 
			// The indexer adds the name as a new key if only its case differs from the stored key.
			this[columnsName] = columns;
			columns.Name = columnsName;
			SaveCollection(columns);
			OnColumnsUpdated(new UpdatedArgs(columnsName));
			return true;
		}

		/// <summary>
		/// Delete a column set from the collection and the disk.
		/// </summary>
		/// <param name="columnsName">Name of the columns set to delete.</param>
		/// <returns>False if not found, true otherwise.</returns>
		public bool DeleteColumnSet(string columnsName) {
			if (!Contains(columnsName)) {
				return false;
			}
			Dictionary.Remove(columnsName);
			// The file path comes from the given name, so a name that differs in case from the
			// stored key still removes that key only if the case matches exactly.
			File.Delete(getColumnSetFileName(columnsName));

			// Listeners are notified after the set is gone from both memory and disk.
			OnColumnsDeleted(new DeletedArgs(columnsName));
			return true;
		}

		/// <summary>
		/// Set a specific column set for all tab pages.
		/// </summary>
		/// <param name="columnsName">Name of the columns to set across all pages.</param>
		/// <returns>false if name is not found</returns>
		public bool ApplyColumnsToAll(string columnsName) {
			if (!Contains(columnsName)) {
				return false;
			}
			OnColumnsApplyToAll(new ApplyToAllArgs(columnsName));
			return true;
		}

		/// <summary>
		/// Check if a columns set with the given name exists in the collection.
		/// </summary>
		/// <param name="name">Name of the columns set.</param>
		/// <returns></returns>
		public bool Contains(string name) {
			foreach (string n in Dictionary.Keys) {
				// Comparison ignores case; a null name throws here.
				if (n.ToUpper() == name.ToUpper()) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Get/Set an OSColumnSet according to its name.
		/// </summary>
		public OSColumnCollection this[string name] {
			get {
				return (OSColumnCollection)Dictionary[name];
			}
			set {
				Dictionary[name] = value;
			}
		}

		/// <summary>
		/// Get all the column set names in the manager.
		/// </summary>
		/// <returns>A string array with all the column set names.</returns>
		public string[] GetAllColumnSetNames() {
			string[] namesArr = new string[Dictionary.Count];
			Dictionary.Keys.CopyTo(namesArr, 0);
			return namesArr;
		}

		/// <summary>
		/// Get all the column sets in the manger.
		/// </summary>
		/// <returns></returns>
		public OSColumnCollection[] GetAllColumnSets() {
			OSColumnCollection[] anyArr = new OSColumnCollection[Dictionary.Count];
			Dictionary.Values.CopyTo(anyArr, 0);
			return anyArr;
		}

		/// <summary>
		/// Search the manager for a column collection which is equal
		/// (in content, not the instance) to a given columns collection.
		/// </summary>
		/// <param name="columns">The collection to search for whoese content.</param>
		/// <returns>An existing and equal column set, if it exists, null otherwise.</returns>
		public OSColumnCollection GetMatchingColumnSet(OSColumnCollection columns) {
			foreach (object o in Dictionary.Values) {
				OSColumnCollection cc = o as OSColumnCollection;
				if (cc != null) {
					if (cc.IsEqualContent(columns)) {
						return cc;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Get the name of an existing matching column set
		/// (the resulting of a call to the function above).
		/// </summary>
		/// <param name="columns">The column collection to search.</param>
		/// <returns></returns>
		public string GetMatchingColumnSetName(OSColumnCollection columns) {
			OSColumnCollection cc = GetMatchingColumnSet(columns);
			if (cc != null) {
				return cc.Name;
			} 
			// An empty string, not null, means no set with equal content exists.
			return "";
		}
		
		/// <summary>
		/// Notification info for a columns updated event.
		/// </summary>
		public class UpdatedArgs: EventArgs {
			public string ColumnsName;

			public UpdatedArgs(string columnsName) {
				ColumnsName = columnsName;
			}
		}
		
		/// <summary>
		/// Record of the event handler function for columns updated event.
		/// </summary>
		public delegate void UpdatedEventHandler(object sender, UpdatedArgs args);
		
		/// <summary>
		/// Event for notification of columns updates.
		/// </summary>
		public event UpdatedEventHandler ColumnsUpdated;

		/// <summary>
		/// Function for raising the columns updated event notification.
		/// </summary>
		/// <param name="args"></param>
		protected void OnColumnsUpdated(UpdatedArgs args) {
			if (ColumnsUpdated != null) {
				ColumnsUpdated(this, args);
			}
		}

		/// <summary>
		/// Notification info for a column deleted event.
		/// </summary>
		public class DeletedArgs: EventArgs {
			public string ColumnsName;

			public DeletedArgs(string columnsName) {
				ColumnsName = columnsName;
			}
		}

		/// <summary>
		/// Record of the event handler function for a deleted column.
		/// </summary>
		public delegate void DeletedEventHandler(object sender, DeletedArgs args);

		/// <summary>
		/// Event for notification of a deleted column collection.
		/// </summary>
		public event DeletedEventHandler ColumnsDeleted;

		/// <summary>
		/// Function for raising the columns deleted notification.
		/// </summary>
		/// <param name="args"></param>
		protected void OnColumnsDeleted(DeletedArgs args) {
			if (ColumnsDeleted != null) {
				ColumnsDeleted(this, args);
			}
		}

		/// <summary>
		/// Notification info for the columns sets apply to all event.
		/// </summary>
		public class ApplyToAllArgs: EventArgs {
			public string ColumnsName;

			public ApplyToAllArgs(string columnsName) {
				ColumnsName = columnsName;
			}
		}

		/// <summary>
		/// Record of event handler function for the columns set apply to all event.
		/// </summary>
		public delegate void ApplyToAllEventHandler(object sender, ApplyToAllArgs args);

		/// <summary>
		/// THe event for notification of the columns apply to all event.
		/// </summary>
		public event ApplyToAllEventHandler ColumnsApply;

		/// <summary>
		/// A function to raise the columns set apply to all event.
		/// </summary>
		/// <param name="args"></param>
		protected void OnColumnsApplyToAll(ApplyToAllArgs args) {
			if (ColumnsApply != null) {
				ColumnsApply(this, args);
			}
		}

		
		private static OSColumnCollectionManager ourInstance = null;
		private static int ourUseCnt;
		
		/// <summary>
		/// Getter for the instance
		/// </summary>
		/// <returns></returns>
		public static OSColumnCollectionManager GetInstance() {
			// Every call must be paired with ReleaseInstance; the count is not thread safe.
			ourUseCnt++;
			if (ourInstance == null) {
				ourInstance = new OSColumnCollectionManager();
			} 
			return ourInstance;
		}
		
		/// <summary>
		/// Should be called to release all resources before destruction.
		/// </summary>
		public static void ReleaseInstance() {
			// Once the count reaches zero the instance is dropped and the next GetInstance builds
			// a new one, reloading from disk.
			if (--ourUseCnt == 0) {
				ourInstance.Dispose();
				ourInstance = null;
			}
		}
	}
}
