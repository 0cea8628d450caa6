#region Using directives

using System;
using System.Collections.Generic;
using DalleZo.Avalanche.PlugIn;
using System.Collections;
using DalleZo.Avalanche.KitSupport;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DalleZo.Avalanche;
using AvalancheResources;
using System.Drawing;
using DalleZo.Avalanche.Toolbars;
using LorleZo;
using DalleZo.Avalanche.TimeSeriesSuite;

#endregion

namespace DetailedQuotes
{
	///<summary>
	///This is the template for the control
	///</summary>
	[Serializable]
	[DalleZo.Avalanche.PlugIn.OrderAttribute(30, 6)]
	public class DetailedQuotesTemplate : FormTemplate, IMenuFormSingleSymbolHandler, IMenuFormSingleRecordSourceHandler
  {
    #region Constants

    /// <summary>
    /// Toolbar name as stored in the toolbar definition; changing its spelling would give a
    /// different toolbar name.
    /// </summary>
    private const string DETAILS_QUOTE_TOOLBAR = "Detailed Qoutes";

		public const string SET_SYMBOL_TEXTBOX = "DetailedQuotesSetSymbolTextBox";
		public const string SET_SYMBOL_BUTTON = "DetailedQuotesSetSymbolButton";
        public const string EDIT_MODE_BUTTON = "DetailedQuoteEditModeButton";
        public const string SHOW_TOOLTIP_BUTTON = "DetailedQuoteShowTooltipButton";

    #endregion

    #region Private and Protected Properties and Methods

    /// <summary>
    /// Opens a new form for the symbol passed from another window's menu.
    /// </summary>
    private void OnNewFormFromOther(string symbol)
		{	
			AvalancheFormFactory.Instance.Create(Moniker,new DetailedQuotesForm.OnSetSymbol(symbol),"New Detailed Quotes for " + symbol);
		}

    private void OnNewFormFromOtherChartSource(string symbol, string agg)
    {
      // Builds "=AGG:symbol", dropping one leading "=" from the symbol; for example symbol "=ABC"
      // with agg "DAILY" gives "=DAILY:ABC", and "ABC" gives the same.
      string processedSymbol = "=" + agg + ":" + (symbol.StartsWith("=") ? symbol.Substring(1) : symbol);
      AvalancheFormFactory.Instance.Create(Moniker, new DetailedQuotesForm.OnSetSymbol(processedSymbol), "New Quotes Grid for " + symbol);
    }

    #endregion

    #region Form Template Members

    ///<summary>
    ///Human readable menu item text
    ///</summary>
    public override string MenuItemText
    {
      get
      {
        return "Detailed Quotes";
      }
    }

    ///<summary>
    ///Perferred menu item shortcut
    ///</summary>
    public override Shortcut MenuItemDefaultShortcut
    {
      get
      {
        return Shortcut.None;
      }
    }

    ///<summary>
    ///Perferred menu icon - can return null
    ///</summary>
    public override Icon Icon
    {
      get
      {
        return AvalancheIcons.PlugInIcons.Quotes;
      }
    }

    ///<summary>
    ///Create a new form
    ///</summary>
    ///<param name="kit">The kit to create the form with</param>
    ///<returns>The new form</returns>
    public override AvalancheForm NewForm(Kit kit)
    {
      // The form takes the template's menu icon.
      return new DetailedQuotesForm(kit, this) { Icon = Icon };
    }

    ///<summary>
    ///Deserialize a form - this method should consume all the data up to the end of the form
    ///</summary>
    ///<param name="formatter">The formatter to use for object serialization</param>
    ///<param name="stream">The stream to used to serialize objects</param>
    ///<returns>The forms object</returns>
    public override AvalancheForm DeserializeForm(IFormatter formatter, Stream stream)
    {
      // The kit must be placed in the formatter context under typeof(Kit) by the caller; only a
      // debug assert checks this.
      IDictionary context = (IDictionary)formatter.Context.Context;
      Kit kit = (Kit)context[typeof(Kit)];
      System.Diagnostics.Debug.Assert(kit != null);
      return new DetailedQuotesForm(kit, this, formatter, stream) { Icon = Icon };
    }

    ///<summary>
    ///Serialize the form
    ///</summary>
    ///<param name="formatter">The formatter to use for object serialization</param>
    ///<param name="stream">The stream to used to serialize objects</param>
    ///<param name="form">The form to serialize</param>
    public override void SerializeForm(IFormatter formatter, Stream stream, AvalancheForm form)
    {
      ((DetailedQuotesForm)form).Serialize(formatter, stream);
    }

