/*
 * Acts as a reflection cache user whose cached items are the InitializeAssembly types of local
 * assemblies. RunInit reads them through the cache.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using DalleZo.Utility.ReflectionCache;

namespace DalleZo.Utility
{
    /// <summary>
    /// Finds every local assembly that holds a DalleZo.Utility.InitializeAssembly type and runs
    /// that type's static constructor.
    /// </summary>
    public class InitAllAssemblies : IReflectionCacheUser
    {
        public static InitAllAssemblies Instance = new InitAllAssemblies();

        public string RCClassName 
        { 
            get { return "InitAllAssemblies";} 
        }

        /// <summary>
        /// ReflectionCache calls this only when no list is stored under this key. Assemblies
        /// without the type contribute nothing.
        /// </summary>
        public RCItemInfo[] RCEnumerate()
        {
            ArrayList rcItems = new ArrayList();

            Assembly[] assemblies = ReflectionCache.ReflectionCache.Instance.GetLocalAssemblies();
            foreach (Assembly assembly in assemblies)
                if (assembly.GetType("DalleZo.Utility.InitializeAssembly", false) != null)
                    rcItems.Add(new RCItemInfo(assembly.GetType("DalleZo.Utility.InitializeAssembly", false)));
            
            return (RCItemInfo[]) rcItems.ToArray(typeof(RCItemInfo));
        }

        public void RunInit()
        {
            RCItemInfo[] items = ReflectionCache.ReflectionCache.Instance.GetRCItems(this);
            // RunClassConstructor runs a static constructor at most once, so repeated RunInit
            // calls do not rerun it.
            foreach (RCItemInfo item in items)
                RuntimeHelpers.RunClassConstructor(item.CreateType().TypeHandle);
        }
    }
}
