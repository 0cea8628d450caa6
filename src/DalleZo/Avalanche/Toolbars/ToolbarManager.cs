/*
 * Coordinates the toolbars of a form. A slot manager handles where toolbar slots appear and which
 * are visible, an item manager holds toolbar definitions and their item lists, and a custom
 * definer tracks user-created toolbars. Definitions come in through DefineToolbars or the
 * custom-toolbar methods, which register each name with both managers. Toolbar objects are built
 * lazily from the item manager's names and cached by name. Slot layouts from Deserialize or the
 * ToolbarSlots setter wait until ShowSlots applies them, and sources are activated and deactivated
 * through both managers.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using LorleZo;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using Size = System.Drawing.Size;

namespace DalleZo.Avalanche.Toolbars
{
    public class ToolbarManager : IDisposable, DomObject
    {
        private ToolbarSlotManager mySlotManager;
        private ToolbarItemManager myItemManager = new ToolbarItemManager();
        private CustomToolbarDefiner myCustomToolbarDefiner = new CustomToolbarDefiner();
        /// <summary>
        /// Cache of built Toolbar objects keyed by toolbar name, filled by GetToolbar and emptied
        /// by RemoveToolbar and Dispose.
        /// </summary>
        private IDictionary myToolbars = new Hashtable();

        public ToolbarManager(Form form)
        {
            mySlotManager = new ToolbarSlotManager(form);
            mySlotManager.ContextMenu = GetContextMenu();
            // Toolbar.WantToGiveUpFocus is reached through the type, so it is static; this
            // instance handler forwards into the static event below, and Dispose must unsubscribe
            // or the static event keeps this manager reachable.
            Toolbar.WantToGiveUpFocus += Toolbar_WantToGiveUpFocus;
        }

        public ToolbarManager(Form form, IFormatter formatter, Stream stream, bool showSlots)
        {
            mySlotManager = new ToolbarSlotManager(form);
            mySlotManager.ContextMenu = GetContextMenu();
            // With showSlots false the read layout is only stored, and a later ShowSlots call
            // applies it.
            Deserialize(formatter, stream, showSlots);
            Toolbar.WantToGiveUpFocus += Toolbar_WantToGiveUpFocus;
        }

        public void Dispose()
        {
            Toolbar.WantToGiveUpFocus -= Toolbar_WantToGiveUpFocus;
            mySlotManager.Dispose();
            mySlotManager = null;
            myItemManager = null;
            myToolbars.Clear();
        }

        internal IToolbarSource MainSource
        {
            get { return mySlotManager.MainSource; }
        }

        public ToolbarSlotInfo[] ToolbarSlots
        {
            get { return mySlotManager.GetSlotInfos(); }
            set
            {
                Param.NotNull(value);
                // Stores the layout as pending, and ShowSlots applies it at once and clears the
                // pending copy.
                mySavedSlotInfos = value;
                ShowSlots();
            }
        }

        /// <summary>
        /// Slot layout waiting to be applied; null when nothing is pending.
        /// </summary>
        private ToolbarSlotInfo[] mySavedSlotInfos;

        public ToolbarInfo[] Toolbars
        {
            get { return myItemManager.GetToolbarInfos(); }
        }

        public ToolbarItemsInfo[] ChangedToolbarItems
        {
            get { return myItemManager.GetChangedToolbarItemsInfos(); }
            set
            {
                // Resets every toolbar to its defaults first, so toolbars missing from the new
                // value lose earlier changes; then each entry is applied.
                myItemManager.ResetDefaultToolbarItems();
                myItemManager.SetToolbarItemsRange(value);
            }
        }

        public void ResetToolbars()
        {
            foreach (ToolbarInfo toolbarInfo in myItemManager.GetToolbarInfos())
            {
                // Custom toolbars are skipped because their defaults are empty, and resetting
                // would clear their item lists.
                if (!IsCustomToolbar(toolbarInfo.Name))
                {
                    toolbarInfo.ResetDefaultItems();
                }
            }
        }

        public bool AreToolbarItemsOnDefaultSettings()
        {
            foreach (ToolbarInfo toolbarInfo in myItemManager.GetToolbarInfos())
            {
                // Custom toolbars are ignored here, since any items added to them count as a
                // change from their empty defaults.
                if (toolbarInfo.AreItemsChanged() &&
                    !myCustomToolbarDefiner.ContainsToolbar(toolbarInfo.Name)) return false;
            }
            return true;
        }

        public string[] CustomToolbarNames
        {
            get { return myCustomToolbarDefiner.DefinedToolbarSlotNames(); }
            set
            {
                // Order matters: the old custom names are read before RemoveAllToolbars clears
                // them, and their item definitions and slots are removed before the new names get
                // slots and items. Item lists of the old custom toolbars are discarded.
                myItemManager.UndefineToolbarItems(myCustomToolbarDefiner);
                mySlotManager.UndefineSlotRange(myCustomToolbarDefiner.DefinedToolbarSlotNames());
                mySlotManager.DefineSlotRange(value);
                myCustomToolbarDefiner.RemoveAllToolbars();
                myCustomToolbarDefiner.AddToolbarRange(value);
                myItemManager.DefineToolbarItems(myCustomToolbarDefiner);
            }
        }

        public void AddCustomToolbar(string toolbarName)
        {
            mySlotManager.DefineSlot(toolbarName);
            myCustomToolbarDefiner.AddToolbar(toolbarName);
            // A new custom toolbar starts with no default items and is not context sensitive.
            myItemManager.DefineToolbar(new ToolbarInfo(toolbarName, false, new string[0]),
                                        myCustomToolbarDefiner);
        }

        public void RenameCustomToolbar(string toolbarName, string newToolbarName)
        {
            // The item names are read before removal, because RemoveCustomToolbar undefines the
            // toolbar info. Renaming "A" with items {x,y} to "B" recreates "B" empty and then
            // gives it {x,y}.
            string[] itemNames = myItemManager.GetToolbarInfo(toolbarName).ItemNames;
            RemoveCustomToolbar(toolbarName);
            AddCustomToolbar(newToolbarName);
            myItemManager.SetToolbarItems(new ToolbarItemsInfo(newToolbarName, itemNames));
        }

        public void RemoveCustomToolbar(string toolbarName)
        {
            mySlotManager.UndefineSlot(toolbarName);
            myCustomToolbarDefiner.RemoveToolbar(toolbarName);
            myItemManager.UndefineToolbar(toolbarName);
        }

        public bool IsToolbarDefined(string toolbarName)
        {
            // True when either the slot manager or the item manager knows the name.
            return mySlotManager.IsSlotDefined(toolbarName) || myItemManager.IsToolbarDefined(toolbarName);
        }

        public bool IsCustomToolbar(string toolbarName)
        {
            return myCustomToolbarDefiner.ContainsToolbar(toolbarName);
        }

        public CustomToolbarDefiner CustomToolbarDefiner
        {
            get { return myCustomToolbarDefiner; }
        }

        public ToolbarsData ToolbarsData
        {
            // Snapshot of the custom toolbar names and of only the toolbars whose items differ
            // from their defaults.
            get { return new ToolbarsData(CustomToolbarNames, ChangedToolbarItems); }
            set
            {
                // Custom names are applied first so the custom toolbars exist before
                // ChangedToolbarItems sets their item lists.
                CustomToolbarNames = value.CustomToolbarNames;
                ChangedToolbarItems = value.ToolbarItemsInfos;
            }
        }

        /// <summary>
        /// Adds only the custom toolbars not already present and applies item lists only to those
        /// newly added ones. With current custom toolbars {A} and data {A,B} carrying items for
        /// both, only B is added and given its items; A keeps its own.
        /// </summary>
        public void MergeToolbarsData(ToolbarsData toolbarsData)
        {
            IList mergedToolbarNames = new ArrayList();
            foreach (string toolbarName in toolbarsData.CustomToolbarNames)
            {
                if (!IsCustomToolbar(toolbarName))
                {
                    AddCustomToolbar(toolbarName);
                    mergedToolbarNames.Add(toolbarName);
                }
            }
            foreach (ToolbarItemsInfo itemsInfo in toolbarsData.ToolbarItemsInfos)
            {
                if (mergedToolbarNames.Contains(itemsInfo.ToolbarName))
                {
                    myItemManager.SetToolbarItems(itemsInfo);
                }
            }
        }

        /// <summary>
        /// Writes only the slot layout, under the key "ToolbarSlotInfo"; custom toolbars and item
        /// changes are carried by ToolbarsData instead.
        /// </summary>
        public void Serialize(IFormatter formatter, Stream stream)
        {
            HierarchicalAdapter adapter = new HierarchicalAdapter(formatter, stream);
            adapter.BeginWrite();
            ToolbarSlotInfo[] slotInfos = mySlotManager.GetSlotInfos();
            adapter.Formatter.Serialize(slotInfos, "ToolbarSlotInfo");
            adapter.EndWrite();
        }

        public void Deserialize(IFormatter formatter, Stream stream, bool showSlots)
        {
            HierarchicalAdapter adapter = new HierarchicalAdapter(formatter, stream);
            adapter.BeginRead();
            // The object is read and the adapter closed before the cast, so reading always
            // finishes even when the content has another type.
            object key = adapter.Formatter.Deserialize();
            adapter.EndRead();
            // If the cast or ShowSlots throws, the exception is dropped; a failed cast leaves any
            // earlier pending layout in place.
            try
            {
                mySavedSlotInfos = (ToolbarSlotInfo[])key;
                if (showSlots) ShowSlots();
            }
            catch
            {}
        }

        public void DefineInitialSlotLocation(string slotName, EToolbarLocation location)
        {
            mySlotManager.DefineInitialToolbarLocation(slotName, location);
        }

        public void DefineDefaultInitialSlotLocation(EToolbarLocation location)
        {
            mySlotManager.DefineDefaultInitialToolbarLocation(location);
        }

        public void ShowSlots()
        {
            // Applies a pending layout once and then clears it, so further calls do nothing until
            // new slot infos arrive.
            if (mySavedSlotInfos != null)
            {
                mySlotManager.SetSlotInfos(mySavedSlotInfos);
                mySavedSlotInfos = null;
            }
        }

        public string SerializeToString()
        {
            // Wraps the slot layout in a "ToolbarManager" root element; DeserializeFromString
            // reads text in this form.
            HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
            formatter.BeginWrite("ToolbarManager");
            Serialize(formatter, formatter.WriteStream);
            formatter.EndWrite();
            return formatter.ContentAsXml;
        }

        public void DeserializeFromString(string s, bool showSlots)
        {
            HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
            formatter.BeginRead(s);
            Deserialize(formatter, formatter.ReadStream, showSlots);
            formatter.EndRead();
        }

        internal void DefineSlotRange(string[] slotNames)
        {
            mySlotManager.DefineSlotRange(slotNames);
        }

        internal void UndefineSlotRange(string[] slotNames)
        {
            mySlotManager.UndefineSlotRange(slotNames);
        }

        public void ShowSlot(string slotName)
        {
            mySlotManager.ShowSlot(slotName);
        }

        public void ShowSlotRange(string[] slotNames)
        {
            mySlotManager.ShowSlotRange(slotNames);
        }

        public void HideSlot(string slotName)
        {
            mySlotManager.HideSlot(slotName);
        }

        public void HideSlotRange(string[] slotNames)
        {
            mySlotManager.HideSlotRange(slotNames);
        }

        public void HideAllSlots()
        {
            // Passes the current VisibleSlots array, so slots shown later are not affected.
            mySlotManager.HideSlotRange(mySlotManager.VisibleSlots);
        }

        public void UpdateSlot(string slotName)
        {
            mySlotManager.UpdateSlot(slotName);
        }

        public void UpdateSlotRange(string[] slotNames)
        {
            mySlotManager.UpdateSlotRange(slotNames);
        }

        public void UpdateAllSlots()
        {
            mySlotManager.UpdateSlotRange(mySlotManager.VisibleSlots);
        }

        public void Activate(IToolbarSource toolbarSource)
        {
            // The source is told before and after, slots are activated before items, and
            // Deactivate notifies in the same pattern but detaches items before slots.
            toolbarSource.OnEasyActivating();
            mySlotManager.Activate(toolbarSource);
            myItemManager.Activate(toolbarSource);
            toolbarSource.OnEasyActivated();
        }

        public void Deactivate(IToolbarSource toolbarSource)
        {
            toolbarSource.OnEasyDeactivating();
            myItemManager.Deactivate(toolbarSource);
            mySlotManager.Deactivate(toolbarSource);
            toolbarSource.OnEasyDeactivated();
        }

        public void ActivateRange(IToolbarSource[] toolbarSources)
        {
            foreach (IToolbarSource toolbarSource in toolbarSources)
            {
                Activate(toolbarSource);
            }
        }

        public void DeactivateRange(IToolbarSource[] toolbarSources)
        {
            foreach (IToolbarSource toolbarSource in toolbarSources)
            {
                Deactivate(toolbarSource);
            }
        }

        public string GetActiveToolbarName(string slotName)
        {
            return mySlotManager.GetToolbarNameFor(slotName);
        }

        public IToolbarSource GetToolbarSource(string slotName)
        {
            return mySlotManager.GetToolbarSource(slotName);
        }

        public string[] DefinedSlots
        {
            get { return mySlotManager.DefinedSlots; }
        }

        public string[] VisibleSlots
        {
            get { return mySlotManager.VisibleSlots; }
        }

        /// <summary>
        /// Shared by all managers; each undisposed manager forwards every Toolbar.WantToGiveUpFocus
        /// raise once, so with two live managers a subscriber receives each raise twice.
        /// </summary>
        public static event EventHandler WantToGiveUpFocus
        {
            add { ourWantToGiveUpFocus += value; }
            remove { ourWantToGiveUpFocus -= value; }
        }

        private static EventHandler ourWantToGiveUpFocus;

        private void Toolbar_WantToGiveUpFocus(object sender, EventArgs e)
        {
            // The field is null when nothing is subscribed.
            if (ourWantToGiveUpFocus != null)
            {
                ourWantToGiveUpFocus(sender, e);
            }
        }

        public void EnableVisibleSlots()
        {
            mySlotManager.SetVisibleSlotsEnabled(true);
        }

        public void DisableVisibleSlots()
        {
            mySlotManager.SetVisibleSlotsEnabled(false);
        }

        private ContextMenu myContextMenu;

        /// <summary>
        /// Creates a fresh menu on each call and keeps it in myContextMenu; the constructors call
        /// this once per slot manager.
        /// </summary>
        private ContextMenu GetContextMenu()
        {
            myContextMenu = new ContextMenu();
            myContextMenu.Popup += ContextMenu_Popup;
            return myContextMenu;
        }

        private void ContextMenu_Popup(object sender, EventArgs e)
        {
            ContextMenu menu = sender as ContextMenu;
            // The menu is rebuilt on every popup: slot toggles first, then a separator and the
            // items of the toolbar under the mouse when there is one, and finally a separator and
            // the Customize entry.
            menu.MenuItems.Clear();
            Toolbar t = mySlotManager.ToolbarFromPoint(Control.MousePosition);
            menu.MenuItems.AddRange(GetCommonMenuItems());
            if (t != null)
            {
                MenuItem sep = new MenuItem("-");
                menu.MenuItems.Add(sep);
                menu.MenuItems.AddRange(t.GetContextMenuItems());
            }
            MenuItem sep1 = new MenuItem("-");
            MenuItem custom = new MenuItem("Customize...", Customize);
            menu.MenuItems.Add(sep1);
            menu.MenuItems.Add(custom);
        }

        /// <summary>
        /// Read each time the menu pops up, so assigning it after construction takes effect on the
        /// next popup.
        /// </summary>
        public EventHandler Customize;

        public MenuItem[] GetCommonMenuItems()
        {
            ArrayList list = new ArrayList();
            string[] names = mySlotManager.DefinedSlots;
            foreach (string n in names)
            {
                // One item per defined slot, labeled with the slot name and checked while that
                // slot is visible; OnSlotMenuItem reads the name back from the text.
                MenuItem mi = new MenuItem(n, OnSlotMenuItem);
                mi.Checked = mySlotManager.IsSlotVisible(n);
                list.Add(mi);
            }
            return((MenuItem[])list.ToArray(typeof(MenuItem)));
        }

        private void OnSlotMenuItem(object sender, EventArgs e)
        {
            MenuItem mi = (sender as MenuItem);
            if (mi == null) return;
            string toolbarName = mi.Text;
            // Names that are no longer defined are ignored; otherwise a click toggles visibility.
            if (!mySlotManager.IsSlotDefined(toolbarName)) return;
            if (mySlotManager.IsSlotVisible(toolbarName))
            {
                mySlotManager.HideSlot(toolbarName);
            }
            else
            {
                mySlotManager.ShowSlot(toolbarName);
            }
        }

        public void DefineToolbars(IToolbarDefiner definer)
        {
            // Slots are defined before items, the same order the custom-toolbar methods use.
            mySlotManager.DefineSlotRange(definer.DefinedToolbarSlotNames());
            myItemManager.DefineToolbarItems(definer);
        }

        public Toolbar GetToolbar(string name)
        {
            // Built only on a cache miss, so changing a toolbar's items does not alter an already
            // cached Toolbar until RemoveToolbar discards it.
            Toolbar toolbar = myToolbars[name] as Toolbar;
            if (toolbar == null)
            {
                toolbar = CreateToolbar(name);
                myToolbars[name] = toolbar;                
            }
            return toolbar;
        }

        public void RemoveToolbar(string name)
        {
            Toolbar toolbar = myToolbars[name] as Toolbar;
            if (toolbar != null)
            {
                myToolbars.Remove(name);
                toolbar.Dispose();
            }
        }

        public void RemoveToolbarRange(string[] names)
        {
            foreach (string name in names)
            {
                RemoveToolbar(name);
            }
        }

        private Toolbar CreateToolbar(string name)
        {
            Toolbar toolbar = new Toolbar(name);
            ToolbarInfo toolbarInfo = myItemManager.GetToolbarInfo(name);
            // Items are added in ItemNames order, so overrides win over defaults;
            // CreateToolbarItem yields an array, and all of it is added for each name.
            foreach (string itemName in toolbarInfo.ItemNames)
            {
                toolbar.AddRange(myItemManager.CreateToolbarItem(itemName));
            }
            return toolbar;
        }

        public ToolbarItemGroupInfo[] GetToolbarItemGroupInfos()
        {
            return myItemManager.GetToolbarItemGroupInfos();
        }

        public ToolbarItemInfo GetToolbarItemInfo(string itemName)
        {
            return myItemManager.GetToolbarItemInfo(itemName);
        }

        public void InsertToolbarItem(string itemName, string toolbarName, int index)
        {
            myItemManager.InsertToolbarItem(itemName, toolbarName, index);
        }

        public void RemoveToolbarItem(string toolbarName, int index)
        {
            myItemManager.RemoveToolbarItem(toolbarName, index);
        }

        public bool IsToolbarItemAllowed(string toolbarName, string itemName)
        {
            return myItemManager.IsToolbarItemAllowed(toolbarName, itemName);
        }

        internal static bool AreEqual(string[] sa1, string[] sa2)
        {
            // Reference-equal arrays, including two nulls, match at once; otherwise elements are
            // compared in order with object.Equals, so {"a","b"} equals a separate {"a","b"}
            // array, while {"b","a"} does not.
            if (sa1 == sa2) return true;
            if (sa1.Length != sa2.Length) return false;
            for (int i = 0, n = sa1.Length; i < n; i++)
            {
                if (!Equals(sa1[i], sa2[i])) return false;
            }
            return true;
        }
    }
}