    ///<summary>
    ///Returns a list of toolbars that this form gaurantees are on the app's toolbars
    ///</summary>
    ///<returns>array of toolbar info objects describing the required toobar</returns>
    public override ToolbarInfo[] DefinedToolbars()
    {
      ToolbarInfo[] aToolbars = new ToolbarInfo[1];

      // The toolbar lists the shared symbol entry items, a separator and the lock-content button.
      aToolbars[0] = new ToolbarInfo(DETAILS_QUOTE_TOOLBAR, true, new string[] { "SymbolEntryComboBox", "PickSymbolButton", "Separator", EDIT_MODE_BUTTON });

      return aToolbars;
    }

    ///<summary>
    ///Returns a list of toolbar item groups that this form guarantees will be defined in the app for use in the toolbar customize dialog
    ///</summary>
    ///<returns>array of toolbar group info items</returns>
    public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
    {
      ToolbarItemGroupInfo[] toolbarItemGroup = new ToolbarItemGroupInfo[1];
      ToolbarItemInfo[] toolbarItems = new ToolbarItemInfo[1];
      // Group entry for the customize dialog; CreateToolbarItem and CreateToolbarItemController
      // below must accept the same name.
      toolbarItems[0] = new ToolbarItemInfo(EDIT_MODE_BUTTON, "Lock Grid Content", AvalancheImages.Change);

      toolbarItemGroup[0] = new ToolbarItemGroupInfo("Detailed Quotes", "Detailed quotes toolbar items", true, toolbarItems);

      return toolbarItemGroup;
    }

    ///<summary>
    ///Creates an instance of a controlled toolbar icon. This defers the creation of the icon's control
    ///until that control is requested
    ///</summary>
    ///<param name="name">The name of the toolbar item, must be a value returned from the DefinedToolbarItemGroups method</param>
    ///<returns>A controlled toolbar item (or ControlledToolbarItem.EMPTY for an invalid name)</returns>
    public override ControlledToolbarItem CreateToolbarItem(string name)
    {
      switch (name)
      {
        case EDIT_MODE_BUTTON:
          // A check button, so the lock state shows as pressed or not.
          return ToolbarBuilder.CreateControlledCheckButton(AvalancheImages.Modify, "Lock Grid Content", "Lock Grid Content", ToolbarItemDisplayStyle.ImageAndText);
        default:
          return ControlledToolbarItem.EMPTY;
      }
    }

    ///<summary>
    ///Creates/returns an IToolbarItemController for the specified named toolbar item
    ///</summary>
    ///<param name="name">Item name, must construct a valid ToolbarItemGroups definition</param>
    ///<returns>null if the name is invalid, an instance otherwise</returns>
    public override IToolbarItemController CreateToolbarItemController(string name)
    {
      switch (name)
      {
        case EDIT_MODE_BUTTON:
          return new ToolbarButtonController(name);
        default:
          return null;
      }
    }

    ///<summary>
    ///Implement this method to add any version-specific deserialization of the implementing FormTemplate.
    /// The stream contains the serialized object resulting from the execution of the current version's
    /// FormTemplate.SerializeTemplateData(IFormatter formatter, Stream stream). The formatter is again the object that converted the
    /// template object to an array of bytes for writing to the template file.
    ///</summary>
    ///<param name="formatter">Object that converted the template object to an array of bytes for writing to the template file</param>
    ///<param name="stream">stream contains the serialized object resulting from the execution of the current version's FormTemplate.SerializeTemplateData(IFormatter formatter, Stream stream)</param>
    public override void DeserializeTemplateData(IFormatter formatter, Stream stream)
    {
      try
      {
        // Older template data may lack InstrumentFields, leaving it null; it is replaced by the
        // defaults.
        base.DeserializeTemplateData(formatter, stream);
        if (InstrumentFields == null)
        {
          InstrumentFields = InstrumentTypeSpecificFieldCollection.CreateDefault();
        }
      }
      catch 
      {
        // On any failure both persisted statics fall back to their defaults, so a bad template
        // file never stops loading.
        DefaultFormProperties = DetailedQuotesProperties.CreateDefault();
        InstrumentFields = InstrumentTypeSpecificFieldCollection.CreateDefault();
      }
    }

    #endregion

    #region IMenuFormSingleSymbolHandler Members / Implementation

