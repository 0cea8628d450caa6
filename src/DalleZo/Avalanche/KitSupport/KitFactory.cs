/*
 * Discovers kit creator methods by reflection, pairs them with the kits listed in a KitConfig.xml
 * file in the executable's directory, and creates a kit or lets the user pick one. Creator methods
 * are static methods that return Kit and are marked with KitCreatorMethodAttribute. They are
 * handed to the ReflectionCache through RCEnumerate and read back as cached items. The
 * configuration is loaded once, the first time KitConfigRecords is read, and a failed load is
 * recorded in IsError and ErrorMessage instead of being retried.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Utility.ReflectionCache;
using System.Xml;

namespace DalleZo.Avalanche.KitSupport
{
    public class KitFactory : IReflectionCacheUser
    {
        /// <summary>
        /// One configured kit: its ID from the config file, its display name (the Name element, or
        /// the ID when that is absent) and the creator method whose attribute ID matched.
        /// </summary>
        private class KitConfigRecord
        {
            public readonly string ID;
            public readonly string Name;
            public readonly MethodInfo MethodInfo;

            public KitConfigRecord(string id, string name, MethodInfo methodInfo)
            {
                ID = id;
                Name = name;
                MethodInfo = methodInfo;
            }
        }

        MethodInfo[] myKitCreatorMethods = null;
        static KitFactory ourInstance = null;
        KitConfigRecord[] myKitConfigRecords = null;
        string myDefaultKitId = null;
        bool myIsError = false;
        string myErrorMessage = null;

        public KitFactory()
        {
            // Looking up any ID forces the config load, which also fills myDefaultKitId.
            // DefaultKitId checks that field before ContainsKitId could trigger the load, so
            // without this it would stay null.
            FindKitConfigRecordForId("*");  // enough initialization
        }

        #region IReflectionCacheUser Members

        /// <summary>
        /// Describes each discovered creator method by its declaring type and method name, the form
        /// the reflection cache stores and GetCachedMethods rebuilds from.
        /// </summary>
        public RCItemInfo[] RCEnumerate()
        {
            MethodInfo[] mets = FindKitCreatorMethods();

            ArrayList rcItems = new ArrayList();
            foreach (MethodInfo met in mets)
            {
                rcItems.Add(new RCMemberInfo(met.DeclaringType, met.Name));
            }
            return (RCItemInfo[])rcItems.ToArray(typeof(RCItemInfo));
        }

        public string RCClassName
        {
            get { return "KitFactory"; }
        }

        #endregion

        /// <summary>
        /// Lists the record IDs in config file order, or an empty array when the config failed to
        /// load. DefinedKitNames uses the same order, so an index into one also selects the
        /// matching entry in the other.
        /// </summary>
        public string[] DefinedKitIDs
        {
            get
            {
                ArrayList result = new ArrayList();

                if (KitConfigRecords != null)
                {
                    foreach (KitConfigRecord rec in KitConfigRecords)
                    {
                        result.Add(rec.ID);
                    }
                }

                return (string[])result.ToArray(typeof(string));
            }
        }

        public string[] DefinedKitNames
        {
            get
            {
                ArrayList result = new ArrayList();

                if (KitConfigRecords != null)
                {
                    foreach (KitConfigRecord rec in KitConfigRecords)
                    {
                        result.Add(rec.Name);
                    }
                }

                return (string[])result.ToArray(typeof(string));
            }
        }

        public bool ContainsKitId(string kitId)
        {
            return FindKitConfigRecordForId(kitId) != null;
        }

        /// <summary>
        /// Returns null for a null or unknown ID. Otherwise it calls the static creator with no
        /// arguments and returns the result when that result is a Kit.
        /// </summary>
        public Kit CreateKit(string kitId)
        {
            KitConfigRecord rec = FindKitConfigRecordForId(kitId);
            if (rec == null)
            {
                return null;
            }
            return rec.MethodInfo.Invoke(null, null) as Kit;
        }

        public string DefaultKitId
        {
            // The DefaultKit attribute counts only when it names a loaded record, matched exactly
            // or ignoring case. The value is returned as it was written, and CreateKit resolves
            // its case again.
            get { return (myDefaultKitId != null && ContainsKitId(myDefaultKitId)) ? myDefaultKitId : null; }
        }

        public bool IsError
        {
            get { return myIsError; }
        }

        public string ErrorMessage
        {
            get { return myErrorMessage; }
        }

        /// <summary>
        /// Walks every type of each local assembly and keeps static methods, public or not, whose
        /// return type is exactly Kit and that carry KitCreatorMethodAttribute declared directly on
        /// them.
        /// </summary>
        private static MethodInfo[] FindKitCreatorMethods()
        {
            ArrayList mets = new ArrayList();
            foreach (Assembly ass in ReflectionCache.Instance.GetLocalAssemblies())
            {
                Type[] types = ass.GetTypes();
                foreach (Type type in types)
                {
                    MethodInfo[] methods = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    foreach (MethodInfo met in methods)
                    {
                        if (met != null && met.IsStatic && met.MemberType == MemberTypes.Method && met.ReturnType == typeof(Kit))
                        {
                            object[] attrs = met.GetCustomAttributes(typeof(KitCreatorMethodAttribute), false);
                            if (attrs.Length > 0)
                            {
                                mets.Add(met);
                            }
                        }
                    }
                }
            }
            return (MethodInfo[])mets.ToArray(typeof(MethodInfo));
        }

        /// <summary>
        /// Rebuilds MethodInfo objects from the cached items. Each RCMemberInfo gives a type and a
        /// member name, which are resolved again as a static method, and items of any other kind
        /// are skipped.
        /// </summary>
        private MethodInfo[] GetCachedMethods()
        {
            ArrayList mets = new ArrayList();

            RCItemInfo[] rcItems = ReflectionCache.Instance.GetRCItems(this);
            foreach (RCItemInfo item in rcItems)
            {
                RCMemberInfo memInfo = item as RCMemberInfo;
                if (memInfo != null)
                {
                    Type type = item.CreateType();
                    MethodInfo met = type.GetMethod(memInfo.MemberName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    mets.Add(met);
                }
            }
            return (MethodInfo[])mets.ToArray(typeof(MethodInfo));
        }

        private MethodInfo[] KitCreatorMethods
        {
            get
            {
                if (myKitCreatorMethods == null)
                {
                    myKitCreatorMethods = GetCachedMethods();
                }
                return myKitCreatorMethods;
            }
        }

        /// <summary>
        /// Compares the ID with every KitCreatorMethodAttribute on every creator method,
        /// upper-casing both sides when not case sensitive. The first match in method order wins.
        /// </summary>
        private MethodInfo FindMethodInfoForKitId(string kitId, bool caseSensitive)
        {
            if (kitId == null)
            {
                return null;
            }
            string realKitId = caseSensitive ? kitId : kitId.ToUpper();
            foreach (MethodInfo met in KitCreatorMethods)
            {
                object[] attrs = met.GetCustomAttributes(typeof(KitCreatorMethodAttribute), false);
                if (attrs != null)
                {
                    foreach (KitCreatorMethodAttribute attr in attrs)
                    {
                        string realAttrId = caseSensitive ? attr.ID : attr.ID.ToUpper();
                        if (realKitId == realAttrId)
                        {
                            return met;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// For example, a config ID "demo" and an attribute ID "Demo" fail the exact pass and then
        /// match in the second pass, where both become "DEMO".
        /// </summary>
        private MethodInfo FindMethodInfoForKitId(string kitId)
        {
            // fast in success and slow in unfortunate case
            MethodInfo result = FindMethodInfoForKitId(kitId, true);
            if (result == null)
            {
                result = FindMethodInfoForKitId(kitId, false);
            }
            return result;
        }

        public static KitFactory Instance
        {
            get
            {
                if (ourInstance == null)
                {
                    ourInstance = new KitFactory();
                }
                return ourInstance;
            }
        }

        public string ChooseKitId()
        {
            // A negative index means nothing was chosen and gives null, which CreateKit turns into
            // a null kit.
            int idx = InputBox.ChooseOne("Choose kit", DefinedKitNames, 0, null);
            return (idx < 0) ? null : DefinedKitIDs[idx];
        }

        /// <summary>
        /// Order of precedence: an explicit ID (or "?" to prompt), then a valid config default,
        /// then the only defined kit, then a prompt when there are several. With no kits, an error
        /// box is shown and null is returned. An explicit ID that matches no record also gives
        /// null.
        /// </summary>
        public Kit ChooseAndCreateKit(string forcedKitId)
        {
            if (forcedKitId != null)
            {
                if (forcedKitId == "?")
                {
                    return CreateKit(ChooseKitId());
                }
                return CreateKit(forcedKitId);
            }
            if (DefaultKitId != null)
            {
                return CreateKit(DefaultKitId);
            }
            string[] idents = DefinedKitIDs;
            if (idents.Length == 0)
            {
                MessageBox.Show("No kit defined", "Error initializing kit", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            else if (idents.Length == 1)
            {
                return CreateKit(idents[0]);
            }
            else
            {
                return CreateKit(ChooseKitId());
            }
        }

        private static string ConfigFilePath
        {
            get
            {
                FileInfo myExec = new FileInfo(Application.ExecutablePath);
                return Path.Combine(myExec.DirectoryName, "KitConfig.xml");
            }
        }

        /// <summary>
        /// Uses the document's KitConfig element: its DefaultKit attribute, and each Kit child that
        /// has an ID attribute and an optional Name child. Any exception, such as a missing file or
        /// malformed XML, returns false with the exception message.
        /// </summary>
        private bool LoadKitConfig(out KitConfigRecord[] records, out string defaultKitId, out string errMessage)
        {
            records = null;
            defaultKitId = null;
            errMessage = null;

            ArrayList idents = new ArrayList();

            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver set, the loader does not fetch external resources, such as
                // DTDs, that the document refers to.
                doc.XmlResolver = null;
                doc.Load(ConfigFilePath);

                foreach (XmlNode outerNode in doc.ChildNodes)
                {
                    if (outerNode.NodeType == XmlNodeType.Element && outerNode.Name == "KitConfig")
                    {
                        XmlAttribute defaultAttr = outerNode.Attributes["DefaultKit"];
                        if (defaultAttr != null)
                        {
                            defaultKitId = defaultAttr.Value;
                        }

                        foreach (XmlNode node in outerNode.ChildNodes)
                        {
                            if (node.NodeType == XmlNodeType.Element && node.Name == "Kit")
                            {
                                XmlAttribute idAttr = node.Attributes["ID"];
                                string id = idAttr != null ? idAttr.Value : null;
                                // The name defaults to the ID, and when there are several Name
                                // elements the last one wins.
                                string name = id;
                                foreach (XmlNode child in node.ChildNodes)
                                {
                                    if (child.NodeType == XmlNodeType.Element && child.Name == "Name")
                                    {
                                        name = child.InnerText;
                                    }
                                }
                                if (id != null)
                                {
                                    // Kits with no ID, or with no matching creator method, are
                                    // left out of the records without any error.
                                    MethodInfo methodInfo = FindMethodInfoForKitId(id);
                                    if (methodInfo != null)
                                    {
                                        idents.Add(new KitConfigRecord(id, name, methodInfo));
                                    }
                                }
                            }
                        }
                        break;
                    }
                }
                records = (KitConfigRecord[])idents.ToArray(typeof(KitConfigRecord));
                return true;
            }
            catch (Exception ex)
            {
                errMessage = ex.Message;
                return false;
            }
        }

        private KitConfigRecord[] KitConfigRecords
        {
            get
            {
                // Loads at most once. A success leaves a non-null array, possibly empty, and a
                // failure sets myIsError, so neither case reloads. After a failure this returns
                // null.
                if (myKitConfigRecords == null && !myIsError)
                {
                    myIsError = !LoadKitConfig(out myKitConfigRecords, out myDefaultKitId, out myErrorMessage);
                }
                return myKitConfigRecords;
            }
        }

        /// <summary>
        /// Runs an exact pass first and then a case-insensitive pass using ToUpper. Record IDs are
        /// never null because LoadKitConfig skips kits that have no ID.
        /// </summary>
        private KitConfigRecord FindKitConfigRecordForId(string kitId)
        {
            if (kitId == null)
            {
                return null;
            }
            KitConfigRecord[] records = KitConfigRecords;
            if (records == null)
            {
                return null;
            }
            foreach (KitConfigRecord rec in records)
            {
                if (rec.ID == kitId)
                {
                    return rec;
                }
            }
            foreach (KitConfigRecord rec in records)
            {
                if (rec.ID.ToUpper() == kitId.ToUpper())
                {
                    return rec;
                }
            }
            return null;
        }

    }
}
