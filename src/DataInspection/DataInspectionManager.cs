using System.Collections.Generic;

namespace DataInspection
{
	/// <summary>
	/// Holds the data inspections registered by the running program, each under a unique key,
	/// in one composite inspection.
	/// </summary>
	public class DataInspectionManager
	{
		private static readonly DataInspectionManager ourInstance = new DataInspectionManager();

		public static DataInspectionManager Instance
		{
			get { return ourInstance; }
		}

		private DataInspectionManager()
		{
		}

		/// <summary>
		/// Registers the inspection under the name, or under "name #n" when the name is taken,
		/// and returns the key to unregister it with.
		/// </summary>
		public string Register(string name, IDataInspection dataInspection)
		{
			lock (myKeys)
			{
				string key = name;
				for (int n = 2; myKeys.Contains(key); ++n)
					key = name + " #" + n;
				myKeys.Add(key);
				myDataInspections.Add(key, dataInspection);
				return key;
			}
		}

		/// <summary>
		/// Removes the inspection registered under the key; an unknown or null key does nothing.
		/// </summary>
		public void Unregister(string key)
		{
			lock (myKeys)
			{
				if (key == null || !myKeys.Remove(key))
					return;
				myDataInspections.Remove(key, true);
			}
		}

		private readonly HashSet<string> myKeys = new HashSet<string>();
		private readonly CompositeDataInspectionImpl myDataInspections = new CompositeDataInspectionImpl();
	}
}
