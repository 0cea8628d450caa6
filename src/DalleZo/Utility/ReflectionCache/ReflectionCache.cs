/*
 * Keeps the results of reflection scans in ReflectionManifest.xml next to the executable. Each
 * IReflectionCacheUser's RCItemInfo list is stored under its RCClassName, beside a DllsData list
 * of file names and versions. Init drops the user lists when that DLL list differs from the
 * directory. GetRCItems returns a cached list, or enumerates and flags it; Update saves flagged
 * changes, and Recreate rebuilds everything. LoadFromFile and Init need the manifest, since
 * loading throws when it is absent.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using DalleZo.Utility.Serialization;

namespace DalleZo.Utility.ReflectionCache
{
    #region RCItemInfo
    /// <summary>
    /// Refers to a type by assembly full name and type full name as strings, so it can be
    /// serialized and resolved in a later run.
    /// </summary>
    [Serializable]
    public class RCItemInfo
    {
        #region Fields
        public readonly string AssemblyName;
        public readonly string TypeName;
        #endregion //Fields

        #region Constructor
        public RCItemInfo(Type type)
        {
            AssemblyName = type.Assembly.FullName;
            TypeName = type.FullName;
        }
        #endregion //Constructor

        #region Misc
        /// <summary>
        /// Prefers an already loaded assembly with exactly the same full name, and only then tries
        /// LoadWithPartialName. Returns null when the assembly cannot be loaded or lacks the type.
        /// </summary>
        public Type CreateType()
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                if (assembly.FullName == AssemblyName)
                    return assembly.GetType(TypeName);
            }

            Assembly res;
            try
            {
                res = Assembly.LoadWithPartialName(AssemblyName);
            }
            catch
            {
                res = null;
            }
            if (res != null)
            {
                try
                {
                    return res.GetType(TypeName);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        #endregion
    }
    #endregion //RCItemInfo

    #region RCMemberInfo
    /// <summary>
    /// Adds a member name to the type reference; nothing here resolves the member.
    /// </summary>
    [Serializable]
    public class RCMemberInfo: RCItemInfo
    {
        #region Fields
        public readonly string MemberName;
        #endregion Fields

        #region Constructor
        public RCMemberInfo(Type type, string field) : base(type) { MemberName = field; }
        #endregion //Constructor
    }
    #endregion //RCMemberInfo

    #region DllVersion
    /// <summary>
    /// Records a file's name without its directory and its file version string, which can be null
    /// when the file has no version resource.
    /// </summary>
    [Serializable]
    struct DllInfo
    {
        #region Fields
        public readonly string Name;
        public readonly string Version;
        #endregion //Fields

        #region Constructor
        public DllInfo(string name, FileVersionInfo version)
        {
            Name = Path.GetFileName(name);
            Version = version.FileVersion;
        }
        #endregion //Constructor
    }
    /// <summary>
    /// Gives generated lists a fixed name order, so CheckExecutables can compare them index by
    /// index.
    /// </summary>
    class DllInfoComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            return string.Compare(((DllInfo) x).Name, ((DllInfo) y).Name);
        }
    }
    #endregion //DllVersion

    #region RCUpdater

    #region IReflectionCacheUser
    public interface IReflectionCacheUser
    {
        string RCClassName { get; }
        RCItemInfo[] RCEnumerate();
    }
    #endregion // IReflectionCacheUser

    public class ReflectionCache
    {
        #region Fields
        public static readonly ReflectionCache Instance = new ReflectionCache();

        private ArrayList myUsers = new ArrayList();
        /// <summary>
        /// Key DllsData holds the DllInfo[] of the executable directory; every other key holds an
        /// RCItemInfo[] for one user's RCClassName.
        /// </summary>
        private NamedValues myItems = new NamedValues("Data");
        private DllInfo[] myGeneratedDllInfo;
        private Assembly[] myLocalAssemblies;
        /// <summary>
        /// Set when cached items differ from what is saved; Update writes only while it is true.
        /// </summary>
        bool myShouldUpdate = false;
        #endregion //Fields

        #region Constructor
        public ReflectionCache() {}
        #endregion //Constructor

        #region API
        public void LoadFromFile()
        {
            LoadData();
        }

        /// <summary>
        /// Rebuilds the DLL list and every registered user's entry regardless of saved state, then
        /// writes the manifest, ignoring save failures.
        /// </summary>
        public void Recreate()
        {
            myItems = new NamedValues("Data");
            myItems["DllsData"] = GenerateDllsData();
            foreach (object user in myUsers)
            {
                string key = ((IReflectionCacheUser) user).RCClassName;
                Param.Check(key != null && key.Trim() != "");
                myItems[key] = ((IReflectionCacheUser) user).RCEnumerate();
            }

            try
            {
                SaveData();
            }
            // Silently ignore all errors ...
            catch (Exception) {}
        }

        /// <summary>
        /// If CheckExecutables finds a mismatch it has already stored the fresh list. Only that
        /// entry is kept, so each user's items are enumerated again on demand and saved by Update.
        /// </summary>
        public void Init()
        {
            LoadData();
            myShouldUpdate = !CheckExecutables();
            if (myShouldUpdate)
            {
                object o = myItems["DllsData"];
                myItems = new NamedValues("Data");
                myItems.Add("DllsData", o);
            }
        }

        public void Register(IReflectionCacheUser user)
        {
            Param.NotNull(user);
            // Registering the same user twice keeps a single entry.
            if (!myUsers.Contains(user))
                myUsers.Add(user);
        }

        public RCItemInfo[] GetRCItems(IReflectionCacheUser user)
        {
            Param.NotNull(user);
            Param.Check(user.RCClassName != null && user.RCClassName.Trim() != "");
            // A missing entry is enumerated now and flagged, so the next Update writes it out.
            if (myItems[user.RCClassName] == null)
            {
                myItems[user.RCClassName] = user.RCEnumerate();
                myShouldUpdate = true;
            }
            return (RCItemInfo[]) myItems[user.RCClassName];
        }

        public void Update()
        {
            if (myShouldUpdate)
            {
                foreach (object user in myUsers)
                {
                    string key = ((IReflectionCacheUser) user).RCClassName;
                    Param.Check(key != null && key.Trim() != "");
                    // Only missing entries are enumerated; cached ones are kept.
                    if (myItems[key] == null)
                        myItems[key] = ((IReflectionCacheUser) user).RCEnumerate();
                }

                try
                {
                    SaveData();
                }
                // Silently ignore all errors ...
                catch (Exception) {}

                // Cleared whether or not the write succeeded.
                myShouldUpdate = false;
            }
        }

        /// <summary>
        /// Loads every managed assembly named in DllsData, or in a fresh scan if none is stored.
        /// The array is cached for this object's lifetime, so later directory changes are not seen.
        /// </summary>
        public Assembly[] GetLocalAssemblies()
        {
            if (myLocalAssemblies != null)
                return myLocalAssemblies;

            ArrayList ret = new ArrayList();
            DllInfo[] localDlls = (DllInfo[])myItems["DllsData"];
            if (localDlls == null)
                localDlls = GenerateDllsData();

		  // Holds the last path passed to LoadFile, for the error message below.
		  string name = "<none>";
            foreach (DllInfo info in localDlls)
            {
                try
                {
                    string curName = Path.Combine(ExecutableDirectory, info.Name);
                    if (isManaged(curName))
                    {
                        // Skips names starting with interop. or axinterop. in any letter case.
                        if (!(info.Name.ToLower().StartsWith("interop.") || info.Name.ToLower().StartsWith("axinterop.")))
                        {
						name = curName;
                              Assembly assembly = Assembly.LoadFile(curName);
                              ret.Add(assembly);
                        }
                    }
                }
                catch (BadImageFormatException)
                {
                    // We have got non-dotNet assembly, which is correct, just ignoring
                }
                catch (Exception e)
                {
                    throw new ApplicationException("Error while processing assembly: " + name, e);
                }
            }
            myLocalAssemblies = (Assembly[]) ret.ToArray(typeof(Assembly));
            return myLocalAssemblies;
        }

        /// <summary>
        /// Decides from the first 4096 bytes whether a file is a .NET image. It returns false
        /// rather than throwing on any error, including a header offset beyond the bytes read.
        /// </summary>
        public static bool isManaged(string filename)
        {
            Param.NotNull(filename);
            try {
                byte[] bytes = new byte[4096];
                FileInfo fi = new FileInfo(filename);
                Stream st = fi.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
                st.Read(bytes, 0, 4096);
                st.Close();
                // MZ magic
                if (((bytes[1] << 8) | bytes[0]) != 0x5a4d) 
                    return false;
                // PE magic
                int offset = (bytes[0x3f] << 24) | (bytes[0x3e] << 16) | (bytes[0x3d] << 8) | bytes[0x3c];
                // offset is the little-endian e_lfanew value at 0x3C; the four bytes there must be
                // P, E and two zero bytes.
                if (((bytes[offset+3] << 24) | (bytes[offset+2] << 16) | (bytes[offset+1] << 8) | bytes[offset]) != 0x4550) 
                    return false;
                // .NET magic
                int baseOffs = offset + 24 + 208;
                int flags = 0;
                for (int j = baseOffs; j < baseOffs+8; ++j) {
                    flags |= bytes[j];    
                }
                if (flags == 0)
                    return false;

                return true;
            } 
            catch (Exception) 
            {
                return false;
            }
        }
        #endregion //API

        #region Misc
        /// <summary>
        /// Returns only the .dll entries of the stored list, dropping .exe files.
        /// </summary>
        internal DllInfo[] LocalDlls
        {
            get
            {
                DllInfo[] localDlls = (DllInfo[])myItems["DllsData"];
                ArrayList ret = new ArrayList();
                foreach (DllInfo dll in localDlls)
                    if (dll.Name.ToLower().EndsWith(".dll"))
                        ret.Add(dll);

                return (DllInfo[])ret.ToArray(typeof(DllInfo));
            }
        }
        #endregion //Misc

        #region Property
        internal string ExecutableDirectory
        {
            get
            {
                return Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            }
        }

        internal string ManifestFilePath
        {
            get
            {
                return Path.Combine(ExecutableDirectory, "ReflectionManifest.xml");
            }
        }
        #endregion //Property

        #region Implementation

        /// <summary>
        /// Overwrites the manifest with myItems and swallows any open or serialize failure; finally
        /// ends the formatter's write and closes the stream.
        /// </summary>
        void SaveData()
        {
            FileInfo info = new FileInfo(ManifestFilePath);
            Stream str = null;
            HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
            try
            {
                str = info.Open(FileMode.Create);
                formatter.BeginWrite(str);
                formatter.Serialize(formatter.WriteStream, myItems);
            }
            catch
            {
            }
            finally
            {
                formatter.EndWrite();
                if (str != null)
                    str.Close();
            }
        }

        /// <summary>
        /// Replaces the field only when both Deserialize and EndRead succeed; on any failure the
        /// previous contents stay.
        /// </summary>
        void LoadData()
        {
            FileInfo info = new FileInfo(ManifestFilePath);
            if (!info.Exists)
                throw new ApplicationException("'" + ManifestFilePath + "' not found !!!");
            
            HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
            // This local shadows the field, so a partial read never reaches the cache.
            NamedValues myItems = null;

            Stream str = null;
            try
            {
                str = info.OpenRead();
                formatter.BeginRead(str);
                myItems = (NamedValues) formatter.Deserialize(formatter.ReadStream);
            }
            catch
            {
                myItems = null;
            }
            finally
            {
                try
                {
                    formatter.EndRead();
                }
                catch
                {
                    myItems = null;
                }
                if (str != null)
                    str.Close();
            }

            if (myItems != null)
                this.myItems = myItems;
        }

        /// <summary>
        /// Scans the executable directory once, keeping .dll and .exe files in any case, sorted by
        /// name. A missing directory yields an empty array, and later calls return the same array.
        /// </summary>
        DllInfo[] GenerateDllsData()
        {
            if (myGeneratedDllInfo == null)
            {
                DirectoryInfo info = new DirectoryInfo(ExecutableDirectory);
                ArrayList myItems = new ArrayList();
                if (info.Exists)
                {
                    FileInfo[] files = info.GetFiles();
                    foreach (FileInfo fi in files)
                    {
                        if (
                            // .dll-s and .exe-s are dotnet assemblies
                            (fi.Name.ToLower().EndsWith(".dll") || fi.Name.ToLower().EndsWith(".exe"))
                            )
                        {
                            myItems.Add(new DllInfo(fi.FullName, FileVersionInfo.GetVersionInfo(fi.FullName)));
                        }
                    }
                }
                myItems.Sort(new DllInfoComparer());
                myGeneratedDllInfo = (DllInfo[]) myItems.ToArray(typeof(DllInfo));
            }
            return myGeneratedDllInfo;
        }

        /// <summary>
        /// Returns true only if the saved list matches the scan in length and, position by
        /// position, in name and version; otherwise it stores the scan and returns false. Example:
        /// saved A.dll 1.0, B.dll 2.0 against scanned A.dll 1.0, B.dll 2.1 fails at index 1.
        /// </summary>
        bool CheckExecutables()
        {
            ArrayList newInfo = new ArrayList(GenerateDllsData());

            if (myItems.Get("DllsData") == null)
            {
                myItems["DllsData"] = (DllInfo[]) newInfo.ToArray(typeof(DllInfo));
                return false;
            }

            DllInfo[] oldInfo = (DllInfo[]) myItems["DllsData"];
            
            if (newInfo.Count != oldInfo.Length)
            {
                myItems["DllsData"] = (DllInfo[]) newInfo.ToArray(typeof(DllInfo));
                return false;
            }

            try
            {
                for (int i = 0; i < newInfo.Count; i++)
                {
                    if (oldInfo[i].Name != ((DllInfo) newInfo[i]).Name
                        || oldInfo[i].Version != ((DllInfo) newInfo[i]).Version)
                    {
                        myItems["DllsData"] = (DllInfo[]) newInfo.ToArray(typeof(DllInfo));
                        return false;
                    }
                }
            }
            // If something goes weird ....
            catch
            {
                // Any exception while comparing counts as a change.
                myItems["DllsData"] = (DllInfo[]) newInfo.ToArray(typeof(DllInfo));
                return false;
            }
            return true;
        }
        #endregion //Implementation
    }
    #endregion //RCUpdater
}
