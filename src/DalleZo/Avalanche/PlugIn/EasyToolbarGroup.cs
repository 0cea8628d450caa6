/*
 * Combines any number of toolbars into one source and definer. Add appends them to a list, and
 * every query walks that list in add order. List-style queries concatenate one answer per toolbar,
 * and lookups return the first toolbar's matching answer, with a fallback when none matches. Slot
 * names are the lookup key for names and item lists. Activation notifications are forwarded to
 * each toolbar in the same order. Results reflect the list as it stands at each call.
 */
using System.Collections.Generic;
using System.Linq;
using DalleZo.Avalanche.Toolbars;


namespace DalleZo.Avalanche.PlugIn
  {
  public class EasyToolbarGroup : IEasyToolbarGroup, LorleZo.IToolbarSource, IToolbarDefiner
    {
    public EasyToolbarGroup()
      {
      }

    /// <summary>
    /// Appends in argument order, and that order decides which toolbar answers first in lookups.
    /// Duplicates are kept, and a call with no arguments adds nothing.
    /// </summary>
    public void Add( params IEasyToolbar[] easyToolbar )
      {
      this.myToolbars.AddRange( easyToolbar );
      }

    /// <summary>
    /// Every member below reads this list afresh on each call, so toolbars added later appear in
    /// later results.
    /// </summary>
    List<IEasyToolbar> myToolbars = new List<IEasyToolbar>();

        #region IToolbarSource Members

    /// <summary>
    /// Gives one entry per toolbar in add order, so duplicate slot names appear more than once.
    /// </summary>
    public string[] GetToolbarSlotNames()
      {
      List<string> result = new List<string>();
      foreach ( IEasyToolbar toolbar in this.myToolbars )
        result.Add( toolbar.EasyGetSlotName() );
      return result.ToArray();
      }

    public LorleZo.Toolbar GetToolbar( string slotName )
      {
      return null;
      }

    /// <summary>
    /// Flattens each toolbar's proxies into one array, keeping toolbar order and each toolbar's own
    /// order.
    /// </summary>
    public LorleZo.IToolbarItemProxy[] GetToolbarItemProxies()
      {
      List<LorleZo.IToolbarItemProxy> result = new List<LorleZo.IToolbarItemProxy>();
      foreach ( IEasyToolbar toolbar in this.myToolbars )
        result.AddRange( toolbar.EasyGetToolbarItemProxies() );
      return result.ToArray();
      }

        #endregion

        #region IToolbarDefiner Members

    /// <summary>
    /// Gives one ToolbarInfo per toolbar, index-aligned with the slot-name arrays.
    /// </summary>
    public ToolbarInfo[] DefinedToolbars()
      {
      List<ToolbarInfo> result = new List<ToolbarInfo>();
      foreach ( IEasyToolbar toolbar in this.myToolbars )
        result.Add( toolbar.EasyGetToolbarInfo() );
      return result.ToArray();
      }

    /// <summary>
    /// Built exactly like GetToolbarSlotNames, so both return the same names in the same order.
    /// </summary>
    public string[] DefinedToolbarSlotNames()
      {
      List<string> result = new List<string>();
      foreach ( IEasyToolbar toolbar in this.myToolbars )
        result.Add( toolbar.EasyGetSlotName() );
      return result.ToArray();
      }

    /// <summary>
    /// Asks each toolbar in turn and returns the first item whose HasControlledItem is true. If no
    /// toolbar claims the name, the result is ControlledToolbarItem.EMPTY, not null.
    /// </summary>
    public ControlledToolbarItem CreateToolbarItem( string itemName )
      {
      foreach ( IEasyToolbar toolbar in this.myToolbars )
        {
        ControlledToolbarItem tempToolbarItem = toolbar.CreateToolbarItem( itemName );
        if ( tempToolbarItem.HasControlledItem )
          return tempToolbarItem;
        }
      return ControlledToolbarItem.EMPTY;
      }

    /// <summary>
    /// With duplicate slot names the first toolbar's name wins. An unknown slot echoes the slot
    /// name back, so "Foo" gives "Foo".
    /// </summary>
    public string GetToolbarNameForSlot( string slotName )
      {
      foreach ( IEasyToolbar toolbar in this.myToolbars )
        if ( toolbar.EasyGetSlotName() == slotName )
          return toolbar.EasyGetToolbarName();
      return slotName;
      }

    /// <summary>
    /// The first non-null controller wins. The result is null when no toolbar recognises the item
    /// name, so callers must check it.
    /// </summary>
    public LorleZo.IToolbarItemController CreateToolbarItemController( string itemName )
      {
      foreach ( IEasyToolbar toolbar in this.myToolbars )
        {
        LorleZo.IToolbarItemController tempItemController = toolbar.CreateToolbarItemController( itemName );
        if ( tempItemController != null )
          return tempItemController;
        }
      return null;
      }

    public ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
      {
      List<ToolbarItemGroupInfo> result = new List<ToolbarItemGroupInfo>();
      foreach ( IEasyToolbar toolbar in this.myToolbars )
        result.Add( toolbar.EasyGetToolbarGroupInfo() );
      return result.ToArray();
      }

    /// <summary>
    /// The group name is compared with each toolbar's slot name, so a group and its slot share one
    /// key. Unknown names give an empty array rather than null.
    /// </summary>
    public string[] DefinedToolbarItemNames( string groupName )
      {
      foreach ( IEasyToolbar toolbar in this.myToolbars )
        if ( toolbar.EasyGetSlotName() == groupName )
          return toolbar.EasyGetItemNames();
      return new string[] { };
      }

        #endregion

        #region IEasyToolbarGroup Members

    /// <summary>
    /// Each of the four lifecycle calls forwards to every toolbar in add order. The order among the
    /// four calls is left to the caller.
    /// </summary>
    public void OnEasyActivating()
      {
      foreach ( IEasyToolbar toolbar in this.myToolbars )
        toolbar.OnEasyActivating();
      }

    public void OnEasyActivated()
      {
      foreach ( IEasyToolbar toolbar in this.myToolbars )
        toolbar.OnEasyActivated();
      }

    public void OnEasyDeactivating()
      {
      foreach ( IEasyToolbar toolbar in this.myToolbars )
        toolbar.OnEasyDeactivating();
      }

    public void OnEasyDeactivated()
      {
      foreach ( IEasyToolbar toolbar in this.myToolbars )
        toolbar.OnEasyDeactivated();
      }

        #endregion
    }
  }
