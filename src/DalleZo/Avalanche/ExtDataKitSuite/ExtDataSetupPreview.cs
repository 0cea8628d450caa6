/*
 * Shows a read-only grid of records and rebuilds it whenever the setup or the record collection is
 * assigned. The grid stays empty until both are set.
 */
using System.Windows.Forms;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Lists the records read by a setup, one row a record and one column a column of the setup.
	/// </summary>
	public class ExtDataSetupPreview : UserControl
	{
		public ExtDataSetupPreview()
		{
			myList.Dock = DockStyle.Fill;
			myList.View = View.Details;
			myList.FullRowSelect = true;
			myList.GridLines = true;
			Controls.Add(myList);
		}

		public ExtDataSetup ExtDataSetup
		{
			get { return mySetup; }
			set
			{
				mySetup = value;
				fill();
			}
		}

		public IExtDataRecordCollection ExtDataCollection
		{
			get { return myCollection; }
			set
			{
				myCollection = value;
				fill();
			}
		}

		/// <summary>
		/// Clears all columns and rows, then adds one right-aligned column per setup column and one
		/// row per record. BeginUpdate and EndUpdate hold off redrawing while this happens.
		/// </summary>
		private void fill()
		{
			myList.BeginUpdate();
			myList.Columns.Clear();
			myList.Items.Clear();
			if (mySetup != null && myCollection != null)
			{
				ExtDataColumn[] cols = mySetup.Columns.AsArray;
				foreach (ExtDataColumn col in cols)
				{
					myList.Columns.Add(col.Name, 80, HorizontalAlignment.Right);
				}
				foreach (IExtDataRecord rec in myCollection.AsArray)
				{
					string[] vals = new string[cols.Length];
					for (int i = 0; i < cols.Length; i++)
					{
						// An empty column shows a blank cell instead of asking the record for a
						// value.
						vals[i] = cols[i].IsEmpty ? "" : rec.GetStrValue(cols[i]);
					}
					myList.Items.Add(new ListViewItem(vals));
				}
			}
			myList.EndUpdate();
		}

		private ListView myList = new ListView();
		private ExtDataSetup mySetup;
		private IExtDataRecordCollection myCollection;
	}
}
