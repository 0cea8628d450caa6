namespace DalleZo.Avalanche.QuotesPlugIn
{
	using System;
	using System.Collections;
	using System.Windows.Forms;
	using System.IO;
	using System.Runtime.Serialization;
	using System.Collections.Generic;

	using DalleZo.Utility;
	using DalleZo.Utility.Serialization;

	/// <summary>This manager handles all aspects of the different column set stuff
	/// for each loaded quotes pane.  All quotes panes share one manager and
	/// use it to automatically synchronize column sets and load/save/update as
	/// needed.
	/// </summary>
	public class QColumnCollectionManager : DictionaryBase, System.IDisposable
	{
		/// <summary>
		/// One instance is shared by every caller of GetInstance; ourUseCnt counts callers so
		/// ReleaseInstance only drops it when the last one lets go.
		/// </summary>
		private static QColumnCollectionManager ourInstance = null;
		private static int ourUseCnt = 0;
		private string myDefaultColumnSetName = null;
		/// <summary>
		/// The same formatter reads and writes both the .qcol files and the options file, so both
		/// must stay in the format it produces.
		/// </summary>
		private IFormatter myFormatter = new HierarchicalXmlFormatter();

		/// <summary> return a default instance of this column collection. 
		///  Create it by reading all known files in the columns directory.
		///	 sets up the factory default column sets.
		/// </summary>
		public QColumnCollectionManager()
		{
			// The directory must exist before RenameCollections and LoadCollections list its
			// files, or Directory.GetFiles would throw on a first run.
			createColumnsDir();

			//	load any available files of the columns directory
			RenameCollections();	// if there are any old names,adjust them to the new
			// Renaming runs first so a file with an old name is loaded under its new name and the
			// built-in set added below finds it already present.
			LoadCollections();

			// always re-generate accepted column collections - no harm done
			AddNewColumnSet(QColumnCollectionFactory.CreateFuturesCollection());
			// AddNewColumnSet refuses a name already loaded, so a built-in set the user has edited
			// and saved keeps the user's columns; only a missing one is recreated and written to
			// disk.
			AddNewColumnSet(QColumnCollectionFactory.CreateFutures2Collection());
			AddNewColumnSet(QColumnCollectionFactory.CreateOptionsCollection());
			AddNewColumnSet(QColumnCollectionFactory.CreateForexCollection());
			AddNewColumnSet(QColumnCollectionFactory.CreatePlattsCollection());
			AddNewColumnSet(QColumnCollectionFactory.CreateIndexCollection());

			//	load the default set name from the config file, if it exists
			LoadOptions();

			// if the default column set name is not a currently loaded set,
			// fall back to the name of the standard futures set
			if (!Contains(DefaultColumnSetName))
			{
				// LoadOptions falls back to "Futures", which no built-in set is named, so this
				// replaces any name that is not loaded with "Futures Instrument".
				myDefaultColumnSetName = QColumnCollectionFactory.CreateFuturesCollection().Name;
			}
		}

		#region IDisposable Members
		/// <summary>
		/// Nothing is held open between calls, so there is nothing to release here.
		/// </summary>
		public void Dispose()
		{}
		#endregion
		#region File Operations stuff
		/// <summary> define a path to the global ColumnsDirectory as the last part
		/// of the current application data path
		/// </summary>
		private string ColumnsDirectory
		{
			get
			{
				string appdata = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
				string path = Path.Combine(appdata, "DalleZo Workstation Data");
				return Path.Combine(path, "Columns");
			}
		}

		/// <summary>define the file extension of the column set configuration files
		/// </summary>
		private string ColumnsExtension
		{
			get
			{return "qcol";}
		}

		/// <summary>define a path name to contain configuration options set using 'options'
		/// dialog item.  Currently only sets the name of the default column collections
		/// </summary>
		private string OptionsFileName
		{
			get
			{return Path.Combine(this.ColumnsDirectory, "ColumnOptions.opt");}
		}

		/// <summary> based on a column collection on-disk expression, return the representational form.
		/// </summary>
		private string getColumnSetName(string columnsFileName)
		{
			return Path.GetFileNameWithoutExtension(columnsFileName);
		}
		/// <summary> based on a columns representation name, return a on-disk filepath to the 
		/// associated column set
		/// </summary>
		private string getColumnSetFileName(string columnsName)
		{
			string baseName = columnsName + "." + this.ColumnsExtension;
			return Path.Combine(this.ColumnsDirectory, baseName);

		}
		/// <summary> if the columns directory is not found on disk, make one
		/// </summary>
		private void createColumnsDir()
		{
			if (!Directory.Exists(this.ColumnsDirectory))
			{
				Directory.CreateDirectory(this.ColumnsDirectory);
			}
		}
		/// <summary> Rename configuration files that still carry an old column set
		/// name to the current name
		/// </summary>
		public void RenameCollections()
		{
			string[] files = Directory.GetFiles(ColumnsDirectory, "*." + ColumnsExtension);
			foreach (string file in files)
			{
				string name = Path.GetFileNameWithoutExtension(file);
				string newName = QColumnCollectionFactory.ChangedName(name);
				if (newName != null)
				{
					// A file already carrying the new name is kept, and the old-named file is left
					// in place. A name that differs only in case is the same file on Windows, which
					// File.Move renames.
					string newFile = ColumnsDirectory + @"\" + newName + "." + ColumnsExtension;
					try { File.Move(file, newFile); }
					catch (IOException) { }
				}
			}
		}
		/// <summary> Load all configuration files which will prepare this instance of
		/// columnset manager
		/// </summary>
		public int LoadCollections()
		{
			//	load the existing collections' names
			INamedLoadSave[] objects = LoadSaveSerializer.LoadNamedFromDirectory(myFormatter,
				ColumnsDirectory, ColumnsExtension);

			int cnt = 0;
			//	make sure we've found some column collections, and that they're of the right
 			//	type and put them into our dictionary
			foreach (INamedLoadSave cc in objects)
			{
				// Objects of another type found in the directory are skipped rather than failing
				// the load.
				if ((cc as QColumnCollection) == null)
					continue;
				// Dictionary.Add throws on a duplicate key, so this must run on an empty
				// dictionary; calling it a second time fails on the first name already loaded.
				Dictionary.Add(cc.Name, cc);
				cnt += 1;
			}
			return cnt;
		}
		/// <summary> Save the column set to disk as a configuration file with the associated
		/// name along with the generic column set extension - .qcol
		/// </summary>
		public bool SaveCollection(QColumnCollection cc)
		{
			return LoadSaveSerializer.SaveNamedToFile(myFormatter, ColumnsDirectory, ColumnsExtension, cc);
		}

		/// <summary> Load configruation options that are saved in the configuration directory
		/// if such a file exists.  Returns true if the pick was succesful.
		/// </summary>
		public bool LoadOptions()
		{
			this.createColumnsDir();
			// Set before any return so a missing or unreadable options file still leaves a
			// non-null name for Contains in the constructor.
			myDefaultColumnSetName = "Futures";
			try
			{
				if (!File.Exists(this.OptionsFileName))
					return false;
				// On a failed Deserialize the catch returns without closing this stream, which
				// keeps the file open.
				Stream s = new FileStream(this.OptionsFileName, FileMode.Open);
				string name = (string) myFormatter.Deserialize(s);
				s.Close();
				s = null;
				myDefaultColumnSetName = name;
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary> Save the configuration options to a preset filename.  In this version,
		/// only the default column collection name.  Returns true if the save succeeded.
		/// </summary>
		public bool SaveOptions()
		{
			try
			{
				// FileMode.Create truncates an existing file, so only the latest default name is
				// kept.
				Stream s = new FileStream(this.OptionsFileName, FileMode.Create);
				string str = myDefaultColumnSetName;
				myFormatter.Serialize(s, str);
				s.Close();
				return true;
			}
			catch
			{
				return false;
			}
		}
		#endregion

		#region Column Set cross-reference stuff
		/// <summary> return the defaultname of the column collection we should use for new panes
		/// </summary>
		public string DefaultColumnSetName
		{
			get	{return myDefaultColumnSetName;}
			set
			{
				myDefaultColumnSetName = value;
				// Every assignment is written straight to the options file; a failed save is
				// ignored and the name is still changed in memory.
				SaveOptions();
			}
		}

		/// <summary> return a reference to the designated default column collection.  It is NOT
		/// a copy of the current default columns.  Update values in place to either modify the
		/// column structure or change its name
		/// </summary>
		public QColumnCollection DefaultColumns
		{
			get
			{
				// Contains ignores case but the indexer does not, so a name that differs only in
				// case passes here and then returns null.
				if (Contains(DefaultColumnSetName))
					return this[myDefaultColumnSetName];

				// default to what we can only assume to be available..
				return this[QColumnCollectionFactory.CreateFuturesCollection().Name];
			}
		}

		/// <summary> set a chosen column name to a new set of columns as indicated
		/// by columns.  This can be either an update to an existing collection
		/// or to define a brand new columnset
		/// returns true if the new set was added to current collection
		/// </summary>
		public bool AddNewColumnSet(string columnsName, QColumnCollection columns)
		{
			// The name check ignores case, so "futures instrument" is refused when "Futures
			// Instrument" exists.
			if (Contains(columnsName))
				return false;

			//	set the name for good measure
			Dictionary.Add(columnsName, columns);
			columns.Name = columnsName;

			// save this column collection
			SaveCollection(columns);

			return true;
		}
		/// <summary> as a convenience, add the column definitions with their
		/// own name as the dictionary code
		/// </summary>
		/// <param name="columns"></param>
		public bool AddNewColumnSet(QColumnCollection columns)
		{
			return AddNewColumnSet(columns.Name, columns);
		}

		/// <summary> update an entry in the dictionary of available column collections
		/// to contain the new description and save it in a file
		/// </summary>
		public bool UpdateColumns(string columnsName, QColumnCollection columns)
		{
			// Only existing names can be updated; a new name must go through AddNewColumnSet.
			if (!Contains(columnsName))
				return false;
			//add it; this will clear the old entry object 
			this[columnsName] = columns;
			columns.Name = columnsName;
			SaveCollection(columns);

			// Panes are told after the file is saved, so a handler that reloads from disk sees the
			// new columns.
			OnColumnsUpdated(new UpdatedArgs(columnsName));
			return true;
		}
		/// <summary> remove a column dictionary representation along with the 
		/// corresponding file on disk
		/// </summary>
		/// <param name="columnsName">name of columns to remove</param>
		public bool DeleteColumnSet(string columnsName)
		{
			// The dictionary removal below is exact, so a name that matched here only by case
			// leaves the entry in place while its file is still deleted.
			if (!Contains(columnsName))
				return false;

			// remove it from the current dictionary
			Dictionary.Remove(columnsName);

			// remove it from the file cabinet - you'll never see it!
			File.Delete(getColumnSetFileName(columnsName));

			// Raised after the file is gone so handlers cannot find the deleted set in memory or
			// on disk.
			OnColumnsDeleted(new DeletedArgs(columnsName));
			return true;
		}

		/// <summary> signal the quotes panes to switch over to the indicated column set
		/// </summary>
		public bool ApplyColumnsToAll(string columnsName)
		{
			// The default name is not changed; only panes listening to ColumnsApply switch.
			if (!Contains(columnsName))
				return false;

			// inform the sendin word that these columns are to be used does not
			// do anything about remembering the name..
			OnColumnsApplyToAll(new ApplyToAllArgs(columnsName));
			return true;
		}

		/// <summary> check if the named column set already has a representative
		/// in this manager
		/// </summary>
		public bool Contains(string name)
		{
			// Keys are compared upper-cased, so a null name throws here.
			foreach(String nam in Dictionary.Keys)
				if (nam.ToUpper() == name.ToUpper())
					return true;
			return false;
		}

		/// <summary> an indexer to return the stored column set stored in the dictionary
		/// </summary>
		public QColumnCollection this[string name]
		{
			get
			{
				return (QColumnCollection) Dictionary[name];  
			}
			set
			{
				Dictionary[name] = value;
			}
		}

		/// <summary> get an array of string descriptions of all column sets
		/// available in the manager
		/// </summary>
		public string[] GetAllColumnSetNames()
		{
			// Names come back in the dictionary's own order, not sorted.
			string[] names = new string[Dictionary.Count];
			Dictionary.Keys.CopyTo(names, 0);
			return names;
		}
		/// <summary> get an array of column sets used in this manager
		/// note - this does not make copies, but rather references to the actual
		/// collections
		/// </summary>
		public QColumnCollection[] GetAllColumnSets()
		{
			QColumnCollection[] sets = new QColumnCollection[Dictionary.Count];
			Dictionary.Values.CopyTo(sets, 0);
			return sets;
		}

		/// <summary> check the available list of columns collections to see if we have 
		/// a set which matches this set of columns
		/// </summary>
		public QColumnCollection GetMatchingColumnSet(QColumnCollection columns)
		{
			foreach (object o in Dictionary.Values)
			{
				QColumnCollection s = (o as QColumnCollection);
				if (s == null) continue;
				if (s.IsEqualContent(columns))
					return s;
			}
			return null;
		}

		/// <summary> check the available list of columns collections to see if we have 
		/// a set which matches this set of columns and return its name
		/// </summary>
		public string GetMatchingColumnSetName(QColumnCollection columns)
		{
			QColumnCollection cols = this.GetMatchingColumnSet(columns);
			if (cols == null)
				return "";
			return cols.Name;
		}




		#endregion

		#region Events

		/// <summary> an event is delivered as these columns are being updated in the columnsets
		/// </summary>
		public event UpdatedEventHandler ColumnsUpdated;
		/// <summary> an event arg which identifies the name of the updated column set as the panes
		/// produce this event.  Having this in a derived class already works as a double dip .. here
		/// it is separated out into its own component
		/// </summary>
		public class UpdatedArgs : EventArgs
		{
			public string ColumnsName;
			public UpdatedArgs(string columnsName) { ColumnsName = columnsName; }
		}
		public delegate void UpdatedEventHandler(object sender, UpdatedArgs args);
		/// <summary> fire as the event collection is updated.. 
		/// </summary>
		/// <param name="args"></param>
		protected void OnColumnsUpdated(UpdatedArgs args)
		{
			if (ColumnsUpdated != null)
				ColumnsUpdated(this, args);
		}

		/// <summary> the panes would be interested in knowing this
		/// </summary>
		public event DeletedEventHandler ColumnsDeleted;
		/// <summary> an event arg which gives the name of the columnset being deleted
		/// </summary>
		public class DeletedArgs : EventArgs
		{
			public string ColumnsName;
			public DeletedArgs(string columnsName) { ColumnsName = columnsName; }
		}
		public delegate void DeletedEventHandler(object sender, DeletedArgs args);
		/// <summary> fire as the event collection is deleted..
		/// </summary>
		/// <param name="args"></param>
		protected void OnColumnsDeleted(DeletedArgs args)
		{
			if (ColumnsDeleted != null)
				ColumnsDeleted(this, args);
		}

		/// <summary> the panes would be interested in knowing this..
		/// </summary>
		public event ApplyToAllEventHandler ColumnsApply;
		/// <summary> an event arg which gives the name of the columnset being enabled
		/// for all quotepanes
		/// </summary>
		public class ApplyToAllArgs : EventArgs
		{
			public string ColumnsName;
			public ApplyToAllArgs(string columnsName) { ColumnsName = columnsName; }
		}
		public delegate void ApplyToAllEventHandler(object sender, ApplyToAllArgs args);
		/// <summary> fire so that panes can change their column set
		/// </summary>
		/// <param name="args"></param>
		protected void OnColumnsApplyToAll(ApplyToAllArgs args)
		{
			if (ColumnsApply != null)
				ColumnsApply(this, args);
		}

		#endregion

		#region Static singleton use

		/// <summary> offer a singleton pattern to this manager
		/// </summary>
		public static QColumnCollectionManager GetInstance()
		{
			ourUseCnt++;
			if (ourInstance == null)
			{
				ourInstance = new QColumnCollectionManager();
			}
			return ourInstance;
		}

		public static void ReleaseInstance()
		{
			// Called once more than GetInstance, the count goes to -1 and the instance is never
			// freed; called with nothing created, ourInstance is null and Dispose throws.
			if ((--ourUseCnt) == 0)
			{
				ourInstance.Dispose();
				ourInstance = null;
			}
		}
		#endregion
	}

}
