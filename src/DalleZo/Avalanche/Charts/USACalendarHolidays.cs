/*
 * Answers whether a date is a US holiday from entries in a calendars.tab file, loaded lazily and
 * reloaded when the file's last write time grows. Matching is exact on the DateTime value, so only
 * midnight values can match the date-only entries.
 */
using System;
using System.Collections;
using System.IO;
using System.Globalization;

namespace DalleZo.Avalanche.Charts
{
  class USACalendarHolidays
  {
    private static IList ourUsaHolidays;
    private static DateTime ourLoadedFileTime = DateTime.MinValue; 

    public static bool IsUsaHoliday(DateTime dt)
    {
      EnsureLoadedAndValid();
      return ourUsaHolidays.Contains(dt);
    }

    private static void EnsureLoadedAndValid()
    {
      if (ourUsaHolidays == null)
      {
        // If the file is missing, the list stays empty and no day counts as a holiday. The first
        // load leaves the recorded time at MinValue, so the next call that finds the file reloads
        // it once.
        ourUsaHolidays = new ArrayList();
        string calendarsPath = Path.Combine(WinrosIniReader.FilePath, "calendars.tab");
        if (File.Exists(calendarsPath))
        {
          Load(calendarsPath); 
        }
      }
      else
      {
        string calendarsPath = Path.Combine(WinrosIniReader.FilePath, "calendars.tab");
        if (File.Exists(calendarsPath))
        {
          DateTime fileTime = File.GetLastWriteTimeUtc(calendarsPath);
          if (fileTime > ourLoadedFileTime)
          {
            ourLoadedFileTime = fileTime;
            ourUsaHolidays.Clear();
            Load(calendarsPath);
          }
        }
      }
    }

    private static void Load(string path)
    {
      try
      {
        using (StreamReader sr = new StreamReader(path))
        {
          for (; ; )
          {
            string line = sr.ReadLine();
            if (line == null)
              break;
            line = line.Trim().ToUpper(CultureInfo.InvariantCulture);
            if (line.StartsWith("|"))
            {
              // Only lines shaped like "|DATE|USA-name|date|" are used, giving exactly five parts
              // with empty first and last parts; the other parts are compared after upper-casing.
              string[] ss = line.Split(new char[] { '|' });
              if (ss.Length == 5)
              {
                if ("".Equals(ss[0]))
                {
                  if ("DATE".Equals(ss[1]))
                  {
                    if (ss[2].StartsWith("USA-"))
                    {
                      if ("".Equals(ss[4]))
                      {
                        string s = ss[3];
                        // Parsing uses the invariant culture. Duplicates are skipped, and any
                        // exception ends the load silently, keeping whatever entries were read
                        // before it.
                        DateTime dt = DateTime.Parse(s, CultureInfo.InvariantCulture);
                        if (!ourUsaHolidays.Contains(dt))
                        {
                          ourUsaHolidays.Add(dt);
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
      catch
      {
      }
    }

  }
}
