/*
 * Collects the items of every group the common toolbar definer reports into one dictionary keyed
 * by item name. The dictionary is built once, on the first read of Instance, and then answers
 * whether a name is common and returns its info.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.PlugIn {
	/// <summary>
	/// Singleton that knows the meaning of the common toolbars' identifiers.
	/// </summary>
	class EasyCommonToolbarItemDefiner {

		static EasyCommonToolbarItemDefiner ourInstance;

		CommonToolbarItemsDefiner myCommonDefiner = new CommonToolbarItemsDefiner();
		Dictionary<string, ToolbarItemInfo> myCommonItemInfos = new Dictionary<string, ToolbarItemInfo>();

		public EasyCommonToolbarItemDefiner()
			: base() {
			foreach (ToolbarItemGroupInfo ig in myCommonDefiner.DefinedToolbarItemGroups()) {
				foreach (ToolbarItemInfo ti in ig.ItemInfos) {
					// Add throws if two groups define the same item name.
					myCommonItemInfos.Add(ti.Name, ti);
				}
			}
		}

		public bool IsCommonItem(string name) {
			return myCommonItemInfos.ContainsKey(name);
		}

		public ToolbarItemInfo GetToolbarItemInfo(string name) {
			// Throws KeyNotFoundException for an unknown name, so check IsCommonItem first.
			return myCommonItemInfos[name];
		}

		public static EasyCommonToolbarItemDefiner Instance {
			get {
				if (ourInstance == null) {
					ourInstance = new EasyCommonToolbarItemDefiner();
				}
				return ourInstance;
			}
		}
	}

}
