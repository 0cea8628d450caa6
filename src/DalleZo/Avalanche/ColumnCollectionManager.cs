/*
 * Keeps every named column set for one column type in memory. Each set is backed by its own file
 * in a Columns folder under the user's application data folder, and an options file stores the
 * default set's name. Construction loads the saved sets, adds the factory's built-in sets that are
 * not present yet, then reads the default name. Changes are written to disk at once and raise
 * events so listeners can react. Callers share one instance per generic pairing through
 * GetInstance and ReleaseInstance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using System.Reflection;

namespace DalleZo.Avalanche
{
	public class ColumnCollectionManager<TColumn, TFactory>: IDisposable
		where TColumn : IColumn, new()
		where TFactory : IColumnCollectionFactory<TColumn>, new()
	{
		public class UpdatedArgs: EventArgs
		{
			public string ColumnsName;
			public UpdatedArgs(string columnsName)
			{
				ColumnsName=columnsName;
			}
		}
		public class DeletedArgs: EventArgs
		{
			public string ColumnsName;
			public DeletedArgs(string columnsName)
			{
				ColumnsName=columnsName;
			}
		}
		public class ApplyToAllArgs: EventArgs
		{
			public string ColumnsName;
			public ApplyToAllArgs(string columnsName)
			{
				ColumnsName=columnsName;
			}
		}
		public delegate void UpdatedEventHandler(object sender, UpdatedArgs args);
		public delegate void DeletedEventHandler(object sender, DeletedArgs args);
		public delegate void ApplyToAllEventHandler(object sender, ApplyToAllArgs args);

		private string myDefaultColumnSetName;
		private Dictionary<string,ColumnCollection<TColumn>> Dictionary = new Dictionary<string,ColumnCollection<TColumn>>();
		private IFormatter myFormatter = new HierarchicalXmlFormatter();
		private static string	myColumnsExtension="";

		public ColumnCollectionManager()
		{
			// Order matters. The folder must exist before loading, and saved sets load before the
			// factory sets so that a saved set with the same name wins. The default name is read
			// last so it can be checked against every set.
			createColumnsDir();
			LoadCollections();
			TFactory factory=new TFactory();
			var defaultCollections=factory.CreateCollections();
			// AddNewColumnSet skips a factory set whose name is already present and saves each one
			// it adds, so a built-in set is written to disk whenever its file is missing.
			foreach(ColumnCollection<TColumn> cols in defaultCollections)
				AddNewColumnSet(cols);
			LoadOptions();
			// If the stored default names no known set, the factory's default name replaces it in
			// memory only; the field is assigned directly, so the options file is not rewritten.
			if(!Contains(DefaultColumnSetName))
				myDefaultColumnSetName=factory.DefaultCollectionName;
		}

		public void Dispose()
		{
		}

		private string ColumnsDirectory
		{
			get
			{
				// The result is the application data folder plus DalleZo Workstation Data\Columns,
				// and it is recomputed on every access.
				string appData=Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				string data=Path.Combine(appData,"DalleZo Workstation Data");
				string columns=Path.Combine(data,"Columns");
				return columns;
			}
		}

		public static string ColumnsExtension
		{
			// This is static, so one value is shared by every manager with the same TColumn and
			// TFactory. It should be set before the first instance is created, because the
			// constructor already loads files by this extension.
			get { return myColumnsExtension; }
			set { myColumnsExtension = value; }
		}

		private string OptionsFileName
		{
			get
			{
				return Path.Combine(ColumnsDirectory,"ColumnOptions.opt");
			}
		}

		private string getColumnSetName(string columnsFileName)
		{
			return Path.GetFileNameWithoutExtension(columnsFileName);
		}
		private string getColumnSetFileName(string columnsName)
		{
			// Example: set name Futures with extension col gives Futures.col inside the columns
			// folder.
			string tmp=columnsName+"."+ColumnsExtension;
			return Path.Combine(ColumnsDirectory,tmp);
		}

		private void createColumnsDir()
		{
			if(!Directory.Exists(ColumnsDirectory))
				Directory.CreateDirectory(ColumnsDirectory);
		}
		public int LoadCollections()
		{
			// Reads every file with the columns extension from the folder and keeps only results
			// that are ColumnCollection<TColumn>; anything else is ignored.
			var loaded = LoadSaveSerializer.LoadNamedFromDirectory(myFormatter, ColumnsDirectory, ColumnsExtension, Assembly.GetAssembly(typeof(ColumnCollection<TColumn>)));
			int count=0;
			foreach(INamedLoadSave ls in loaded)
			{
				ColumnCollection<TColumn> colSet=ls as ColumnCollection<TColumn>;
				if(colSet!=null)
				{
					// Each set is keyed by its own Name, so Dictionary.Add throws if two loaded
					// sets carry the same Name.
					Dictionary.Add(colSet.Name,colSet);
					count++;
				}
			}
			return count;
		}
		public bool SaveCollection(ColumnCollection<TColumn> cc)
		{
			bool loaded= LoadSaveSerializer.SaveNamedToFile(myFormatter, ColumnsDirectory, ColumnsExtension, cc);
			return loaded;
		}
		public bool LoadOptions()
		{
			createColumnsDir();
			// The default is reset first, so a missing, unreadable or invalid options file leaves
			// it at Futures; any exception is caught and reported as false.
			myDefaultColumnSetName="Futures";
			try
			{
				FileInfo fi=new FileInfo(OptionsFileName);
				if (!fi.Exists)
					return false;

				Stream stream = new FileStream(OptionsFileName,FileMode.Open);
				object obj = myFormatter.Deserialize(stream);
				stream.Close();
				stream=null;
				myDefaultColumnSetName=(string)obj;
				return true;
			}
			catch
			{
				return false;
			}
		}
		public bool SaveOptions()
		{
			try
			{
				// FileMode.Create replaces any previous options file; only the default set's name
				// is stored.
				Stream stream = new FileStream(OptionsFileName,FileMode.Create);
				string saved = myDefaultColumnSetName;
				myFormatter.Serialize(stream,saved);
				stream.Close();
				return true;
			}
			catch
			{
				return false;
			}

		}

		public string DefaultColumnSetName
		{
			get
			{
				return myDefaultColumnSetName;
			}
			set
			{
				myDefaultColumnSetName=value;
				// Assigning the name writes the options file at once; a failed write is swallowed
				// by SaveOptions.
				SaveOptions();
			}
		}

		public ColumnCollection<TColumn> DefaultColumns
		{
			get
			{
				// Falls back to the set named Futures when the default name matches no set.
				if(Contains(DefaultColumnSetName))
					return this[myDefaultColumnSetName];
				else
					return this["Futures"];
			}
		}

		public bool AddNewColumnSet(string columnsName,ColumnCollection<TColumn> columns)
		{
			// Contains ignores case, so a name that differs only in case from an existing set is
			// refused and nothing is saved.
			if(Contains(columnsName))
				return false;
			Dictionary.Add(columnsName,columns);
			// The collection is renamed to its key before saving, so its file name matches the set
			// name.
			columns.Name=columnsName;
			SaveCollection(columns);
			return true;
		}
		public bool AddNewColumnSet(ColumnCollection<TColumn> columns)
		{
			return AddNewColumnSet(columns.Name,columns);
		}
		public bool UpdateColumns(string columnsName, ColumnCollection<TColumn> columns)
		{
			if(!Contains(columnsName))
				return false;
			// The stored collection is replaced, and listeners are told only after its file has
			// been rewritten.
			this[columnsName]=columns;
			columns.Name=columnsName;
			SaveCollection(columns);
			OnColumnsUpdated(new UpdatedArgs(columnsName));
			return true;
		}
		public bool DeleteColumnSet(string columnsName)
		{
			if(!Contains(columnsName))
				return false;
			Dictionary.Remove(columnsName);
			// The set's file is deleted as well, then ColumnsDeleted is raised with the removed
			// name.
			File.Delete(this.getColumnSetFileName(columnsName));
			OnColumnsDeleted(new DeletedArgs(columnsName));
			return true;
		}
		public bool ApplyColumnsToAll(string columnsName)
		{
			if(!Contains(columnsName))
				return false;
			// Only raises ColumnsApply; applying the set is left to the event's handlers.
			OnColumnsApplyToAll(new ApplyToAllArgs(columnsName));
			return true;
		}
		public bool Contains(string name)
		{
			// A linear, case-insensitive scan: Futures, FUTURES and futures all match the same
			// key.
			foreach(string nm in Dictionary.Keys)
				if(nm.ToUpper()==name.ToUpper())
					return true;
			return false;
		}
		public ColumnCollection<TColumn> this[string name]
		{
			get
			{
				// Exact key lookup, so a missing name throws KeyNotFoundException; the setter adds
				// or replaces without saving.
				return Dictionary[name];
			}
			set
			{
				Dictionary[name]=value;
			}
		}
		public string[] GetAllColumnSetNames()
		{
			// Returns a copy of the keys, so callers may keep it while sets are added or removed.
			string[] arr=new string[Dictionary.Count];
			Dictionary.Keys.CopyTo(arr,0);
			return arr;
		}
		public ColumnCollection<TColumn>[] GetAllColumnSets()
		{
			ColumnCollection<TColumn>[] arr=new ColumnCollection<TColumn>[Dictionary.Count];
			Dictionary.Values.CopyTo(arr,0);
			return arr;
		}

		public ColumnCollection<TColumn> GetMatchingColumnSet(ColumnCollection<TColumn> columns)
		{
			// Returns the first set, in dictionary order, whose columns equal the given ones in
			// count, order and per-column Equals, or null if none does.
			foreach(Object o in Dictionary.Values)
			{
				ColumnCollection<TColumn> cCol=o as ColumnCollection<TColumn>;
				if(cCol!=null && cCol.IsEqualContent(columns))
					return cCol;
			}
			return null;
		}
		public string GetMatchingColumnSetName(ColumnCollection<TColumn> columns)
		{
			ColumnCollection<TColumn> val = GetMatchingColumnSet(columns);
			if (val != null)
				return val.Name;
			// An empty string signals that no set matched.
			return "";
		}
		public event UpdatedEventHandler ColumnsUpdated;
		public event DeletedEventHandler ColumnsDeleted;
		public event ApplyToAllEventHandler ColumnsApply;

		protected void OnColumnsUpdated(UpdatedArgs args)
		{
			if (ColumnsUpdated != null)
				ColumnsUpdated(this, args);
		}
		protected void OnColumnsDeleted(DeletedArgs args)
		{
			if (ColumnsDeleted != null)
				ColumnsDeleted(this, args);
		}
		protected void OnColumnsApplyToAll(ApplyToAllArgs args)
		{
			if (ColumnsApply!= null)
				ColumnsApply(this, args);
		}
		static private ColumnCollectionManager<TColumn, TFactory> ourInstance = null;
		static private int ourUseCnt = 0;
		static public ColumnCollectionManager<TColumn, TFactory> GetInstance()
		{		
			// Reference-counted shared instance: each GetInstance call should be paired with one
			// ReleaseInstance. Every call raises the count, and the first call builds the manager
			// and loads from disk.
			++ourUseCnt;
			if (ourInstance == null)
			{
				ourInstance = new ColumnCollectionManager<TColumn, TFactory>();
			}
			return ourInstance;
		}

		static public void ReleaseInstance()
		{
			--ourUseCnt;
			// When the count returns to zero, the instance is disposed and dropped, so a later
			// GetInstance builds a fresh one and reloads from disk.
			if (ourUseCnt == 0)
			{
				ourInstance.Dispose();
				ourInstance = null;
			}
		}
	}
}
