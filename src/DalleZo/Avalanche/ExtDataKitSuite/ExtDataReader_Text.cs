/*
 * Reads a delimited text file into rows of fields through ExtDataRowArrayBuilder and keeps the row
 * and column bounds it reports. Load runs at construction or later, and Rows and the bounds
 * reflect the last successful Load. DiscoverSeparator is a static helper that picks a separator
 * before construction.
 */
using System;
using System.IO;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
  public class ExtDataReader_Text : IExtDataReader
  {
    /// <summary>
    /// When load is false, Rows stays null and the bounds keep their pre-Load values until Load is
    /// called.
    /// </summary>
    public ExtDataReader_Text(string filePath, char separator, bool load)
    {
      myFilePath = filePath;
      mySeparator = separator;
      myName = Path.GetFileNameWithoutExtension(myFilePath);
      if (load)
      {
        Load();
      }
    }

    public bool SourceExists
    {
      get
      {
        return File.Exists(FilePath);
      }
    }

    public void Load()
    {
      StreamReader reader = null;
      try
      {
        // FileShare.ReadWrite lets the file be read while another process has it open for writing.
        FileStream s = File.Open(myFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        reader = new StreamReader(s);
        ExtDataRowArrayBuilder builder = new ExtDataRowArrayBuilder();
        int lineIndex = 0;
        string line = reader.ReadLine();
        while (line != null)
        {
          // With a tab separator only spaces are trimmed, so empty edge fields are kept.
          string trimmed = line.Trim();
          // Blank lines add no row but still advance lineIndex, so row indexes follow file lines:
          // a blank second line gives rows 0 and 2.
          if (trimmed.Length > 0)
          {
            builder.AddLine(lineIndex, splitLine(mySeparator == '\t' ? line.Trim(' ') : trimmed));
          }
          lineIndex++; line = reader.ReadLine();
        }
        // Fields are set only after the whole file is read, so a failure mid-read leaves earlier
        // values in place.
        myRows = builder.GetRows();
        myMinRowIndex = builder.MinRowIndex;
        myMaxRowIndex = builder.MaxRowIndex;
        myMinColIndex = builder.MinColIndex;
        myMaxColIndex = builder.MaxColIndex;
      }
      finally
      {
        if (reader != null)
        {
          reader.Close();
        }
      }
    }

    private string[] splitLine(string line)
    {
      // Empty entries are kept, so "a,,b" gives three fields with an empty middle one.
      string[] words = line.Split(mySeparator);
      return words;
    }

    public string FilePath
    {
      get
      {
        return myFilePath;
      }
    }

    public string Name
    {
      get
      {
        return myName;
      }
    }

    public int MinRowIndex
    {
      get
      {
        return myMinRowIndex;
      }
    }

    public int MaxRowIndex
    {
      get
      {
        return myMaxRowIndex;
      }
    }

    public ushort MinColIndex
    {
      get
      {
        return myMinColIndex;
      }
    }

    public ushort MaxColIndex
    {
      get
      {
        return myMaxColIndex;
      }
    }

    public ExtDataRow[] Rows
    {
      get
      {
        return myRows;
      }
    }

    public static char DiscoverSeparator(string filePath)
    {
      // The file is opened outside the try, so a missing file throws instead of returning '\0'.
      StreamReader reader = File.OpenText(filePath);
      try
      {
        string line = reader.ReadLine();
        while (line != null)
        {
          line = line.Trim();
          if (line.Length != 0)
          {
            // Comma is tried first, then semicolon, then tab, and the first non-blank line
            // decides: "a;b,c" returns ','.
            foreach (char sep in ourSeparators)
            {
              string[] words = line.Split(sep);
              if (words.Length > 1)
              {
                return sep;
              }
            }
          }
          line = reader.ReadLine();
        }
        // '\0' means no non-blank line held any candidate separator.
        return '\0';
      }
      catch
      {
        return '\0';
      }
      finally
      {
        if (reader != null)
        {
          reader.Close();
        }
      }
    }

    #region Data Area

    private static char[] ourSeparators = new char[] { ',', ';', '\t' };
    private string myFilePath;
    private string myName;
    private char mySeparator;
    private ExtDataRow[] myRows;
    private int myMaxRowIndex = 0;
    private ushort myMaxColIndex = 0;
    /// <summary>
    /// Before Load, each Min exceeds its Max (int.MaxValue or 0xffff against 0), which reads as
    /// no rows.
    /// </summary>
    private int myMinRowIndex = int.MaxValue;
    private ushort myMinColIndex = 0xffff;

    #endregion
  }
}
