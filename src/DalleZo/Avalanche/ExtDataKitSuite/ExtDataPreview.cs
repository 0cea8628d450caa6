/*
 * Shows external data in a modal grid dialog, either the raw rows of a reader or the parsed
 * records of a collection. Both overloads follow the same path: create a
 * StringMatrixDisplayDialog, add the headers, then add the rows, then show the dialog over the
 * parent. The using block disposes the dialog once the user closes it.
 */
using System.Windows.Forms;

using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public partial class ExtDataPreview
    {
        public static void Preview(IWin32Window parent, IExtDataReader rd)
        {
            using (StringMatrixDisplayDialog prevDlg = new StringMatrixDisplayDialog())
            {
                prevDlg.Text = "External data preview";
                // Rows are added between BeginUpdate and EndUpdate so the grid is filled in a
                // single batch.
                prevDlg.BeginUpdate();
                //add columns
                for (int i = 0; i <= rd.MaxColIndex; i++)
                {
                    // Headers run from 0 through MaxColIndex inclusive, so a MaxColIndex of 2
                    // gives "C 0", "C 1" and "C 2".
                    prevDlg.AddColumn("C " + i);
                }
                //read and display strings
                if (rd.Rows != null)
                {
                    // When Rows is null, the grid shows headers only.
                    foreach (ExtDataRow row in rd.Rows)
                    {
                        prevDlg.AddRow(row.ReadAsStringArray());
                    }
                }
                prevDlg.EndUpdate();
                // ShowDialog blocks until the user closes the dialog. Disposal follows when the
                // using block ends.
                prevDlg.ShowDialog(parent);
            }
        }
        public static void Preview(IWin32Window parent, ExtDataRecordCollection records)
        {
            using (StringMatrixDisplayDialog prevDlg = new StringMatrixDisplayDialog())
            {
                prevDlg.Text = "Parsed data preview";
                prevDlg.BeginUpdate();
                //add columns
                ExtDataColumn[] cols = records.AllColumns.AsArray;
                foreach (ExtDataColumn ec in cols)
                {
                    // Parsed columns use their names as headers and are right-aligned.
                    prevDlg.AddColumn(ec.Name, HorizontalAlignment.Right);
                }
                foreach (IExtDataRecord rec in records.AsArray)
                {
                    // Each row is built in the column order of AllColumns, so values line up with
                    // the headers.
                    string[] vals = new string[cols.Length];
                    for (int i = 0; i < cols.Length; i++)
                    {
                        vals[i] = rec.GetStrValue(cols[i]);
                    }
                    prevDlg.AddRow(vals);
                }
                prevDlg.EndUpdate();
                prevDlg.ShowDialog(parent);
            }
        }
    }
}
