/*
 * Loads brand records once, in the static constructor of CompanyInfoSet, from an embedded XML
 * resource. The default brand is chosen in this order: the brand saved under the current user's
 * registry key if a record has it, then the root's Default attribute if a record has it, then the
 * first record. CompanyInfoRecord parses one element into a Brand and optional text fields.
 * CompanyInfo reads names from whichever record DefaultRecord returns. SetEnablements maps product
 * flags to a brand code, saves it to the registry when it differs, and assigns DefaultBrand, which
 * raises DefaultBrandChanged on a real change.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Xml;
using Microsoft.Win32;

namespace AvalancheResources
{
    internal class CompanyInfoRecord
    {
        public CompanyInfoRecord (XmlNode node)
        {
            XmlAttribute xmlAttribute = node.Attributes["Brand"];
            if (xmlAttribute == null)
            {
                // This exception ends the whole load, because it propagates through LoadXml into
                // the static constructor, which swallows it.
                throw new ApplicationException("Brand attribute not specified in CompanyInfo record");
            }
            Brand = xmlAttribute.InnerText;

            // Child elements are matched by exact name. Unknown names are ignored, absent ones
            // leave their field null, and a repeated name keeps its last value.
            foreach (XmlNode cNode in node)
            {
                if (cNode.Name == "CompanyName")
                {
                    CompanyName = cNode.InnerText;
                }
                else if (cNode.Name == "ProductName")
                {
                    ProductName = cNode.InnerText;
                }
                else if (cNode.Name == "FullProductName")
                {
                    FullProductName = cNode.InnerText;
                }
                else if (cNode.Name == "ErrorLogo")
                {
                    ErrorLogo = cNode.InnerText;
                }
                else if (cNode.Name == "LoginLogo")
                {
                    LoginLogo = cNode.InnerText;
                }
                else if (cNode.Name == "SplashLogo")
                {
                    SplashLogo = cNode.InnerText;
                }
                else if (cNode.Name == "HelpAboutLogo")
                {
                    HelpAboutLogo = cNode.InnerText;
                }
            }
        }

        public string Brand;
        public string CompanyName;
        public string ProductName;
        public string FullProductName;
        public string ErrorLogo;
        public string LoginLogo;
        public string SplashLogo;
        public string HelpAboutLogo;
    }

    public class CompanyInfoSet
    {
        static CompanyInfoSet ()
        {
            // Any failure is swallowed here. If it happens before the array is assigned,
            // ourCompanyInfoRecords stays null, and every member that loops over it then throws
            // NullReferenceException.
            try
            {
                LoadXml();
                DetermineDefaultBrand();
            }
            catch (Exception)
            {
            }
        }

        private static void LoadXml()
        {
            Stream defaultLogoStream = EmbeddedResourceLoader.GetEmbeddedResourceStream("XMLs.CompanyInfoSet.xml");
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(defaultLogoStream);
            ArrayList arrayList = new ArrayList();
            // Only top-level nodes named CompanyInfos are read. Every child node of such an
            // element is parsed as a record, whatever its name.
            foreach (XmlNode node in xmlDocument.ChildNodes)
            {
                if (node.Name == "CompanyInfos")
                {
                    XmlAttribute xmlAttribute = node.Attributes["Default"];
                    if (xmlAttribute != null)
                    {
                        // With several CompanyInfos elements, the last Default attribute wins and
                        // the records of all of them are collected.
                        ourXmlDefaultBrand = xmlAttribute.Value;
                    }
                    foreach (XmlNode cNode in node)
                    {
                        CompanyInfoRecord record = new CompanyInfoRecord(cNode);
                        arrayList.Add(record);
                    }
                }
            }
            // Records keep their document order, which makes the first element the final fallback
            // brand.
            ourCompanyInfoRecords = (CompanyInfoRecord[]) arrayList.ToArray(typeof(CompanyInfoRecord));
        }

        private static void DetermineDefaultBrand()
        {
            // Reading this property opens or creates the registry key. The value is cached so that
            // SetEnablements can skip writes that would change nothing.
            ourRegistyDefaultBrand = RegistryDefaultBrand;
            if (ourRegistyDefaultBrand != null)
            {
                foreach (CompanyInfoRecord record in ourCompanyInfoRecords)
                {
                    // The saved brand counts only if it matches a record's Brand exactly, by
                    // case-sensitive ordinal comparison. An unknown saved brand falls through to
                    // the XML default.
                    if (record.Brand == ourRegistyDefaultBrand)
                    {
                        ourDefaultBrand = ourRegistyDefaultBrand;
                        return;
                    }
                }
            }
            if (ourXmlDefaultBrand != null)
            {
                foreach (CompanyInfoRecord record in ourCompanyInfoRecords)
                {
                    if (record.Brand == ourXmlDefaultBrand)
                    {
                        ourDefaultBrand = ourXmlDefaultBrand;
                        return;
                    }
                }
            }
            // When neither stored choice matches, the first record wins. With no records the
            // default brand is null.
            if (ourCompanyInfoRecords.Length > 0)
            {
                ourDefaultBrand = ourCompanyInfoRecords[0].Brand;
            }
            else
            {
                ourDefaultBrand = null;
            }
        }

        internal static CompanyInfoRecord DefaultRecord
        {
            get
            {
                // The DefaultBrand setter does not check its value against the records, so a brand
                // with no record falls back to the first record here. The getter returns null only
                // when there are no records.
                foreach (CompanyInfoRecord record in ourCompanyInfoRecords)
                {
                    if (record.Brand == ourDefaultBrand)
                    {
                        return record;
                    }
                }
                if (ourCompanyInfoRecords.Length > 0)
                {
                    return ourCompanyInfoRecords[0];
                }
                return null;
            }
        }

        internal static string DefaultBrand
        {
            get
            {
                return ourDefaultBrand;
            }
            set
            {
                // Assigning the current value raises nothing. The event is raised with null for
                // both sender and args.
                if (value != ourDefaultBrand)
                {
                    ourDefaultBrand = value;
                    if (DefaultBrandChanged != null)
                    {
                        DefaultBrandChanged(null,null);
                    }
                }
            }
        }

        internal static event EventHandler DefaultBrandChanged;

        public static string RegistryDefaultBrand
        {
            get
            {
                // CreateSubKey opens the key or creates it, so even reading writes the key if it
                // is missing. GetValue returns null when the value is absent.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\DalleZo\\Workstation\\CompanyInfo"))
                {
                    return (string) key.GetValue("DefaultBrand");
                }
            }
            set
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\DalleZo\\Workstation\\CompanyInfo"))
                {
                    if (value != null)
                    {
                        key.SetValue("DefaultBrand",value);
                    }
                    else
                    {
                        // Passing false makes deleting an absent value a no-op rather than an
                        // exception.
                        key.DeleteValue("DefaultBrand",false);
                    }
                }
            }
        }

        public static void ClearRegistryDefaultBrand()
        {
            RegistryDefaultBrand = null;
        }

        public static string[] AvailableDefaultBrands
        {
            get
            {
                ArrayList arrayList = new ArrayList();
                foreach (CompanyInfoRecord record in ourCompanyInfoRecords)
                {
                    if (record.Brand != null)
                    {
                        arrayList.Add(record.Brand);
                    }
                }
                return (string[])arrayList.ToArray(typeof(string));
            }
        }   

        public static void SetEnablements (bool isBaseWorkstation, bool isAg, bool isOptionSource, bool isEnergy)
        {
            string defaultBrand;
            // The flags are checked in order of precedence. For example, isAg=true with
            // isEnergy=true gives "WS_AG", and isOptionSource=true with isBaseWorkstation=false
            // gives "OS".
            if (isAg)
            {
                defaultBrand = "WS_AG";
            }
            else if (isEnergy)
            {
                defaultBrand = "WS_NRG";
            }
            else if (isOptionSource && !isBaseWorkstation)
            {
                defaultBrand = "OS";
            }
            else if (isOptionSource && isBaseWorkstation)
            {
                defaultBrand = "WS_OS";
            }
            else
            {
                defaultBrand = "WS";
            }

            // The registry is written only when the code differs from the cached registry value.
            // The cache is then updated, so repeating the same flags causes no further writes.
            if (defaultBrand != ourRegistyDefaultBrand)
            {
                RegistryDefaultBrand = defaultBrand;
                ourRegistyDefaultBrand = defaultBrand;
            }
            // Assigning through the property raises DefaultBrandChanged only when the brand
            // actually changes.
            DefaultBrand = defaultBrand;
        }
        
        private static CompanyInfoRecord[] ourCompanyInfoRecords;
        private static string ourXmlDefaultBrand;
        /// <summary>
        /// Holds the registry value read at startup, and is updated after each write from
        /// SetEnablements.
        /// </summary>
        private static string ourRegistyDefaultBrand;
        private static string ourDefaultBrand;
    }

    public class CompanyInfo
    {
        /// <summary>
        /// Each getter throws NullReferenceException when DefaultRecord is null, which happens when
        /// no records were loaded.
        /// </summary>
        public static string CompanyName {get {return CompanyInfoSet.DefaultRecord.CompanyName;}}
        public static string ProductName {get {return CompanyInfoSet.DefaultRecord.ProductName;}}
        public static string FullProductName {get {return CompanyInfoSet.DefaultRecord.FullProductName;}}
    }
}
