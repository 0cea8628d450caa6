/*
 * Keeps name-keyed registries of toolbars, item groups and items that definers supply, and builds
 * toolbar contents and item controllers from them. Definers register through DefineToolbarItems,
 * which gives each item a controller and a link to its group. Toolbars hold ordered item-name
 * lists that the insert, remove and set operations replace as whole arrays. CreateToolbarItem asks
 * the owning group's definer for the actual items and passes the controlled one to the item's
 * controller. Activate and Deactivate attach and detach window proxies to those same controllers
 * by item name. An item name that is unknown when its proxy arrives is searched for again through
 * the definers already registered.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using DalleZo.Utility;
using LorleZo;

namespace DalleZo.Avalanche.Toolbars
{
    public class ToolbarItemManager
    {
        #region Defining toolbars and items

        /// <summary>
        /// Toolbars are registered before groups. Each item gets a fresh controller from the same
        /// definer and a back-link to its group, and an item or group name that is already present
        /// is overwritten by the later definer.
        /// </summary>
        public void DefineToolbarItems(IToolbarDefiner toolbarDefiner)
        {
            foreach (ToolbarInfo toolbarInfo in toolbarDefiner.DefinedToolbars())
            {
                DefineToolbar(toolbarInfo, toolbarDefiner);
            }
            foreach (ToolbarItemGroupInfo groupInfo in toolbarDefiner.DefinedToolbarItemGroups())
            {
                myToolbarItemGroupInfos[groupInfo.Name] = groupInfo;
                groupInfo.Definer = toolbarDefiner;
                foreach (ToolbarItemInfo itemInfo in groupInfo.ItemInfos)
                {
                    string itemName = itemInfo.Name;
                    itemInfo.Controller = toolbarDefiner.CreateToolbarItemController(itemName);
                    itemInfo.GroupInfo = groupInfo;
                    myToolbarItemInfos[itemName] = itemInfo;
                }
            }
        }

        /// <summary>
        /// Removes entries under the names the definer reports at call time; a name that is already
        /// absent is simply skipped by Remove.
        /// </summary>
        public void UndefineToolbarItems(IToolbarDefiner toolbarDefiner)
        {
            foreach (ToolbarInfo toolbarInfo in toolbarDefiner.DefinedToolbars())
            {
                UndefineToolbar(toolbarInfo.Name);
            }
            foreach (ToolbarItemGroupInfo groupInfo in toolbarDefiner.DefinedToolbarItemGroups())
            {
                myToolbarItemGroupInfos.Remove(groupInfo.Name);
                foreach (ToolbarItemInfo itemInfo in groupInfo.ItemInfos)
                {
                    myToolbarItemInfos.Remove(itemInfo.Name);
                }
            }
        }

        public void DefineToolbar(ToolbarInfo toolbarInfo, IToolbarDefiner toolbarDefiner)
        {
            myToolbarInfos[toolbarInfo.Name] = toolbarInfo;
            // The definer is stored so that IsToolbarItemAllowed can match context-sensitive items
            // to toolbars from the same definer.
            toolbarInfo.Definer = toolbarDefiner;
        }

        public void UndefineToolbar(string toolbarName)
        {
            myToolbarInfos.Remove(toolbarName);
        }

        public bool IsToolbarDefined(string toolbarName)
        {
            return myToolbarInfos.Contains(toolbarName);
        }

        public bool IsToolbarItemAllowed(string toolbarName, string itemName)
        {
            ToolbarItemInfo itemInfo = (ToolbarItemInfo)myToolbarItemInfos[itemName];
            // Items of a group that is not context-sensitive fit any toolbar; context-sensitive
            // items fit universal toolbars and toolbars from their own definer.
            if (itemInfo.GroupInfo.IsContextSensitive)
            {
                ToolbarInfo toolbarInfo = (ToolbarInfo)myToolbarInfos[toolbarName];
                return !toolbarInfo.IsContextSensitive ||     // Toolbar is universal?
                    itemInfo.GroupInfo.Definer == toolbarInfo.Definer;    // Toolbar is of correct type
            }
            else
            {
                return true;
            }
        }

        #endregion

        #region Configuring toolbar contents

        public ToolbarInfo GetToolbarInfo(string toolbarName)
        {
            return (ToolbarInfo)myToolbarInfos[toolbarName];
        }

        public ToolbarInfo[] GetToolbarInfos()
        {
            ToolbarInfo[] infos = new ToolbarInfo[myToolbarInfos.Values.Count];
            myToolbarInfos.Values.CopyTo(infos, 0);
            return infos;
        }

        /// <summary>
        /// Returns only toolbars whose items differ from their defaults, each as its name paired
        /// with its current item names.
        /// </summary>
        public ToolbarItemsInfo[] GetChangedToolbarItemsInfos()
        {
            ArrayList arrayList = new ArrayList();
            foreach (ToolbarInfo toolbarInfo in myToolbarInfos.Values)
            {
                if (toolbarInfo.AreItemsChanged())
                {
                    arrayList.Add(new ToolbarItemsInfo(toolbarInfo.Name, toolbarInfo.ItemNames));
                }
            }
            return (ToolbarItemsInfo[])arrayList.ToArray(typeof(ToolbarItemsInfo));
        }

        public void SetToolbarItems(ToolbarItemsInfo toolbarItemsInfo)
        {
            ToolbarInfo toolbarInfo = GetToolbarInfo(toolbarItemsInfo.ToolbarName);
            toolbarInfo.ItemNames = toolbarItemsInfo.ItemNames;
        }

        public void SetToolbarItemsRange(ToolbarItemsInfo[] toolbarItemsInfos)
        {
            foreach (ToolbarItemsInfo itemsInfo in toolbarItemsInfos)
            {
                SetToolbarItems(itemsInfo);
            }
        }

        public void ResetDefaultToolbarItems()
        {
            foreach (ToolbarInfo toolbarInfo in myToolbarInfos.Values)
            {
                toolbarInfo.ResetDefaultItems();
            }
        }

        /// <summary>
        /// Builds an array one longer, places itemName at index and shifts the rest right, so index
        /// is expected to lie between 0 and the current count. For example, [A, B, C] with X at
        /// index 1 gives [A, X, B, C], and index 3 appends X at the end.
        /// </summary>
        public void InsertToolbarItem(string itemName, string toolbarName, int index)
        {
            string[] oldNames = GetToolbarInfo(toolbarName).ItemNames;
            int newCount = oldNames.Length + 1;
            string[] newNames = new string[newCount];
            int newIndex = 0;
            int oldIndex = 0;
            while (newIndex < newCount)
            {
                newNames[newIndex] = (newIndex == index ? itemName : oldNames[oldIndex++]);
                newIndex++;
            }
            SetToolbarItems(new ToolbarItemsInfo(toolbarName, newNames));
        }

        /// <summary>
        /// Copies every entry except the one at index, so index must address an existing entry; [A,
        /// B, C] with index 1 gives [A, C].
        /// </summary>
        public void RemoveToolbarItem(string toolbarName, int index)
        {
            string[] oldNames = GetToolbarInfo(toolbarName).ItemNames;
            int newCount = oldNames.Length - 1;
            string[] newNames = new string[newCount];
            for (int i = 0; i < newCount; i++)
            {
                newNames[i] = oldNames[(i < index ? i : i + 1)];
            }
            SetToolbarItems(new ToolbarItemsInfo(toolbarName, newNames));
        }

        #endregion

        #region Fetching and creating toolbar items

        public ToolbarItemGroupInfo[] GetToolbarItemGroupInfos()
        {
            ToolbarItemGroupInfo[] infos = new ToolbarItemGroupInfo[myToolbarItemGroupInfos.Keys.Count];
            myToolbarItemGroupInfos.Values.CopyTo(infos, 0);
            return infos;
        }

        public ToolbarItemInfo GetToolbarItemInfo(string itemName)
        {
            return (ToolbarItemInfo)myToolbarItemInfos[itemName];
        }

        /// <summary>
        /// An unregistered name yields the shared empty item list instead of asking any definer.
        /// </summary>
        public IToolbarItem[] CreateToolbarItem(string itemName)
        {
            ToolbarItemInfo itemInfo = (ToolbarItemInfo)myToolbarItemInfos[itemName];
            if (itemInfo != null)
            {
                ControlledToolbarItem controlledItem = itemInfo.GroupInfo.Definer.CreateToolbarItem(itemName);
                if (controlledItem.Items.Length > 0)
                {
                    // The first returned item takes the registered item name, whatever name the
                    // definer gave it.
                    controlledItem.Items[0].Name = itemName;
                }
                IToolbarItemController controller = itemInfo.Controller;
                // The controller is given the controlled item only when both exist; otherwise the
                // items are returned without being attached to a controller.
                if (controller != null && controlledItem.HasControlledItem)
                {
                    controller.AddItem(controlledItem.ControlledItem);
                }
                return controlledItem.Items;
            }
            else
            {
                return ControlledToolbarItem.EMPTY.Items;
            }
        }

        #endregion

        #region Interacting with toolbar proxies

        /// <summary>
        /// Every proxy name must be a button that a definer registered or still defines; otherwise
        /// the controller lookup returns null and the call throws.
        /// </summary>
        public void Activate(IToolbarSource source)
        {
            IToolbarItemProxy[] proxies = source.GetToolbarItemProxies();
            foreach (IToolbarItemProxy proxy in proxies)
            {
                // The lookup may register the item on the fly, so a proxy for a button added later
                // still finds a controller.
                IToolbarItemController controller = FindToolbarItemController(proxy.Name);
                controller.AttachProxy(proxy);
            }
        }

        public void Deactivate(IToolbarSource source)
        {
            IToolbarItemProxy[] proxies = source.GetToolbarItemProxies();
            foreach (IToolbarItemProxy proxy in proxies)
            {
                // The same lookup runs here, so a late item can also be registered while it is
                // being detached.
                IToolbarItemController controller = FindToolbarItemController(proxy.Name);
                controller.DetachProxy();
            }
        }

        #endregion

        #region Internal helpers

        /// <summary>
        /// Returns null only when the name is neither registered nor reported by any definer that
        /// has a registered group.
        /// </summary>
        private IToolbarItemController FindToolbarItemController(string itemName)
        {
            IToolbarItemController controller = null;
            ToolbarItemInfo itemInfo = (ToolbarItemInfo)myToolbarItemInfos[itemName];
            if (itemInfo == null)
            {
                itemInfo = DefineNewToolbarItem(itemName);
            }
            if (itemInfo != null)
            {
                controller = itemInfo.Controller;
            }
            return controller;
        }

        /// <summary>
        /// A button its definer added after start-up, such as the one of a new study template, is
        /// registered the first time a window hands in its proxy.
        /// </summary>
        private ToolbarItemInfo DefineNewToolbarItem(string itemName)
        {
            // Definers are reached only through groups that are already registered, so a definer
            // without a registered group is never consulted.
            foreach (ToolbarItemGroupInfo knownGroupInfo in GetToolbarItemGroupInfos())
            {
                IToolbarDefiner toolbarDefiner = knownGroupInfo.Definer;
                foreach (ToolbarItemGroupInfo groupInfo in toolbarDefiner.DefinedToolbarItemGroups())
                {
                    foreach (ToolbarItemInfo itemInfo in groupInfo.ItemInfos)
                    {
                        if (itemInfo.Name == itemName)
                        {
                            itemInfo.Controller = toolbarDefiner.CreateToolbarItemController(itemName);
                            // The item is linked to the group object registered under the same
                            // name, not the fresh one the definer just returned, so it shares that
                            // stored group and the Definer set on it at definition.
                            itemInfo.GroupInfo = (ToolbarItemGroupInfo)myToolbarItemGroupInfos[groupInfo.Name];
                            myToolbarItemInfos[itemName] = itemInfo;
                            return itemInfo;
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        #region Instance variables

        /// <summary>
        /// Toolbars and groups are kept in ListDictionary instances and items in a Hashtable; their
        /// indexers return null for a missing key, which the lookups above test for.
        /// </summary>
        private IDictionary myToolbarInfos = new ListDictionary();
        private IDictionary myToolbarItemGroupInfos = new ListDictionary();
        private IDictionary myToolbarItemInfos = new Hashtable();

        #endregion
    }
}
