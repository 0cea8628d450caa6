/*
 * Keeps the in-memory set of external data symbols keyed by name. It saves and loads that set as
 * ExtData.xml through TextConfigRW and the EasyXml reader and writer, and registers itself with
 * SymbolCategoryRegistry as a category provider. Every change to the set (Clear, Add, Delete,
 * Read) raises Changed, while RefreshAction raises RefreshRequest only for a name already held.
 * Import merges symbols parsed from XML, asking a caller-supplied resolver what to do with each
 * name clash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
    /************************** Class ExtDataSymbolRepository ***************************/
    /* Хранение данных, подключенных в LeoEdit внешних макросов                       */
    /* Размещает список подключенных макросов, возвращает и редактирует записи по имени */
    /************************************************************************************/

    public class ExtDataSymbolRepository : ISymbolCategoryProvider, IDisposable, IEasyXmlTarget
    {
        /// <summary>
        /// Load and Save both hand this same name to TextConfigRW, so the file read at startup is
        /// the one Save writes.
        /// </summary>
        private const string EXT_DATA_FILE_NAME = "ExtData.xml";

        // События, сигнализирующие об изменении набора внешних данных
        public event ExtDataSymbolRepositoryEvent Changed;
        public event ExtDataSymbolRepositoryEvent2 RefreshRequest;

        /// <summary>
        /// Names not in the repository are dropped silently, so RefreshAction on a deleted or
        /// unknown symbol raises nothing.
        /// </summary>
        private void fireRefreshRequest(string symbol)
        {
            if (RefreshRequest != null && mySymbols.ContainsKey(symbol))
                RefreshRequest(this, symbol);
        }

        /// <summary>
        /// Keyed by symbol name; Add and Read overwrite an existing key, so each name maps to at
        /// most one symbol.
        /// </summary>
        private Dictionary<string,ExtDataSymbolBase> mySymbols = new Dictionary<string,ExtDataSymbolBase>(); // Список символов с данными, загруженных из внешних источников
        /// <summary>
        /// Ranks matches in three bands: names beginning with the term, then names containing it
        /// elsewhere, then descriptions containing it. A null or empty term returns every symbol
        /// sorted by name.
        /// </summary>
        public List<ExtDataSymbolBase> Search(string term)
        {
            if (string.IsNullOrEmpty(term))
                return GetSymbols(true).ToList();

            var r1 = new List<ExtDataSymbolBase>();
            var r2 = new List<ExtDataSymbolBase>();
            var r3 = new List<ExtDataSymbolBase>();
            foreach (var sym in GetSymbols(false))
            {
                if (sym.Name.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // StartsWith uses the default culture-sensitive, case-sensitive comparison, so
                    // with term "ab" the name "Abc" passes the IndexOf test but lands in r2, not
                    // r1.
                    if (sym.Name.StartsWith(term))
                        r1.Add(sym);
                    else
                        r2.Add(sym);
                }
                else if (sym.Description.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    r3.Add(sym);
                }
            }
            // Within the first two bands shorter names come first: for term "ab", "abc" scores 1.5
            // and "abcdef" 3.0. Dividing by the fixed term length leaves the order as plain name
            // length, OrderBy keeps ties in enumeration order, and description matches stay
            // unsorted.
            var rv = r1.OrderBy(s => ((double)s.Name.Length) / term.Length).Concat(r2.OrderBy(s => ((double)s.Name.Length) / term.Length)).Concat(r3);
            return rv.ToList();
        }

        /// <summary>
        /// Changed raised by Load during construction reaches no handler, since none can be
        /// attached before the constructor returns.
        /// </summary>
        public ExtDataSymbolRepository()                                   // Создание деволтного объекта
        {
            Load();
            SymbolCategoryRegistry.Instance.Register(this);
        }

        /// <summary>
        /// Only removes the registry registration; the symbol set and any event handlers stay as
        /// they are.
        /// </summary>
        public void Dispose()
        {
            SymbolCategoryRegistry.Instance.Unregister(this);
        }

        public int Count
        {
            get
            {
                return mySymbols.Count;
            }
        }

        public bool Contains(string symbolName)
        {
            return mySymbols.ContainsKey(symbolName);
        }
        /// <summary>
        /// Returns null for an unknown name instead of throwing, which IsChanged relies on to treat
        /// a missing name as changed.
        /// </summary>
        public ExtDataSymbolBase this[string symbolName]
        {
            get
            {
                ExtDataSymbolBase rv;
                mySymbols.TryGetValue(symbolName, out rv);
                return rv;
            }
        }

        public string[] GetSymbolNames(bool sorted)
        {
            var al = new ArrayList(mySymbols.Keys);
            if (sorted)
                al.Sort();
            return (string[])al.ToArray(typeof(string));
        }

        /// <summary>
        /// Unsorted results follow dictionary enumeration order; sorted ones are ordered by
        /// ExtDataSymbolBase.NameComparer.
        /// </summary>
        public ExtDataSymbolBase[] GetSymbols(bool sorted)
        {
            var al = new ArrayList(mySymbols.Values);
            if (sorted)
                al.Sort(ExtDataSymbolBase.NameComparer);
            return (ExtDataSymbolBase[])al.ToArray(typeof(ExtDataSymbolBase));
        }

        /// <summary>
        /// Symbols with an empty Category are reported under UNASSIGNED_CATEGORY_NAME; the
        /// hashtable removes duplicate names before they are sorted.
        /// </summary>
        public string[] GetCategories()
        {
            var cats = new Hashtable();
            foreach (ExtDataSymbolBase es in mySymbols.Values)
            {
                string cat = (es.Category.Length > 0) ? es.Category : SymbolCategoryRegistry.UNASSIGNED_CATEGORY_NAME;
                if (!cats.Contains(cat))
                {
                    cats.Add(cat, cat);
                }
            }
            var sorted = new ArrayList(cats.Keys);
            sorted.Sort();
            return (string[])sorted.ToArray(typeof(string));
        }

        public ExtDataSymbolBase[] GetRecordsForCategories(string[] categories)
        {
            var rv = new ArrayList();
            foreach (ExtDataSymbolBase es in mySymbols.Values)
                foreach (string cat in categories)
                {
                    // Reverses the mapping from GetCategories: asking for UNASSIGNED_CATEGORY_NAME
                    // matches symbols whose Category is empty. The break adds each symbol once
                    // even if several requested categories match it.
                    string refcat = cat == SymbolCategoryRegistry.UNASSIGNED_CATEGORY_NAME ? "" : cat;
                    if (es.Category == refcat)
                    {
                        rv.Add(es);
                        break;
                    }
                }
            return (ExtDataSymbolBase[])rv.ToArray(typeof(ExtDataSymbolBase));
        }

        public void Clear()                                // Сброс списка
        {
            mySymbols.Clear();
            fireChanged();                                 // Уведомление об изменении набора символов
        }
        public void Add(ExtDataSymbolBase sym)             // Добавление новой записи
        {
            // Изменение символа. Переинициализация всех записей, которые зависят от предыдущей версии
            ExtDataSymbolBase old;
            // The previous entry is fetched before it is overwritten so the record manager can be
            // told which ZEDataSymbol replaced which. If the name is new, or either side is not a
            // ZEDataSymbol, only Changed is raised.
            mySymbols.TryGetValue(sym.Name, out old);
            mySymbols[sym.Name] = sym;
            if (sym is ZEDataSymbol && old is ZEDataSymbol)
                ZEDataRecordManager.Instance.ChangeSymbol(sym as ZEDataSymbol, old as ZEDataSymbol);
            fireChanged();                                 // Уведомление об изменении набора символов
        }

        public void Delete(string symbolName)              // Удаление записи
        {
            if (mySymbols.ContainsKey(symbolName))
            {
                mySymbols.Remove(symbolName);
                fireChanged();                             // Уведомление об изменении набора символов
            }
        }

        public void RefreshAction(string symbolName)       // Обновление символа
        {
            fireRefreshRequest(symbolName); // Уведомление об обновлении символа
        }

        /// <summary>
        /// A name no longer present counts as changed, whereas IsReplaced returns false in that case.
        /// </summary>
        public bool IsChanged(ExtDataSymbolBase sym)           // Возвращает признак того что символ изменился
        {
            return (this[sym.Name] != sym);
        }
        public bool IsReplaced(ExtDataSymbolBase sym)          // Возвращает признак того что символ заменен
        {
            ExtDataSymbolBase rv;
            mySymbols.TryGetValue(sym.Name, out rv);
            return (rv != sym && rv != null);
        }
        public bool IsDeleted(ExtDataSymbolBase sym)           // Возвращает признак того что символ удален
        {
            return (!Contains(sym.Name));
        }

        public void Write(EasyXmlWriter wr)
        {
            foreach (ExtDataSymbolBase sym in mySymbols.Values)
                wr.EasyWriteNode("Symbol", sym);
        }
        /// <summary>
        /// Replaces the whole set: each Symbol node becomes an object through
        /// ExtDataSymbolBase.Create, and a later node with the same name overwrites an earlier one.
        /// Changed fires once at the end, even when there are no Symbol nodes.
        /// </summary>
        public void Read(EasyXmlReader rd)
        {
            mySymbols.Clear();
            if (rd.BeginReadNode("Symbol"))
            {
                do
                {
                    ExtDataSymbolBase current = ExtDataSymbolBase.Create(rd);
                    mySymbols[current.Name] = current;
                }
                while (rd.NextNode("Symbol"));
                rd.EndReadNode();
            }
            fireChanged();
        }

        public void Import(string xml, MacroConflictResolverDelegate conflictSolution)
        {
            var list = ExternalDataSymbolSerializer.GetSymbols(xml);
            Import(list, conflictSolution);
        }

        /// <summary>
        /// Clashes are checked against a snapshot of the set taken before the loop, so names added
        /// earlier in this import are not seen as conflicts. ToDictionary throws ArgumentException
        /// if the incoming list repeats a name.
        /// </summary>
        public void Import(List<ExtDataSymbolBase> externalDataSymbols, MacroConflictResolverDelegate conflictResolver)
        {
            var internalSymbols = mySymbols.Values.OfType<ExtDataSymbolBase>().ToDictionary(es => es.Name);
            var externalSymbols = externalDataSymbols.ToDictionary(es => es.Name);

            foreach (var kvp in externalSymbols)
            {
                if (internalSymbols.ContainsKey(kvp.Key))
                {
                    var solution = conflictResolver(internalSymbols[kvp.Key], kvp.Value);
                    switch (solution)
                    {
                        case ExternalDataConflictSolution.Cancel:
                            // Stops the whole import; symbols added in earlier iterations stay in
                            // the set.
                            return;
                        case ExternalDataConflictSolution.Discard:
                            break;
                        case ExternalDataConflictSolution.Overwrite:
                            // Delete runs first, so Add finds no previous entry and skips the
                            // record-manager update; Changed is raised twice.
                            Delete(kvp.Key);
                            Add(kvp.Value);
                            break;
                        case ExternalDataConflictSolution.AddRenamed:
                            Add(kvp.Value);
                            break;
                    }
                }
                else
                    Add(kvp.Value);
            }
        }

        public void Load()
        {
            // A null result means there is no saved text; the set is then cleared, which still
            // raises Changed.
            string text = TextConfigRW.Load(EXT_DATA_FILE_NAME);
            if (text != null)
            {
                EasyXmlReader xr = EasyXmlReader.FromXml(text);
                xr.EasyReadNode("ExtData", this);
            }
            else
                Clear();
        }
        /// <summary>
        /// Writes every symbol under an ExtData node through Write and hands the XML text to
        /// TextConfigRW under the file name Load reads.
        /// </summary>
        public void Save()
        {
            EasyXmlWriter xw = new EasyXmlWriter();
            xw.EasyWriteNode("ExtData", this);
            TextConfigRW.Save(xw.Xml, EXT_DATA_FILE_NAME);
        }

        private void fireChanged()
        {
            if (Changed != null)
                Changed(this);
        }

        private static ExtDataSymbolRepository ourInstance;
        /// <summary>
        /// Created on first access; that first call loads the file and registers with
        /// SymbolCategoryRegistry.
        /// </summary>
        public static ExtDataSymbolRepository Instance
        {
            get
            {
                if (ourInstance == null)
                    ourInstance = new ExtDataSymbolRepository();
                return ourInstance;
            }
        }
    }
}
