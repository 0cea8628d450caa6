/*
 * Keeps one shared set of field lists loaded from an options file in the user's application data
 * folder and writes the whole set back after every successful change. GetInstance and
 * ReleaseInstance share a single instance through a static use count. The first acquisition loads
 * the file, the last release drops the instance, and the next acquisition loads it again. Queries
 * pass straight through to SMCellDefSet.
 */
using System;
using System.IO;

namespace DalleZo.Avalanche.SpreadMatrix
{
	public class SMCellDefManager : IDisposable
	{
		#region Private Data

		SMCellDefSet myDefs = new SMCellDefSet();
		private static SMCellDefManager ourInstance = null;
		private static int ourUseCnt = 0;

		#endregion
		#region Construction

		public SMCellDefManager()
		{
			Load();
		}
		public void Dispose()
		{
		}

		#endregion

		#region File places

		/// <summary>
		/// The path is the application data folder, then "DalleZo Workstation Data", then
		/// "Columns"; it is created before each load or save.
		/// </summary>
		private string ColumnsDirectory
		{
			get
			{
				string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				string fsDataDir = Path.Combine(appData, "DalleZo Workstation Data");
				return Path.Combine(fsDataDir, "Columns");
			}
		}

		private string OptionsFileName
		{
			get 
			{ 
				string dir = ColumnsDirectory;
				return Path.Combine(dir, "SpreadMatrix.opt"); 
			}
		}

		private void createColumnsDir()
		{
			string dir = ColumnsDirectory;
			if (!Directory.Exists(dir))
				Directory.CreateDirectory(dir);
		}


		#endregion

		#region Add/Remove/Find Columns

		/// <summary>
		/// A missing or unreadable file falls back to the built-in lists. It returns the resulting
		/// count.
		/// </summary>
		public int Load()
		{
			createColumnsDir();
			if (!myDefs.LoadFromFile(OptionsFileName))
			{
				myDefs.InitBuiltInCellDefs();
			}
			return myDefs.Count;
		}

		public bool Save()
		{
			createColumnsDir();
			return myDefs.SaveToFile(OptionsFileName);
		}
		public bool CanAdd(SMCellDef cc)
		{
			return myDefs.CanAdd(cc);
		}
		public bool CanAdd(string fldList)
		{
			return myDefs.CanAdd(fldList);
		}
		/// <summary>
		/// Returns false when the set refuses the list or when the file write fails; after a failed
		/// write the list stays in memory.
		/// </summary>
		public bool Add(SMCellDef cc)
		{
			if (!myDefs.Add(cc))
				return false;

			return Save();
		}
		public bool Add(string fldList)
		{
			// Like the other overload, this one saves to file.
			if (!myDefs.Add(new SMCellDef(fldList)))
				return false;

			return Save();
		}

		public bool CanDrop(SMCellDef cc)
		{
			return myDefs.CanRemove(cc);
		}
		public bool CanDrop(string fldList)
		{
			return myDefs.CanRemove(fldList);
		}
		public bool Drop(SMCellDef cc)
		{
			// The set refuses to remove the default or an absent list, and nothing is written in
			// that case.
			if (!myDefs.Remove(cc))
				return false;

			return Save();
		}
		public bool Drop(string fldList)
		{
			if (!myDefs.Remove(fldList))
				return false;

			return Save();
		}
		public bool Contains(SMCellDef cc)
		{
			return myDefs.Contains(cc);
		}
		public bool Contains(string fldList)
		{
			return myDefs.Contains(new SMCellDef(fldList));
		}

		#endregion

		#region Default Cell sets
		public string DefaultCellDefName
		{
			get
			{
				return myDefs.GetDefaultName();
			}
			set
			{
				// The set builds a definition from the name. An empty one clears the default, so
				// the first stored list takes its place.
				myDefs.SetDefaultName(value);
				Save();
			}
		}

		public SMCellDef DefaultCellDef
		{
			get
			{
				return myDefs.GetDefault();
			}
			set
			{
				myDefs.SetDefault(value);
				Save();
			}
		}

		public bool IsDefault(string fldList)
		{
			return myDefs.IsDefault(new SMCellDef(fldList));
		}
		public bool IsDefault(SMCellDef cc)
		{
			return myDefs.IsDefault(cc);
		}

		public bool CanSetDefault(SMCellDef cc)
		{
			return myDefs.CanSetDefault(cc);
		}
		public bool CanSetDefault(string fldList)
		{
			return myDefs.CanSetDefaultName(fldList);
		}

		#endregion

		#region List Cell sets

		public string[] GetAllCellDefNames()
		{
			return myDefs.GetAllCellDefNames();
		}

		public SMCellDef[] GetAllCellDefs()
		{
			return myDefs.GetAllCellDefs();
		}
		#endregion

		#region Singleton

		/// <summary>
		/// Each call must be matched by one ReleaseInstance; the instance is created only when none
		/// exists.
		/// </summary>
		public static SMCellDefManager GetInstance()
		{
			ourUseCnt++;
			if (ourInstance == null)
				ourInstance = new SMCellDefManager();
			return ourInstance;
		}

		public static void ReleaseInstance()
		{
			// The instance is disposed and cleared only when the count returns to zero.
			if (--ourUseCnt == 0)
			{
				ourInstance.Dispose();
				ourInstance = null;
			}
		}

		#endregion
	}
}
