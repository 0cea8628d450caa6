/*
 * Loads an Open XML workbook through IExcelDataReader into a DataSet when the reader is
 * constructed, then turns one named table's rows into ExtDataRow arrays on request. The whole
 * workbook is held in memory from then on, and each DataTable's columns take the place of the
 * sheet's cells.
 */
using System;
using System.IO;
using System.Data;
using System.Collections;
using DalleZo.Utility;
using Excel;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
  public class ExcelFileReaderEx : IDisposable
  {
    private DataSet myDataSet;

    public ExcelFileReaderEx(string excelFilePath)
    {
      FileStream stream = File.Open(excelFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
      IExcelDataReader excelReader = ExcelReaderFactory.CreateOpenXmlReader(stream);
      
      // existing code assumes (presumably)
      // a) each and every worksheet has the same number of columns
      // b) the value of the topmost cell of a column determines the data type of all the values in that column
	  excelReader.IsFirstRowAsColumnNames = false;
      
      // AsDataSet gives one DataTable per sheet, named after it. With IsFirstRowAsColumnNames
      // false, a header row stays in the data.
      myDataSet = excelReader.AsDataSet();

      excelReader.Close();
    }


    public string[] WorksheetNames
    {
      get
      {
        // A null DataSet yields an empty array instead of an exception.
        if (myDataSet == null)
        {
          return new string[] { };
        }

        ArrayList names = new ArrayList();
        foreach (DataTable table in myDataSet.Tables)
        {
          names.Add(table.TableName);
        }
        return (string[])names.ToArray(typeof(string));
      }
    }


    public ExtDataRow[] ReadWorksheetRows(string worksheetName)
    {
      ArrayList rows = new ArrayList();

			DataTable table = null;
      foreach (DataTable tbl in myDataSet.Tables)
      {
        if (tbl.TableName == worksheetName)
        {
          table = tbl;
					break;
        }
      }
      // An unknown name gives an empty array, not null.
      if (table == null)
      {
        return new ExtDataRow[] { };
      }

      ushort iRow = 0;
      foreach (DataRow dr in table.Rows)
      {
        ExtDataRow row = new ExtDataRow(iRow);
        // A row holding any value of an unhandled type, such as DBNull from an empty cell, is
        // dropped whole and does not advance iRow. If the middle of three rows is dropped, the
        // kept rows get indices 0 and 1. Column indexes count only the cells already added.
        bool add = true;

        foreach (object val in dr.ItemArray)
        {
          if (val is System.Double)
          {
            row.Add(new ExtDataCell_Number(iRow, (ushort)row.Cells.Length, (double)val));
          }
          else if (val is System.Int32)
          {
            row.Add(new ExtDataCell_Number(iRow, (ushort)row.Cells.Length, (int)val));
          }
          else if (val is System.DateTime)
          {
            DateTime dt = (DateTime)val;
            if (!IsTime(dt))
            {
              row.Add(new ExtDataCell_Date(iRow, (ushort)row.Cells.Length, new DalleZo.Utility.Date(dt.Year, dt.Month, dt.Day)));
            }
            else
            {
              row.Add(new ExtDataCell_Time(iRow, (ushort)row.Cells.Length, new TimeSpan(dt.Hour, dt.Minute, dt.Second)));
            }
          }
          else if (val is System.String)
          {
            row.Add(new ExtDataCell_Text(iRow, (ushort)row.Cells.Length, (string)val));
          }
          else
          {
            add = false;
            break;
          }
        }

        if (add)
        {
          iRow++;
          rows.Add(row);
        }
      }

      return (ExtDataRow[])rows.ToArray(typeof(ExtDataRow));
    }

    /// <summary>
    /// Years before 1900 mark a time of day, keeping only hours, minutes and seconds; later years
    /// keep only the date.
    /// </summary>
    private bool IsTime(DateTime date)
    {
      return date.Year < 1900;
    }


    #region IDisposable Members

    public void Dispose()
    {
      // The DataSet is not null-checked here.
      myDataSet.Dispose();
    }

    #endregion

  }
}
