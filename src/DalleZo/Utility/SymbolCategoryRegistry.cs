/*
 * Merges categories from registered providers into one sorted list without duplicates. Because the
 * registry implements the provider interface itself, it can be registered inside another registry.
 */
using System;
using System.Collections;

namespace DalleZo.Utility
{
    public interface ISymbolCategoryProvider
    {
        string[] GetCategories();
    }

    public class SymbolCategoryRegistry: ISymbolCategoryProvider
    {
        #region Instance
        static SymbolCategoryRegistry ourInstance = null;
        public static readonly string UNASSIGNED_CATEGORY_NAME = "<Unassigned>";

        public static SymbolCategoryRegistry Instance
        {
            get
            {
                // Created on first access to Instance.
                if (ourInstance == null)
                    ourInstance = new SymbolCategoryRegistry();
                return ourInstance;
            }
        }
        #endregion

        #region Registry
        ArrayList myProviders = new ArrayList();

        public void Register(ISymbolCategoryProvider provider)
        {
            Param.NotNull(provider);
            // Adding a provider twice keeps both entries; Unregister removes only one.
            myProviders.Add(provider);
        }

        public void Unregister(ISymbolCategoryProvider provider)
        {
            Param.NotNull(provider);
            myProviders.Remove(provider);
        }
        #endregion

        #region ISymbolCategoryProvider Members
        public string[] GetCategories()
        {
            // Keys deduplicate across providers. Example: providers returning B, A and A, C give
            // A, B, C after sorting.
            Hashtable ret = new Hashtable();

            foreach (ISymbolCategoryProvider provider in myProviders)
            {
                string[] providerCategories = provider.GetCategories();
                foreach (string category in providerCategories)
                    if (!ret.ContainsKey(category))
                        ret.Add(category, category);
            }

            ArrayList res = new ArrayList(ret.Values);
            res.Sort();

            return (string[]) res.ToArray(typeof(string));
        }
        #endregion
    }
}
