/*
 * Builds the CCS datasets from an XML configuration and keeps the live per-symbol records of each
 * one. CreateAllDataSets finds the XML in one of three places and strips '#' comments from it. It
 * then reads the field definitions, the CCS-name-to-field mappings and the dataset list, keeping
 * only datasets that have an exchange with an enabled entitlement code. Each CCSDataset shares one
 * CCSRecord per symbol, queues records for fetching, and applies XML update nodes to their field
 * values while scheduling the next refresh from the expiry. WinrosIniReader reads keys from the
 * "winros" section of winros.ini, and the certificate policy accepts a certificate only when no
 * problem code is reported.
 */
namespace DalleZo.Avalanche.CCS
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Xml;
    using System.Text.RegularExpressions;

    using DalleZo.Avalanche.RecordSuite;
    using DalleZo.Avalanche.Utility;
    using DalleZo.Utility;

    /// <summary>
    /// Fields must be registered before records are requested, because each new record is built
    /// from the AllFields array as it stands at that moment.
    /// </summary>
    internal class CCSDataset
    {
        #region Private Data Members

        private string myName = null;
        /// <summary>
        /// Maps the element name used in update XML to the RecordField it fills; ProcessUpdate
        /// looks up child nodes here.
        /// </summary>
        private Hashtable myFieldNamesMap = new Hashtable();
        /// <summary>
        /// Every registered field, mapped ones included, in the order added; new records are
        /// created with this list.
        /// </summary>
        private List<RecordField> myFields = new List<RecordField>();
        /// <summary>
        /// Only the fields added with isUnique set; exposed through UniqueFields.
        /// </summary>
        private List<RecordField> myNonStandardFields = new List<RecordField>();
        /// <summary>
        /// One record per symbol name; a repeated request returns the same record with its ref
        /// count raised.
        /// </summary>
        private Dictionary<string, CCSRecord> mySymbols = new Dictionary<string, CCSRecord>();
        /// <summary>
        /// Records waiting to be fetched: new records go to the front, records due for refresh go
        /// to the back.
        /// </summary>
        private List<CCSRecord> myRecordsToUpdate = new List<CCSRecord>();
        /// <summary>
        /// Keyed by field, each value is a Hashtable from extension to a second field that also
        /// receives the value when a record's Ext matches.
        /// </summary>
        private Hashtable myFieldMappingMap = new Hashtable();

        #endregion

        #region Ctor

        public CCSDataset(string name)
        {
            myName = name;
        }

        #endregion

        #region Public Interface

        #region Fields

        /// <summary>
        /// Re-registering a name replaces its map entry, but both lists keep the field from every
        /// call.
        /// </summary>
        public void AddField(string fieldName, RecordField field, bool isUnique = true)
        {
            myFieldNamesMap[fieldName] = field;
            myFields.Add(field);
            if (isUnique)
                myNonStandardFields.Add(field);
        }


        /// <summary>
        /// The mapped field is not entered in myFieldNamesMap, so it only gets values copied from
        /// originalField in ProcessUpdate; e.g. mapping (Price, "N", Alt) makes a record with Ext
        /// "N" receive the Price text in Alt as well.
        /// </summary>
        public void AddFieldMapping(RecordField originalField, string ext, RecordField mappedField, bool isUnique = true)
        {
            if (! myFieldMappingMap.ContainsKey(originalField))
                myFieldMappingMap[originalField] = new Hashtable();

            Hashtable fieldMap = myFieldMappingMap[originalField] as Hashtable;
            fieldMap[ext] = mappedField;

            myFields.Add(mappedField);
            if (isUnique)
                myNonStandardFields.Add(mappedField);
        }

        /// <summary>
        /// Returns a new array on each call, so callers cannot change the list through it.
        /// </summary>
        public RecordField[] AllFields
        {
            get
            {
                return myFields.ToArray();
            }
        }

        public RecordField[] UniqueFields
        {
            get
            {
                return myNonStandardFields.ToArray();
            }
        }

        public string Name
        {
            get
            {
                return myName;
            }
        }

        #endregion

        #region Records

        /// <summary>
        /// The ext is used only when the record is first created; a later call for the same symbol
        /// returns the existing record whatever ext is passed. New records are flagged IsUpdating
        /// and put at the front of the queue, so the next GetRecordsToUpdate hands them out first.
        /// </summary>
        public Record GetRecordFor(string symbolName, string ext)
        {
            CCSRecord rec = null;
            if (mySymbols.ContainsKey(symbolName))
            {
                rec = mySymbols[symbolName];
                rec.IncrementRefCount();
            }
            else
            {
                rec = new CCSRecord(this, symbolName, ext, AllFields);
                rec.IsUpdating = true;
                mySymbols[symbolName] = rec;
                myRecordsToUpdate.Insert(0, rec);
            }
            return rec;
        }

        /// <summary>
        /// Removes by symbol name only; if the record is still queued in myRecordsToUpdate, it
        /// stays there.
        /// </summary>
        public void OnRecordDisposed(CCSRecord record)
        {
            mySymbols.Remove(record.SymbolName);
        }

        /// <summary>
        /// Returns a snapshot array, so callers can iterate it while records are added or removed.
        /// </summary>
        public CCSRecord[] Records
        {
            get
            {
                var recs = new CCSRecord[mySymbols.Count];
                mySymbols.Values.CopyTo(recs, 0);
                return recs;
            }
        }

        /// <summary>
        /// Takes a run from the front of the queue, up to maxrecs, in which every record has the
        /// same "never updated" state as the first, and removes that run. Example: queue [new A,
        /// new B, updated C] with maxrecs 5 returns A and B, and C waits for the next call. With
        /// maxrecs 0 the loop stops at once and nothing is returned.
        /// </summary>
        public CCSRecord[] GetRecordsToUpdate(int maxrecs)
        {
            if (myRecordsToUpdate.Count == 0)
                return new CCSRecord[0]; // nothing to update

            var resultList = new ArrayList();
            // A null LastupdateTime marks a record never updated; batches never mix these with
            // refreshes.
            bool lastUpdateNull = myRecordsToUpdate[0].LastupdateTime == null;
            for(int i = 0; i < myRecordsToUpdate.Count; i++)
            {
                if (lastUpdateNull != (myRecordsToUpdate[i].LastupdateTime == null)
                    || resultList.Count == maxrecs)
                    break;
                resultList.Add(myRecordsToUpdate[i]);
            }

            // Removing exactly the returned count keeps the rest of the queue in its order.
            myRecordsToUpdate.RemoveRange(0, resultList.Count);
            return resultList.ToArray(typeof(CCSRecord)) as CCSRecord[];
        }

        /// <summary>
        /// Queues every record whose NextUpdateTime has passed and that is not already in flight;
        /// IsUpdating keeps a record from being queued twice until ProcessUpdate clears it. The
        /// count returned is the whole queue length, including records queued earlier.
        /// </summary>
        public int FindRecordsToUpdate()
        {
            foreach(var rec in mySymbols.Values)
                if (! rec.IsUpdating && rec.NextUpdateTime <= DateTime.UtcNow)
                {
                    rec.IsUpdating = true;
                    myRecordsToUpdate.Add(rec);
                }

            return myRecordsToUpdate.Count;
        }

        /// <summary>
        /// The update element must carry a "key" attribute naming a tracked symbol; otherwise it is
        /// ignored without any status change.
        /// </summary>
        public void ProcessUpdate(XmlNode update, string updTime)
        {
            XmlNode keyNode = update.Attributes.GetNamedItem("key");
            if (keyNode == null || ! mySymbols.ContainsKey(keyNode.Value))
                return;

            // Default refresh is one hour, and an unparsable expiry keeps 3600; e.g. expiry="60"
            // sets NextUpdateTime to now plus 60 seconds.
            int expiry = 3600;
            XmlNode expiryNode = update.Attributes.GetNamedItem("expiry");
            if (expiryNode != null)
                try { expiry = int.Parse(expiryNode.Value); }
                catch (Exception) {}

            CCSRecord rec = mySymbols[keyNode.Value];
            XmlNode statusNotOk = update.Attributes.GetNamedItem("status");
            // A missing status attribute or "ok" leaves the status as it was; any other value
            // becomes an Error carrying that text.
            if (statusNotOk != null && statusNotOk.Value != "ok")
                rec.SetStatus(StatusCode.Error, new SimpleStatusDescription(statusNotOk.Value));

            // Once this is non-null, GetRecordsToUpdate batches the record with refreshes, not
            // with new records.
            rec.LastupdateTime = updTime;
            rec.NextUpdateTime = DateTime.UtcNow + TimeSpan.FromSeconds(expiry);

            // Child element names pick the fields and unknown names are skipped; the same text
            // also goes to the field mapped for rec.Ext when one exists.
            var fieldValueMap = new Hashtable();
            foreach(XmlNode fieldNode in update.ChildNodes)
                if (myFieldNamesMap.ContainsKey(fieldNode.Name))
                {
                    var field = myFieldNamesMap[fieldNode.Name] as RecordField;
                    fieldValueMap[field] = fieldNode.InnerText;
                    if (myFieldMappingMap.ContainsKey(field))
                    {
                        Hashtable fieldMap = myFieldMappingMap[field] as Hashtable;
                        if (fieldMap.ContainsKey(rec.Ext))
                            fieldValueMap[fieldMap[rec.Ext]] = fieldNode.InnerText;
                    }
                }

            // Cleared even when no field matched, so FindRecordsToUpdate can queue the record
            // again after expiry; values are pushed only if at least one field matched.
            rec.IsUpdating = false;
            if (fieldValueMap.Count > 0)
                rec.UpdateFieldValues(fieldValueMap);
        }

        #endregion

        #endregion

        #region Utilities
        
        /// <summary>
        /// Accepts "mmm yyyy" (e.g. "mar 2015" gives March 2015) or "mm-dd-yy(yy)" /
        /// "mm/dd/yy(yy)"; input in any other form, or a year below 2000, gives
        /// Value.UndefinedDate.
        /// </summary>
        private Date ParseMonthYear(string my)
        {
            string[] monthNames = { "jan", "feb", "mar", "apr", "may", "jun",
                                    "jul", "aug", "sep", "oct", "nov", "dec" };

            my = my.Trim().ToLower();

            // "MMM __" format.
            if (Regex.IsMatch(my, @"^(jan|feb|mar|apr|may|jun|jul|aug|sep|oct|nov|dec) \d+$"))
            {
                string[] monthYear = my.ToLower().Trim().Split(' ');
                // The regex allows any number of year digits, so this check keeps only four-digit
                // years.
                if (monthYear.Length != 2 || monthYear[0].Length != 3 || monthYear[1].Length != 4)
                    return Value.UndefinedDate;

                // IndexOf returns -1 for an unknown name, so a month of 0 signals failure.
                int month = Array.IndexOf(monthNames, monthYear[0]) + 1;
                if (month == 0) // idx of array + 1
                    return Value.UndefinedDate;

                int year = -1;
                try { year = int.Parse(monthYear[1]); }
                catch (Exception) { year = -1; }
                
                if (year < 2000)
                    return Value.UndefinedDate;

                return new Date(year, month);
            }

            if (Regex.IsMatch(my, @"^\d{2}[-|/]\d{2}[-|/](\d{2}|\d{4})$"))
            {
                // "mm-dd-yyyy" or "mm/dd/yyyy" format (without the quotations of course).
                string[] ddmmyyyy = my.Split('-', '/');
                // The separator class also matches '|', which Split does not break on, so such
                // input yields a single part and returns UndefinedDate here.
                if (ddmmyyyy.Length != 3)
                    return Value.UndefinedDate;

                int dd = -1, mm = -1, yyyy = -1;
                // The first part is the month and the second the day; any parse failure resets all
                // three to -1 so the range checks below reject the input.
                try { mm = int.Parse(ddmmyyyy[0]); dd = int.Parse(ddmmyyyy[1]); yyyy = int.Parse(ddmmyyyy[2]); }
                catch (Exception) { dd = -1; mm = -1; yyyy = -1; }

                if (dd < 1 || dd > 31)
                    return Value.UndefinedDate;

                if (mm < 1 || mm > 12)
                    return Value.UndefinedDate;

                // Two-digit years are read as 20yy: "03/15/07" becomes 15 March 2007; four-digit
                // years below 2000 are rejected next.
                if (yyyy < 100)
                    yyyy += 2000;

                if (yyyy < 2000)
                    return Value.UndefinedDate;

                return new Date(yyyy, mm, dd);
            }

            return Value.UndefinedDate;
        }
        #endregion
    }

    internal class CCSDataSetCreator
    {
        #region User Interface
        
        /// <summary>
        /// Fills the caller's collections: svcUrl from the root's URL attribute, ext2DatasetMap for
        /// each enabled extension, datasets by name, and fieldsToAdd with the unique fields. The
        /// expected layout is a ccsdata root whose first child is recordfields, then ccsfields,
        /// then the dataset elements; if any of the first three is misplaced the method returns
        /// early, leaving the outputs partly filled.
        /// </summary>
        public static void CreateAllDataSets(ref string svcUrl,
                                             List<RecordField> fieldsToAdd,
                                             Dictionary<string, CCSDataset> ext2DatasetMap,
                                             Dictionary<string, CCSDataset> datasets)
        {
            XmlDocument doc = null;
            // Sources are tried in order: ccs.xml beside the assembly, then misc.tab in the
            // winros.ini FilePath folder, then the embedded resource. Each step runs only if the
            // one before gave no parsable document.
            FileInfo fi = new FileInfo(Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName, "ccs.xml"));
            if (fi.Exists)
                doc = XmlFromFile(fi.FullName);
            if (doc == null)
            {
                fi = new FileInfo(Path.Combine(WinrosIniReader.FilePath, "misc.tab"));
                if (fi.Exists)
                    doc = XmlFromFile(fi.FullName);
            }
            if (doc == null)
            {
                // The embedded resource is the last fallback, so doc is expected to be set after
                // this.
                Stream s = AvalancheResources.AvalancheXMLs.CCSData;
                doc = XmlFromStream(s);
                s.Close();
            }

            // Navigate the xml tree
            XmlNode ndRoot = doc.FirstChild;
            // The loader copies text only from the "<ccsdata" line on, so no XML declaration
            // precedes the root and FirstChild is the root element.
            if (ndRoot.Name.ToLower() != "ccsdata")
                return;

            // The indexer lookup of "URL" is case-sensitive, unlike the lowercased element-name
            // checks.
            if (ndRoot.Attributes.Count > 0 && ndRoot.Attributes["URL"] != null)
            {
                XmlAttribute urlAttr = ndRoot.Attributes["URL"];
                svcUrl = urlAttr.InnerText;
            }

            // Read in CCS field names
            XmlNode ndFields = ndRoot.FirstChild;
            if (ndFields.Name.ToLower() != "recordfields")
                return;

            // Field definitions keyed by their fieldname text; a repeated fieldname keeps the last
            // definition.
            Dictionary<string, RecordField> fieldNameMap = new Dictionary<string, RecordField>();
            foreach (XmlNode field in ndFields.ChildNodes)
            {
                // A definition is skipped unless it has exactly four child nodes and all four
                // properties are found; the type text is read, but every field is created as
                // string.
                if (field.ChildNodes.Count != 4)
                    continue;

                string fieldname = null, name = null, shortname = null, type = null;
                foreach (XmlNode property in field.ChildNodes)
                {
                    if (property.Name.ToLower() == "fieldname")
                        fieldname = property.InnerText;
                    else if (property.Name.ToLower() == "name")
                        name = property.InnerText;
                    else if (property.Name.ToLower() == "shortname")
                        shortname = property.InnerText;
                    else if (property.Name.ToLower() == "type")
                        type = property.InnerText;
                }

                if (fieldname == null || name == null || shortname == null || type == null)
                    continue;

                Type recordFieldType = typeof(string); // everything is a string, for now
                fieldNameMap[fieldname] = new RecordField(name, shortname, recordFieldType);
            }

            // Read in CCS-to-Avalanche Mapping information
            Dictionary<string, RecordField> uniqueFieldsMap = new Dictionary<string, RecordField>();
            // CCS names that reuse a standard field through override="yes"; these are registered
            // as non-unique.
            Dictionary<string, RecordField> mappedFieldsMap = new Dictionary<string, RecordField>();
            XmlNode ndMaps = ndFields.NextSibling;
            if (ndMaps.Name.ToLower() != "ccsfields")
                return;

            foreach (XmlNode map in ndMaps.ChildNodes)
            {
                // Each mapping needs exactly two children, ccsname and fieldname.
                if (map.ChildNodes.Count != 2)
                    continue;

                string ccsname = null, fieldname = null;
                foreach (XmlNode property in map.ChildNodes)
                {
                    if (property.Name.ToLower() == "ccsname")
                        ccsname = property.InnerText;
                    if (property.Name.ToLower() == "fieldname")
                        fieldname = property.InnerText;
                }

                if (ccsname == null || fieldname == null)
                    continue;

                // A fieldname defined in recordfields makes a unique field. Otherwise the mapping
                // counts only when its first attribute is override="yes" and fieldname.ToUpper()
                // equals a standard field's UpperName; all other mappings are dropped, some with a
                // trace message.
                if (fieldNameMap.ContainsKey(fieldname))
                    uniqueFieldsMap[ccsname] = fieldNameMap[fieldname];
                else
                {
                    if (map.Attributes.Count > 0 && map.Attributes[0].Name.ToLower() == "override"  && map.Attributes[0].InnerText.ToLower() == "yes")
                    {
                        // try to find in standard column mappings list
                        var allFields = StandardRecordFields.All;
                        RecordField foundStdField = null;
                        foreach (RecordField fld in allFields)
                            if (fld.UpperName == fieldname.ToUpper())
                            {
                                foundStdField = fld;
                                break;
                            }
                        if (foundStdField != null)
                                mappedFieldsMap[ccsname] = foundStdField;
                        else
                            System.Diagnostics.Trace.WriteLine("CCS: referenced undefined field named " + fieldname + " as mapped CCS field " + ccsname);
                    }
                }
            }

            // Read in the Dataset information
            for (XmlNode ndDataset = ndMaps.NextSibling; ndDataset != null; ndDataset = ndDataset.NextSibling)
            {
                // A dataset's first child must be a non-blank name element, or the whole element
                // is skipped.
                XmlNode ndName = ndDataset.FirstChild;
                if (ndName.Name.ToLower() != "name" || ndName.InnerText.Trim() == "")
                    continue;

                var ds = new CCSDataset(ndName.InnerText);
                bool addedDataset = false;

                // The exchanges element must be the second child; a dataset without it is never
                // enabled and is not kept.
                XmlNode ndExchanges = ndName.NextSibling;
                if (ndExchanges.Name.ToLower() == "exchanges")
                {
                    foreach (XmlNode exchange in ndExchanges)
                    {
                        if (exchange.Name.ToLower() != "exchange")
                            continue;

                        string ext = null, entitlement = null;
                        foreach (XmlNode node in exchange.ChildNodes)
                        {
                            if (node.Name.ToLower() == "extension")
                                ext = node.InnerText;
                            else if (node.Name.ToLower() == "entitlement")
                                entitlement = node.InnerText;
                        }

                        if (ext == null || entitlement == null)
                            continue;

                        // Entitlement is a comma-separated list, and the extension is mapped once
                        // any listed code is enabled; codes are passed to IsCodeEnabled as split,
                        // without trimming.
                        var entArray = entitlement.Split(',');
                        foreach (string code in entArray)
                        {
                            if (code.Trim() != "" && EnablementsHandler.Instance.IsCodeEnabled(code))
                            {
                                // A later dataset listing the same extension replaces this entry.
                                ext2DatasetMap[ext] = ds;
                                addedDataset = true;
                                break;
                            }
                        }
                    }
                }

                // Every enabled dataset receives the same full set of unique and mapped fields.
                if (addedDataset)
                {
                    foreach (string uname in uniqueFieldsMap.Keys)
                        ds.AddField(uname, uniqueFieldsMap[uname], true);
                    foreach (string mname in mappedFieldsMap.Keys)
                        ds.AddField(mname, mappedFieldsMap[mname], false);

                    // A dataset with the same name replaces any earlier one.
                    datasets[ds.Name] = ds;
                }
            }

            // fieldsToAdd gets the unique fields even if no dataset was enabled.
            fieldsToAdd.AddRange(uniqueFieldsMap.Values);
        }

        #endregion
        
        #region Utilities

        /// <summary>
        /// Any read error is swallowed and gives null, so the caller falls through to the next
        /// source.
        /// </summary>
        private static XmlDocument XmlFromFile(string fileName)
        {
            string data = null;
            StreamReader r = null;
            try
            {
                r = new StreamReader(fileName);
                data = r.ReadToEnd();
            }
            catch { }
            finally
            {
                if (r != null)
                    r.Close();
            }

            if (data == null)
                return null;

            return LoadXmlDataWhileRemovingComments(data);
        }

        /// <summary>
        /// Works like XmlFromFile; closing the StreamReader also closes the given stream.
        /// </summary>
        private static XmlDocument XmlFromStream(Stream stream)
        {
            string data = null;
            StreamReader r = null;
            try
            {
                r = new StreamReader(stream);
                data = r.ReadToEnd();
            }
            catch { }
            finally
            {
                if (r != null)
                    r.Close();
            }

            if (data == null)
                return null;

            return LoadXmlDataWhileRemovingComments(data);
        }

        /// <summary>
        /// Treats '#' up to the end of a line as a comment, skips everything before the line
        /// starting with "&lt;ccsdata", and stops at a line that is exactly "&lt;/ccsdata&gt;" once
        /// trimmed. Lines are joined without newlines; e.g. "&lt;name&gt;Gas&lt;/name&gt; # note"
        /// becomes "&lt;name&gt;Gas&lt;/name&gt;". Returns null if no closing line was found or the
        /// text does not parse.
        /// </summary>
        private static XmlDocument LoadXmlDataWhileRemovingComments(string data)
        {
            StringReader r = new StringReader(data);

            string line = r.ReadLine();
            StringBuilder sb = new StringBuilder();
            bool foundStart = false, foundEnd = false;
            while(line != null)
            {
                if (! foundStart)
                {
                    if (line.Trim().ToLower().StartsWith("<ccsdata"))
                    {
                        // A '#' anywhere cuts the line, including one inside a value or an
                        // attribute.
                        if (line.IndexOf("#") >= 0)
                            line = line.Substring(0, line.IndexOf("#")).Trim();
                        sb.Append(line);
                        foundStart = true;
                    }
                }
                else
                {
                    if (line.IndexOf("#") >= 0)
                        line = line.Substring(0, line.IndexOf("#")).Trim();
                    if (line.Length > 0)
                        sb.Append(line);
                    // Checked after the cut, so "</ccsdata> # end" also ends the scan.
                    if (line.Trim().ToLower() == "</ccsdata>")
                    {
                        foundEnd = true;
                        break;
                    }
                }

                line = r.ReadLine();
            }

            r.Close();

            XmlDocument doc = null;
            if (sb.Length > 0 && foundEnd)
            {
                doc = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while loading.
                doc.XmlResolver = null;
                try { doc.LoadXml(sb.ToString()); }
                catch (Exception) { doc = null; }
            }

            return doc;
        }

        /// <summary>
        /// Builds the fixed "Amerex" layout in code, and any other name returns null. The
        /// dataset-specific fields are added as unique, while DESCRIPTION and [ENDDATE] reuse
        /// standard fields as non-unique.
        /// </summary>
        public static CCSDataset Create(string dataSetName)
        {
            if (dataSetName == "Amerex")
            {
                CCSDataset ds = new CCSDataset("Amerex");
                var Market = new RecordField("AM Market", "Mkt", typeof(string));
                var Region = new RecordField("AM Region", "Rgn", typeof(string));
                var Pipeline = new RecordField("AM Pipeline", "PLine", typeof(string));
                var DeliveryPoint = new RecordField("AM DeliveryPoint", "DelPt", typeof(string));
                var DelPtPL = new RecordField("AM DelPt/Pl", "DP/P", typeof(string));
                var Term = new RecordField("AM Term", "Term", typeof(string));
                var EnergyType = new RecordField("AM EnergyType", "EnType", typeof(string));
                var StartDate = new RecordField("AM StartDate", "SDate", typeof(string));
                var EndDate = new RecordField("AM EndDate", "EDate", typeof(string));

                ds.AddField("MARKET", Market, true);
                ds.AddField("REGION", Region, true);
                ds.AddField("DELIVERY_PIPELINE", DelPtPL, true);
                ds.AddField("TERM", Term, true);
                ds.AddField("TYPE", EnergyType, true);
                ds.AddField("STARTDATE", StartDate, true);
                ds.AddField("ENDDATE", EndDate, true);
                ds.AddField("DESCRIPTION", StandardRecordFields.DESCRIPTION, false);
                ds.AddField("[ENDDATE]", StandardRecordFields.EXPIRATION, false);

                return ds;
            }
            return null;
        }

        #endregion
    }

    /// <summary>
    /// ServicePointManager consults this legacy policy hook; a nonzero certificateProblem means the
    /// platform found a problem with the server certificate.
    /// </summary>
    internal class MyCertificateValidation : System.Net.ICertificatePolicy
    {

        public bool CheckValidationResult(System.Net.ServicePoint srvPoint, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Net.WebRequest request, int certificateProblem)
        {
            return certificateProblem == 0;
        }

    }

    internal class WinrosIniReader
    {
        public static string FilePath
        {
            get
            {
                return Read("FilePath");
            }
        }
        
        /// <summary>
        /// Reads the key from the winros section, and a missing key gives the empty default.
        /// Because the file name has no path, GetPrivateProfileString looks for it in the Windows
        /// directory, and values are cut to fit the 256-byte buffer.
        /// </summary>
        public static string Read(string key)
        {
            // winros.ini is read through kernel32, which only Windows has; elsewhere there is no
            // such file, so every key is missing.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return "";
            byte[] buffer = new byte[256];
            GetPrivateProfileString("winros", key, "", buffer, buffer.Length, "winros.ini");
            string res = Encoding.UTF8.GetString(buffer);
            // The unused tail of the buffer stays zero, so NUL characters are removed before
            // trimming.
            return res.Replace("\0", "").Trim();
        }

        /// <summary>
        /// Strings are marshaled as ANSI, and the API writes its result into the caller's byte
        /// buffer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, byte[] returnedString, int nSize,
           string lpFileName);
    }
}
