/*
 * Keeps the contents of ExpChains.tab, read from WinrosIniReader.FilePath, in two static
 * dictionaries: symbol name to expiration date, and chain key to that key's symbols sorted by
 * expiration. Every public query first calls EnsureMapLoadedAndValid, which loads the file on
 * first use and reloads it whenever its UTC write time is later than at the last load. Each line
 * is a symbol, a tab and a month/day/year date; lines that don't fit are skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace DalleZo.Avalanche.Charts
{
   /// <summary>
   /// Sorts by expiration alone, so List.Sort orders a chain by date; items with equal dates keep
   /// no defined order.
   /// </summary>
   internal class ExpChainItem : IComparable<ExpChainItem>
   {
      public readonly string Symbol;
      public readonly DateTime Expiration;
      public ExpChainItem(string symbol, DateTime expiration)
      {
         Symbol = symbol;
         Expiration = expiration;
      }

      public int CompareTo(ExpChainItem e)
      {
         return DateTime.Compare(Expiration, e.Expiration);
      }
   }

   internal class SymbolToExpDateMapper
   {
      /// <summary>
      /// Null until the first query, which creates both dictionaries even when the file is missing,
      /// leaving them empty.
      /// </summary>
      static Dictionary<string, DateTime> ourMap;
      static Dictionary<string, List<ExpChainItem>> ourChainMap;
      static DateTime ourLoadedFileTime = DateTime.MinValue;

      public static bool HasExpDateFor(string symbol)
      {
         EnsureMapLoadedAndValid();
         return ourMap.ContainsKey(symbol);
      }

      public static DateTime GetExpDateFor(string symbol)
      {
         EnsureMapLoadedAndValid();
         // Unknown symbols give DateTime.MinValue; keys are stored upper case, so a lookup must be
         // upper case too.
         if (!ourMap.ContainsKey(symbol))
            return DateTime.MinValue;
         else
            return ourMap[symbol];
      }

      public static List<ExpChainItem> GetChainFor(string root)
      {
         EnsureMapLoadedAndValid();
         // Returns the stored list itself; an unknown root gets a fresh empty list that is not
         // stored.
         if (!ourChainMap.ContainsKey(root))
            return new List<ExpChainItem>();
         else
            return ourChainMap[root];
      }

      static void EnsureMapLoadedAndValid()
      {
         if(ourMap == null)
         {
            ourMap = new Dictionary<string, DateTime>();
            ourChainMap = new Dictionary<string, List<ExpChainItem>>();

            string path = Path.Combine(WinrosIniReader.FilePath, "ExpChains.tab");
            if(File.Exists(path))
            {
               ourLoadedFileTime = File.GetLastWriteTimeUtc(path);
               Load(path);
            }
         }
         else
         {
            string path = Path.Combine(WinrosIniReader.FilePath, "ExpChains.tab");
            if(File.Exists(path))
            {
               DateTime lastModified = File.GetLastWriteTimeUtc(path);
               // Only a strictly newer write time reloads; if the file is removed, the last loaded
               // data stays.
               if(lastModified > ourLoadedFileTime)
               {
                  ourLoadedFileTime = lastModified;
                  // Cleared first so that lines dropped from the file vanish from both maps.
                  ourMap.Clear();
                  ourChainMap.Clear();
                  Load(path);
               }
            }
         }
      }
      
      static void Load(string path)
      {
         // Any exception, including failure to open the file, is swallowed, and the maps keep
         // whatever lines were read before it.
         try
         {
            StreamReader reader = new StreamReader(path);
            try
            {
               while(true)
               {
                  string line = reader.ReadLine();
                  if(line == null)
                     break;
                  // The whole line is upper-cased with the invariant culture, so keys are upper
                  // case whatever the file holds.
                  line = line.Trim().ToUpper(CultureInfo.InvariantCulture);
                  int tabIndex = line.IndexOf('\t');
                  if(tabIndex >= 0)
                  {
                     string symbol = line.Substring(0, tabIndex).Trim();
                     string expDateStr = line.Substring(tabIndex+1).Trim();
                     // The date is month/day/year: "3/15/2027" gives year 2027, month 3, day 15.
                     string[] parts = expDateStr.Split('/');
                     if(parts.Length == 3)
                     {
                        DateTime expDate;
                        try
                        {
                           // Non-numeric parts, numbers too big for Int32, or impossible dates
                           // such as month 13 skip the line.
                           expDate = new DateTime(Int32.Parse(parts[2].Trim()), Int32.Parse(parts[0].Trim()), Int32.Parse(parts[1].Trim()));
                        }
                        catch (FormatException)
                        {
                           continue;
                        }
                        catch (OverflowException)
                        {
                           continue;
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                           continue;
                        }
                        // A later line for the same symbol replaces the earlier date here, but its
                        // chain below gets a second item.
                        ourMap[symbol] = expDate;

                        // Only names with a space join a chain. The key is the text before the
                        // first space plus everything from the last hyphen, or from the last '='
                        // when there is no hyphen: "CL H2027-GB" gives "CL-GB", and a name with
                        // neither gives the bare root.
                        int idxSpace = symbol.IndexOf(' ');
                        if (idxSpace >= 0)
                        {
                           string rootCommoditySymbolName = symbol.Substring(0, idxSpace).Trim();
                           int hyphenPos = symbol.LastIndexOf('-');
                           if (hyphenPos == -1) // hyphen might not exist for 'SI PRICE
                                hyphenPos = symbol.LastIndexOf('=');
                           if (hyphenPos > 0)
                           {
                              rootCommoditySymbolName += symbol.Substring(hyphenPos).Trim();
                           }

                           List<ExpChainItem> chain = ourChainMap.ContainsKey(rootCommoditySymbolName) ? ourChainMap[rootCommoditySymbolName] : null;
                           if (chain == null)
                           {
                              chain = new List<ExpChainItem>();
                              ourChainMap[rootCommoditySymbolName] = chain;
                           }
                           chain.Add(new ExpChainItem(symbol, expDate));
                        }
                     }
                  }
               }

               // Sort all the chains
               foreach (string s in ourChainMap.Keys)
               {
                  List<ExpChainItem> chain = ourChainMap[s];
                  // Sorted after all lines are read because the file may list a chain's members in
                  // any order.
                  chain.Sort();
               }
            }
            finally
            {
               reader.Close();
            }
         }
         catch
         {}
      }
   }
}
