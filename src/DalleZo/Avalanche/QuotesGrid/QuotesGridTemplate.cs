/*
 * Provides the quotes grid window type to the host through one shared template object. It creates
 * new QuotesGridForm windows and restores saved ones, adds "Show Quotes Grid" entries to other
 * templates' context menus, and defines a toolbar with insert and delete buttons. Each menu query
 * wraps the clicked symbol, symbols or symbol-plus-aggregation in a handler object. When clicked,
 * that handler calls a private OnNewForm method, which asks AvalancheFormFactory to build a window
 * for this template's Moniker with an OnSetSymbol or OnSetSymbols argument. Default display
 * settings for new windows live in one persisted static field that reset, failed loading and the
 * nested undoable action all overwrite.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Drawing;

using AvalancheResources;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Toolbars;

using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.QuotesGrid
{
    /// <summary>
    /// Every menu query below returns an empty array when the querying template's runtime type is
    /// exactly QuotesGridTemplate, so the grid never offers to open itself; a subclass would not be
    /// excluded by that test.
    /// </summary>
    [Order(30, PluginOrderType.FormTemplate)]
    [Serializable()]	
    public class QuotesGridTemplate 
		: FormTemplate, 
            IMenuFormMultiHandler, 
            IMenuFormSingleSymbolHandler, 
            IMenuFormSingleRecordSourceHandler, 
            IMenuFormSingleChartSourceWithDefaultFieldWithAggregationHandler
	{
        #region Static members and instance for singleton

        /// <summary>
        /// The menu handlers created in the query methods are bound to this instance's private
        /// methods.
        /// </summary>
        public static readonly QuotesGridTemplate Instance = new QuotesGridTemplate();
        
        /// <summary>
        /// One string serves as the menu text, the button text and the toolbar name used by the
        /// toolbar definitions and item group below.
        /// </summary>
        private const string QUOTES_GRID_TOOLBAR = "Quotes Grid";
        /// <summary>
        /// This key and the delete key must match across DefinedToolbars, DefinedToolbarItemGroups,
        /// CreateToolbarItem and CreateToolbarItemController, which all use these constants.
        /// </summary>
        public const string INSERT_SYMBOL_BUTTON = "QuotesGridInsertSymbolButton";
        public const string DELETE_SYMBOL_BUTTON = "QuotesGridDeleteSymbolButton";
        
        #endregion

        #region Form Template overrides

        public override string MenuItemText
        {
            get { return QUOTES_GRID_TOOLBAR; }
        }
        public override string ButtonText
        {
            get { return QUOTES_GRID_TOOLBAR; }
        }

        public override System.Drawing.Icon Icon
        {
            get
            {
                return AvalancheIcons.PlugInIcons.Quotes;
            }
        }
        public override System.Windows.Forms.Shortcut MenuItemDefaultShortcut
        {
            get
            {
                return Shortcut.None;
            }
        }

        /// <summary>
        /// Builds an empty grid bound to the kit and this template, then copies the template's icon
        /// onto the new window.
        /// </summary>
        public override AvalancheForm NewForm(Kit kit)
        {
            AvalancheForm f = new QuotesGridForm(kit, this);
            f.Icon = this.Icon;
            return f;

        }
        /// <summary>
        /// The kit is not read from the stream. It comes from the formatter's streaming context,
        /// which must be an IDictionary holding the Kit under typeof(Kit). Otherwise the cast
        /// fails, or the lookup yields null or throws.
        /// </summary>
        public override AvalancheForm DeserializeForm(IFormatter formatter, Stream stream)
        {
            IDictionary ctx = (IDictionary)formatter.Context.Context;           
            Kit kit = (Kit)ctx[typeof(Kit)];

            AvalancheForm f = new QuotesGridForm(kit, this, formatter, stream);
            f.Icon = this.Icon;
            return f;

        }

        /// <summary>
        /// Only QuotesGridForm instances can be passed here; any other form makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public override void SerializeForm(IFormatter formatter, Stream stream, AvalancheForm form)
        {
            ((QuotesGridForm)form).Serialize(formatter, stream);
        }

        #endregion

        #region IMenuMultiHandlerBase Members
        public MenuSymbolHandlerPosition MenuPosition
        {
            get { return MenuSymbolHandlerPosition.LowerLeft; }
        }

        #endregion        

        #region IMenuFormSingleSymbolHandler Members
        /// <summary>
        /// Clicking the item runs SymbolEventHandler.DoHandle, which holds Symbol and forwards it
        /// to OnNewFormFromOther.
        /// </summary>
        public MenuItem[] QueryMenuSingle(object QueryingTemplate, string Symbol)
        {
            if (QueryingTemplate.GetType() == typeof(QuotesGridTemplate)) return new MenuItem[0];

            MenuItem menuItem = new MenuItem("Show Quotes Grid for " + Symbol, new EventHandler(new SymbolEventHandler(Symbol, new SymbolHandler(OnNewFormFromOther)).DoHandle));

            return new MenuItem[] { menuItem };
        }
        #endregion

        #region IMenuFormSingleRecordSourceHandler Members

        /// <summary>
        /// Record-source expressions get exactly the same menu as plain symbols.
        /// </summary>
        public MenuItem[] QueryMenuSingleRecordSource(object QueryingTemplate, string Expression)
        {
            return QueryMenuSingle(QueryingTemplate, Expression);
        }

        #endregion



        #region IMenuFormSingleChartSourceWithDefaultFieldHandler Members

        /// <summary>
        /// Returns one parent item with a submenu of aggregations. It has eight entries when
        /// DisplayQSAAggregations is on and five when it is off, with the caller's intraday
        /// aggregation always second. The list is not de-duplicated, so a preferred value equal to
        /// Daily appears twice.
        /// </summary>
        public MenuItem[] QueryMenuSingleChartSourceWithDefaultField(
            object QueryingTemplate,
            string Expression,
            TimeSeriesSuite.Aggregation preferredIntradayAggregation)
        {
            if (QueryingTemplate.GetType() == typeof(QuotesGridTemplate)) return new MenuItem[0];

            TimeSeriesSuite.Aggregation[] aggs;
            if (EnablementsHandler.Instance.DisplayQSAAggregations)
            {
                aggs = new TimeSeriesSuite.Aggregation[]{
                    TimeSeriesSuite.Aggregation.Tick,
			        preferredIntradayAggregation,
			        TimeSeriesSuite.Aggregation.Daily,
			        TimeSeriesSuite.Aggregation.Weekly,
			        TimeSeriesSuite.Aggregation.Monthly,
			        TimeSeriesSuite.Aggregation.Quarterly,
			        TimeSeriesSuite.Aggregation.Semiannually,
			        TimeSeriesSuite.Aggregation.Annually};
            }
            else
            {
                aggs = new TimeSeriesSuite.Aggregation[]{
                    TimeSeriesSuite.Aggregation.Tick,
			        preferredIntradayAggregation,
			        TimeSeriesSuite.Aggregation.Daily,
			        TimeSeriesSuite.Aggregation.Weekly,
			        TimeSeriesSuite.Aggregation.Monthly};
            }

            MenuItem itm;
            itm = new MenuItem("Show Quotes Grid for " + Expression);
            foreach (TimeSeriesSuite.Aggregation agg in aggs)
            {
                // The submenu label comes from AggregationType, but the handler receives the
                // upper-cased ToString of the whole aggregation, which becomes the prefix of the
                // grid expression.
                itm.MenuItems.Add(new MenuItem(agg.AggregationType.ToString(),
                                   new EventHandler(
                                       new SymbolAndAggregationEventHandler(
                                           Expression,
                                           agg.ToString().ToUpper(),
                                           new SymbolAndAggregationHandler(OnNewFormFromOtherChartSource)
                                           ).DoHandle
                                       )
                                   ));

            }

            return new MenuItem[] { itm };
        }
        #endregion



        #region IMenuFormMultiHandler Members

        /// <summary>
        /// Opens a single grid holding all selected symbols, not one window per symbol.
        /// </summary>
        public MenuItem[] QueryMenuMulti(object QueryingTemplate, string[] Symbols)
        {
            if (QueryingTemplate.GetType() == typeof(QuotesGridTemplate)) return new MenuItem[0];

            MenuItem menuItem = new MenuItem("Show Quotes Grid for Selected Symbols", new EventHandler(new MultiSymbolsEventHandler(Symbols, new MultiSymbolsHandler(OnNewFormFromOtherMulti)).DoHandle));

            return new MenuItem[] { menuItem };
        }
        #endregion

        #region Menus New Form Handlers

        private void OnNewFormFromOther(string symbol)
        {
            AvalancheFormFactory.Instance.Create(
                Moniker,
                new QuotesGridForm.OnSetSymbol(symbol),
                "New Quotes Grid for " + symbol);
        }

        /// <summary>
        /// Strips one leading '=' from the symbol and prefixes the aggregation string, so with agg
        /// "A" both "=ABC" and "ABC" give "=A:ABC". The window title keeps the symbol as it was
        /// given.
        /// </summary>
        private void OnNewFormFromOtherChartSource(string symbol, string agg)
        {
            string expr = '=' + agg + ':' + (symbol.StartsWith("=") ? symbol.Substring(1) : symbol);
            AvalancheFormFactory.Instance.Create(
                Moniker,
                new QuotesGridForm.OnSetSymbol(expr),
                "New Quotes Grid for " + symbol);
        }

        private void OnNewFormFromOtherMulti(string[] symbols)
        {
            AvalancheFormFactory.Instance.Create(
                Moniker,
                new QuotesGridForm.OnSetSymbols(symbols),
                "New Quotes Grid for Selected Symbols");
        }

        #endregion
                
        /// <summary>
        /// This static field is shared by every grid. The host persists it as template data, and it
        /// starts from CreateDefault until saved data is loaded.
        /// </summary>
        [PersistentTemplateField()]
        public static SQuotesGridProperties DefaultFormProperties = SQuotesGridProperties.CreateDefault();


        /// <summary>
        /// Any exception while reading saved template data is swallowed and the defaults are
        /// rebuilt, so damaged saved settings do not stop loading.
        /// </summary>
        public override void DeserializeTemplateData(IFormatter formatter, Stream stream)
        {
            try
            {
                base.DeserializeTemplateData(formatter, stream);
            }
            catch
            {
                DefaultFormProperties = SQuotesGridProperties.CreateDefault();
            }
        }

        public override void ResetTemplateData()
        {
            DefaultFormProperties = SQuotesGridProperties.CreateDefault();
        }

        /// <summary>
        /// Undoable replacement of DefaultFormProperties. Both constructors clone their arguments,
        /// so later edits to the caller's objects do not change what is applied or restored.
        /// </summary>
        [Serializable()]
        internal class ChangeDefaultPropertiesForNewWindows 
            : DoAndUndoUserAction
        {
            SQuotesGridProperties myOldProperties;
            SQuotesGridProperties myNewProperties;            

            /// <summary>
            /// The old value is snapshotted from the current defaults at construction time, so the
            /// action must be built before the defaults change.
            /// </summary>
            public ChangeDefaultPropertiesForNewWindows(SQuotesGridProperties newProperties)
            {
                myNewProperties = newProperties.Clone();
                myOldProperties = DefaultFormProperties.Clone();
            }
            public ChangeDefaultPropertiesForNewWindows(SQuotesGridProperties oldProperties, SQuotesGridProperties newProperties)
            {
                myNewProperties = newProperties.Clone();
                myOldProperties = oldProperties.Clone();
            }

            /// <summary>
            /// The stored clone itself becomes the default. The returned action has old and new
            /// swapped, so performing it restores the earlier settings, and performing its result
            /// re-applies them.
            /// </summary>
            protected override DoAndUndoUserAction Perform()
            {
                DefaultFormProperties = myNewProperties;
                return new ChangeDefaultPropertiesForNewWindows(myNewProperties, myOldProperties);
            }

            public override string GetActionName()
            {
                return "Change Default Quotes Grid Display Settings";
            }
        }
        #region ToolbarProvider

        /// <remarks>
        /// Schema:<br/>
        /// Quotes Grid Toolbar     : QuotesGridToolbar<br/>
        ///  Insert New Symbols     : New symbol row<br/>
        ///  Delete Selected Symbols: Delete Symbols<br/>
        /// </remarks>
        public override ToolbarInfo[] DefinedToolbars()
        {
            return new ToolbarInfo[]{                
                new ToolbarInfo(QUOTES_GRID_TOOLBAR, true, INSERT_SYMBOL_BUTTON, DELETE_SYMBOL_BUTTON)               
            };
        }

        public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
        {
            return new ToolbarItemGroupInfo[]{
                new ToolbarItemGroupInfo(QUOTES_GRID_TOOLBAR, "Quotes grid toolbar items", true,
                    new ToolbarItemInfo(INSERT_SYMBOL_BUTTON    , "Insert symbol(s)"  ,AvalancheImages.Add),
                    new ToolbarItemInfo(DELETE_SYMBOL_BUTTON    , "Delete symbol(s)"  ,AvalancheImages.Delete)
                )};
        }


        /// <summary>
        /// Unknown names yield ControlledToolbarItem.EMPTY rather than null.
        /// </summary>
        public override ControlledToolbarItem CreateToolbarItem(string name)
        {
            switch (name)
            {
                #region Quotes Grid
                case INSERT_SYMBOL_BUTTON:
                    return ToolbarBuilder.CreateControlledPushButton(
                        AvalancheImages.Add,
                        "Insert Symbol", "Insert Symbol(s)", LorleZo.ToolbarItemDisplayStyle.ImageAndText);

                case DELETE_SYMBOL_BUTTON:
                    return ToolbarBuilder.CreateControlledPushButton(
                        AvalancheImages.Delete,
                        "Delete Symbol", "Delete Symbol(s)", LorleZo.ToolbarItemDisplayStyle.ImageAndText);
                #endregion
                default:
                    return ControlledToolbarItem.EMPTY;
            }
        }
        #endregion

        #region IToolController Members

        /// <summary>
        /// Both buttons use the same controller type, distinguished only by the name passed in;
        /// unknown names return null.
        /// </summary>
        public override LorleZo.IToolbarItemController CreateToolbarItemController(string name)
        {
            switch (name)
            {
                #region Quotes Grid
                case INSERT_SYMBOL_BUTTON:
                case DELETE_SYMBOL_BUTTON:
                    return new LorleZo.ToolbarButtonController(name);
                #endregion
                default:
                    return null;
            }
        }

        #endregion
    }   
}