    /// <summary>
    /// Determines how the menu should be rendered (single open symbol is one object)
    /// </summary>
    /// <param name="QueryingTemplate">Template querying</param>
    /// <param name="Symbol">Symbol</param>
    /// <returns>Null Or Empty to not have a menu</returns>
    public MenuItem[] QueryMenuSingle(Object QueryingTemplate, string Symbol)
    {
      // No menu entry when the query comes from this template itself, so a detailed quotes window
      // offers no "show detailed quotes" item for itself.
      if (QueryingTemplate.GetType() == typeof(DetailedQuotesTemplate))
      {
        return new MenuItem[0];
      }

      MenuItem showDetailedQuotes = new MenuItem("Show Detailed Quotes for " + Symbol, new EventHandler(new SymbolEventHandler(Symbol, OnNewFormFromOther).DoHandle));
      return new MenuItem[] { showDetailedQuotes };
    }

    #endregion

    #region IMenuFormSingleChartSourceHandler Members / Implementation

		/// <summary>
		/// Determines how the menu should be rendered (single chart object)
		/// </summary>
		/// <param name="QueryingTemplate">Template querying</param>
		/// <param name="Expression">Record source</param>
		/// <returns>Null Or Empty to not have a menu</returns>
		public MenuItem[] QueryMenuSingleRecordSource(Object QueryingTemplate, string Expression)
		{
			// A record source expression is handled the same way as a plain symbol.
			return QueryMenuSingle(QueryingTemplate, Expression);
		}

	    /// <summary>
	    /// Determines how the menu should be rendered (single chart object)
	    /// </summary>
	    /// <param name="QueryingTemplate">Template querying</param>
	    /// <param name="Expression">Record source</param>
	    /// <param name="preferredIntradayAggregation">Chart's preferred intraday aggregation to show in the menu</param>
	    /// <returns>Null Or Empty to not have a menu</returns>
	    public MenuItem[] QueryMenuSingleChartSourceWithDefaultField(Object QueryingTemplate, string Expression, Aggregation preferredIntradayAggregation)
	    {
          if (QueryingTemplate.GetType() == typeof(DetailedQuotesTemplate))
          {
            return new MenuItem[0];
          }

          Aggregation[] supportedAggregations;
          // The enablement adds quarterly, semiannual and annual aggregations to the list.
          if (EnablementsHandler.Instance.DisplayQSAAggregations)
          {
              supportedAggregations = new[]
                                       {
                                           Aggregation.Tick, preferredIntradayAggregation, Aggregation.Daily, Aggregation.Weekly, Aggregation.Monthly, Aggregation.Quarterly, Aggregation.Semiannually, Aggregation.Annually
                                       };
          }
          else
          {
              supportedAggregations = new[] { Aggregation.Tick, preferredIntradayAggregation, Aggregation.Daily, Aggregation.Weekly, Aggregation.Monthly };
          }

          var showDetailedQuotes = new MenuItem("Show Detailed Quotes for " + Expression);
          foreach (Aggregation aggregation in supportedAggregations)
          {
            // Each submenu item passes the upper-cased aggregation text, which becomes the prefix
            // of the symbol built in OnNewFormFromOtherChartSource.
            showDetailedQuotes.MenuItems.Add(new MenuItem(aggregation.AggregationType.ToString(), new EventHandler(new SymbolAndAggregationEventHandler(Expression, aggregation.ToString().ToUpper(), OnNewFormFromOtherChartSource).DoHandle)));
          }

          return new[] { showDetailedQuotes };
	    }

	    #endregion

    #region IMenuHandler Members

    /// <summary>
    /// Query the position of the menu in the drop down list - symbol handlers can compete for top spot or be the top symbol handler
    /// </summary>
    public MenuSymbolHandlerPosition MenuPosition
    {
      // Asks to be placed at the top of symbol menus.
      get { return MenuSymbolHandlerPosition.Top; }
    }

    #endregion

    #region Properties and Public Fields

    /// <summary>
    /// Static and persisted with the template, so every form shares these defaults and
    /// SetDefaultFieldsAction changes them for all forms.
    /// </summary>
    [PersistentTemplateField]
    public static DetailedQuotesProperties DefaultFormProperties = DetailedQuotesProperties.CreateDefault();

    [PersistentTemplateField]
    public static InstrumentTypeSpecificFieldCollection InstrumentFields = InstrumentTypeSpecificFieldCollection.CreateDefault();

    /// <summary>
    /// Single shared template instance.
    /// </summary>
    public static readonly DetailedQuotesTemplate Instance = new DetailedQuotesTemplate();

    #endregion
  }//end of DetailedQuotesTemplate
}
