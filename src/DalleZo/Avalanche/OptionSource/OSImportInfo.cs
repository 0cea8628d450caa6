/*
 * Loads a table of option-position rows from a delimited text file or an XML export and keeps them
 * as column names plus row structs. ImportFile creates a private Builder, which reads the file
 * into its own column collection and row list and copies them into Columns and Rows only when the
 * build succeeds, so a failed import leaves the previous contents in place. Each SRowInfo holds a
 * symbol, quantity, update mode, price and strike, with NaN marking an unset price or strike, and
 * can turn itself into named values. Lookup and export methods scan Rows linearly.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Globalization;
using DalleZo.Utility; // SymbolNameEncoder
using DalleZo.Utility.Serialization; // NamedValues
using DalleZo.Avalanche.OptionSourceAnalytics; // OSTheoreticalPriceMode

using SIterName = System.String;
using SIterValue = DalleZo.Utility.Serialization.NamedValues;

namespace DalleZo.Avalanche.OptionSource {
  [Serializable]
  public class OSImportInfo {
    public string[] Columns;
    public SRowInfo[] Rows;

    /// <summary>
    /// Rows without any column names also count as empty, so ContainsSymbol and GetRowInfoFor find
    /// nothing in that case.
    /// </summary>
    public bool IsEmpty {
      get {
        if (Columns == null || Columns.Length == 0) return true;
        if (Rows == null || Rows.Length == 0) return true;
        return false;
      }
    } // IsEmpty
    
    public void Clear() {
      Columns = null;
      Rows    = null;
    } // Clear()

    /// <summary>
    /// The comparison is exact and case-sensitive, while the text import stores symbols trimmed and
    /// upper-cased, so a lower-case sym will not match rows from such files.
    /// </summary>
    public bool ContainsSymbol(string sym) {
      if (IsEmpty) return false;
      foreach (SRowInfo row in Rows) {
        if (row.Symbol==sym) return true;
      }
      return false;
    } // ContainsSymbol()

    public SRowInfo GetRowInfoFor(string sym) {
      if (!IsEmpty) {
        foreach (SRowInfo row in Rows) {
          if (row.Symbol==sym) return row;
        }
      }
      // On a miss the default struct comes back, with a null Symbol, Price and Strike of 0 rather
      // than NaN, and IsActive false; callers can tell a miss apart by the null Symbol.
      return default(SRowInfo);
    } // GetRowInfoFor()

    /// <summary>
    /// Returns an empty array rather than null when Rows is null; each element is named after its
    /// row's symbol.
    /// </summary>
    public NamedValues[] RowsAsNamedValues() {
      List<NamedValues> vals = new List<NamedValues>();
      if (Rows!=null) {
        foreach (SRowInfo row in Rows) {
          vals.Add(row.AsNamedValues());
        }
      }
      return vals.ToArray();
    } // RowsAsNamedValues()

    /// <summary>
    /// The map is passed by ref so it can be created on demand; it stays null if no row yields any
    /// value. Keys are decoded symbols, so a later row with the same decoded symbol replaces an
    /// earlier entry.
    /// </summary>
    public void UpdateUdfValuesMap(ref Hashtable udfValuesMap) {
      if (Rows!=null) {
        foreach (SRowInfo row in Rows) {
          string sym=SymbolNameEncoder.Decode(row.Symbol);
          NamedValues udfvals=new NamedValues("udf");
          row.ToNamedValues(udfvals);
          if (udfvals.Count>0) {
            if (udfValuesMap==null) udfValuesMap=new Hashtable();
            udfValuesMap[sym]=udfvals;
          }
        }
      }
    } // UpdateUdfValuesMap()
    
    public bool ImportFile(string filePath) {
      // A fresh Builder per call means no rows or columns carry over between imports.
      Builder b = new Builder();
      return b.Build(filePath, this);
    } // ImportFile()


    
    #region SRowInfo definition

    [Serializable]
    public struct SRowInfo {
      public string Symbol;
      public int Qty;
      public string UpdateMode;
      public double Price;
      public double Strike;
      public bool IsActive;
      
      /// <summary>
      /// This is the unset state the parsers start from, unlike default(SRowInfo), which has Price
      /// and Strike of 0 and IsActive false.
      /// </summary>
      public void Clear() {
        Symbol     = null;
        Qty        = 0;
        UpdateMode = OSTheoreticalPriceMode.Recent.Id;
        Price      = double.NaN;
        Strike     = double.NaN;
        IsActive   = true;
      } // Clear()


      /// <summary>
      /// The third argument of each AddIf is the test for a set value: a Qty of 0, an empty mode
      /// and a NaN price or strike count as unset. Symbol and IsActive are not written.
      /// </summary>
      public void ToNamedValues(NamedValues nvs) {
        nvs.AddIf("Qty",   Qty,            Qty!=0);
        nvs.AddIf("U",     UpdateMode,     !string.IsNullOrEmpty(UpdateMode));
        nvs.AddIf("Price", new Price(Price), !Double.IsNaN(Price));
        nvs.AddIf("UserStrike", new Price(Strike), !Double.IsNaN(Strike));
      } // ToNamedValues()
      
      /// <summary>
      /// The name falls back from the argument to Symbol, then to "x" when both are blank.
      /// </summary>
      public NamedValues AsNamedValues(string nvsName=null) {
        if (string.IsNullOrWhiteSpace(nvsName)) nvsName=Symbol;
        if (string.IsNullOrWhiteSpace(nvsName)) nvsName="x";
        NamedValues ret=new NamedValues(nvsName);
        ToNamedValues(ret);
        return ret;
      } // AsNamedValues()
    } //SRowInfo

    #endregion SRowInfo definition


    /// <summary>
    /// Each build first clears the builder's own collections. CurRow is a scratch row that the XML
    /// path fills through BeginRow, AddCell and EndRow.
    /// </summary>
    private class Builder {
      // builder begin
      private void Clear() {
        Columns.Clear();
        Rows.Clear();
      } // Clear()

      /// <summary>
      /// Returns true only if one of the columns is recognised as the symbol column; buildFromFile
      /// rejects a header without one.
      /// </summary>
      private bool SetColumns(string[] colNames) {
        Columns.ColumnNames=colNames;
        foreach (SOSColumn col in Columns) {
          if (col.IsSymbol()) return true;
        }
        return false;
      } // SetColumns()

      private bool SetColumns(string colLine, string delimiter) {
        // Each character of delimiter is a separator, so "Symbol,Qty|Price" gives three columns,
        // and two delimiters in a row give an empty column name.
        return SetColumns(colLine.Split(delimiter.ToCharArray()));
      } // SetColumns()

      private bool BeginRow() {
        CurRow.Clear();
        return true;
      } // BeginRow()

      private bool BeginRow(string symbolName) {
        CurRow.Clear();
        CurRow.Symbol=FixSymbol(symbolName);
        // A blank symbol returns false, which makes buildFromXML skip that node and its cells.
        return !string.IsNullOrEmpty(CurRow.Symbol);
      } // BeginRow()

      /// <summary>
      /// Names match case-insensitively; an unknown name or empty value returns false. A failed
      /// number parse leaves 0 in the field, because TryParse writes 0 on failure.
      /// </summary>
      private bool AddCell(string colName, string cellValue) {
        if (string.IsNullOrEmpty(colName))  return false;
        if (string.IsNullOrEmpty(cellValue)) return false;
        if (colName.Equals("Symbol", StringComparison.InvariantCultureIgnoreCase)) {
          CurRow.Symbol=cellValue;
          return true;
        } else if (colName.Equals("Update", StringComparison.InvariantCultureIgnoreCase)) {
          CurRow.UpdateMode=cellValue;
          return true;
        } else if (colName.Equals("Qty", StringComparison.InvariantCultureIgnoreCase)) {
          return int.TryParse(cellValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out CurRow.Qty);
        } else if (colName.Equals("Price", StringComparison.InvariantCultureIgnoreCase)) {
          return double.TryParse(cellValue, NumberStyles.Float, CultureInfo.InvariantCulture, out CurRow.Price);
        } else if (colName.Equals("Strike", StringComparison.InvariantCultureIgnoreCase)) {
          return double.TryParse(cellValue, NumberStyles.Float, CultureInfo.InvariantCulture, out CurRow.Strike);
        }
        return false;
      } // AddCell()

      private bool EndRow() {
        // Rows without a symbol are dropped.
        if (string.IsNullOrEmpty(CurRow.Symbol)) return false;
        Rows.Add(CurRow);
        return true;
      } // EndRow()

      /// <summary>
      /// Example: " spx [base] " is trimmed and upper-cased to "SPX [BASE]", then the six-character
      /// suffix is cut and the rest trimmed to "SPX".
      /// </summary>
      private string FixSymbol(string s) {
        if (string.IsNullOrWhiteSpace(s)) return string.Empty;
        s=s.Trim().ToUpper();
        if (s.EndsWith("[BASE]")) s=s.Substring(0, s.Length-6).Trim();
        return s;
      }
      
      private bool AddRow(string rowLine, string delimiter) {
        if (Columns.Count==0) return false;

        string[] splitted=rowLine.Split(delimiter.ToCharArray());
        // With five columns and a three-cell line, only the first three fields are set and the
        // rest keep their Clear values; cells beyond the column count are ignored.
        int n=Math.Min(splitted.Length, Columns.Count);

        SRowInfo row=new SRowInfo();
        row.Clear();
        for (int i=0; i<n; ++i) {
          SOSColumn col=Columns[i];
          var cell=splitted[i];
          if (col.IsSymbol()) {
            row.Symbol=FixSymbol(cell);
          } else if (col.IsQty()) {
            int.TryParse(cell, out row.Qty);
          } else if (col.IsUpdateMode()) {
            row.UpdateMode=OSTheoreticalPriceMode.Find(cell).Id;
          } else if (col.IsPrice()) {
            // If parsing fails, Price is reset to NaN so the value is left out as not set.
            if (!double.TryParse(cell, NumberStyles.Float, CultureInfo.InvariantCulture, out row.Price)) row.Price=double.NaN;
          } else if (col.IsStrike()) {
            if (!double.TryParse(cell, NumberStyles.Float, CultureInfo.InvariantCulture, out row.Strike)) row.Strike=double.NaN;
          }
        }
        // A line whose symbol cell is blank or missing is skipped.
        if (string.IsNullOrEmpty(row.Symbol)) return false;
        Rows.Add(row);
        return true;
      } // AddRow()

      /// <summary>
      /// The first line is the header; the AddRow results are ignored, so bad lines are skipped,
      /// and the build fails only when no row is kept.
      /// </summary>
      private bool buildFromFile(string filePath) {
        Clear();
        using (System.IO.StreamReader sr=new System.IO.StreamReader(filePath)) {
          string line=sr.ReadLine();
          if (line==null) return false;
          if (SetColumns(line, ",\t|")==false) return false;
          while ((line=sr.ReadLine())!=null) AddRow(line, ",\t|");
        }
        return Rows.Count>0;
      } // buildFromFile()

      private bool buildFromXML(string filePath) {
        Clear();
        XmlDocument xmldoc=new XmlDocument();
        // With no resolver, the document does not fetch external resources such as DTDs or
        // entities.
        xmldoc.XmlResolver=null;
        xmldoc.Load(filePath);
        // Only the first OSExport root is read. Column names are collected in the order first
        // seen, so rows with (Qty, Price) and (Price, Strike) give Qty, Price, Strike.
        foreach (XmlNode root in xmldoc.ChildNodes) {
          if (root.Name.Equals("OSExport", StringComparison.InvariantCultureIgnoreCase)) {
            CurColNames.Clear();
            foreach (XmlNode symnode in root.ChildNodes) {
              XmlNode snAttr=symnode.Attributes.GetNamedItem("symbol");
              string sn=snAttr.InnerText;
              if (BeginRow(sn)) {
                foreach (XmlNode colnode in symnode.ChildNodes) {
                  XmlNode cnAttr=colnode.Attributes.GetNamedItem("name");
                  string cn=cnAttr.InnerText;
                  string cv=colnode.InnerText;
                  AddCell(cn, cv);
                  if (!CurColNames.Contains(cn)) CurColNames.Add(cn);
                }
                EndRow();
              }
            }
            // The result of SetColumns is ignored here, so an XML file without a Symbol column
            // still succeeds if it yields rows.
            SetColumns(CurColNames.ToArray());
            return Rows.Count>0;
          }
        }
        return false;
      } // buildFromXML()

      public bool Build(string filePath, OSImportInfo info) {
        // The extension test is case-insensitive: ".xml" and ".Xml" both take the XML path, and
        // any other file is read as delimited text.
        bool isxml=filePath.ToUpper().EndsWith(".XML");
        if (isxml) {
          if (buildFromXML(filePath)==false) return false;
        } else {
          if (buildFromFile(filePath)==false) return false;
        }
        // Results reach info only after a successful build.
        info.Columns=Columns.ColumnNames;
        info.Rows=Rows.ToArray();
        return true;
      } // Build()
      private OSColumnCollection Columns = new OSColumnCollection();
      private List<SRowInfo> Rows = new List<SRowInfo>();
      /// <summary>
      /// SRowInfo is a struct, so Rows.Add stores a copy and clearing CurRow for the next node does
      /// not change rows already added.
      /// </summary>
      private SRowInfo CurRow;
      private List<string> CurColNames=new List<string>();
      // builder end
    } // Builder
  } // OSImportInfo
}
