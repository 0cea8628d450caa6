/*
 * Serializable pair of custom toolbar names and changed item lists, as read and written by
 * ToolbarManager.ToolbarsData. Equals compares both arrays element by element in order, using
 * ToolbarManager.AreEqual for the names and the helper below for the item infos.
 */
using System;                                            

namespace DalleZo.Avalanche.Toolbars
{
    [Serializable]
    public class ToolbarsData
    {
        public readonly string[] CustomToolbarNames;
        public readonly ToolbarItemsInfo[] ToolbarItemsInfos;

        public ToolbarsData(string[] customToolbarNames, ToolbarItemsInfo[] toolbarItemsInfos)
        {
            CustomToolbarNames = customToolbarNames;
            ToolbarItemsInfos = toolbarItemsInfos;
        }

        public bool Equals(ToolbarsData toolbarsData)
        {
            return ToolbarManager.AreEqual(CustomToolbarNames, toolbarsData.CustomToolbarNames) && 
                AreEqual(ToolbarItemsInfos, toolbarsData.ToolbarItemsInfos);
        }

        private static bool AreEqual(ToolbarItemsInfo[] a1, ToolbarItemsInfo[] a2)
        {
            // Same rule as ToolbarManager.AreEqual, but each element uses ToolbarItemsInfo.Equals,
            // so the same entries in a different order do not match.
            if (a1 == a2) return true;
            if (a1.Length != a2.Length) return false;
            for (int i = 0, n = a1.Length; i < n; i++)
            {
                if (!a1[i].Equals(a2[i])) return false;
            }
            return true;
        }
    }
}
