/*
 * Keeps one shared list of registered form templates and answers every menu query from it. Each
 * query walks the templates in registration order, asks only those that implement that query's
 * handler interface, and feeds the answers to a MenuGroups, which turns them into one flat array.
 * The overloads without an aggregation pass ourDefaultIntradayAggregation. Registration and
 * queries share the list, so the order of the returned items depends on the order of AddTemplate
 * calls.
 */
#region Using Directives

using System;
using System.Collections;
using System.Windows.Forms;
using DalleZo.Avalanche.TimeSeriesSuite;

#endregion

namespace DalleZo.Avalanche.PlugIn
{
    /// <summary>
    /// Singleton that builds the "view this symbol in another window" pop-up menus. PlugInManager
    /// registers the active form templates in their sorted order; each query asks every template
    /// that handles that kind of query for its items and groups them by the template's
    /// MenuPosition: top items first, then middle, then bottom, with a separator between the
    /// groups that have items.
    /// </summary>
    public class PopUpMenuManager
    {
        /// <summary>
        /// Intraday aggregation handed to aggregation-aware handlers when the caller names none;
        /// it is the fallback the charts use for non-intraday views.
        /// </summary>
        private static readonly Aggregation ourDefaultIntradayAggregation = Aggregation.Intraday10min;

        /// <summary>
        /// The single instance, made by the first read of Instance.
        /// </summary>
        private static PopUpMenuManager ourInstance = null;

        /// <summary>
        /// Holds FormTemplate objects in registration order, which is also the order of items
        /// within each menu group.
        /// </summary>
        private ArrayList myTemplates = new ArrayList();

        private PopUpMenuManager()
        {
        }

        /// <summary>
        /// Created on first use without locking; menus are built on the UI thread.
        /// </summary>
        public static PopUpMenuManager Instance
        {
            get
            {
                // The first caller creates the instance; every later call returns that same
                // object.
                if (ourInstance == null)
                    ourInstance = new PopUpMenuManager();
                return ourInstance;
            }
        }

        #region Template registration

        /// <summary>
        /// Appends the template; adding one that is already registered does nothing.
        /// </summary>
        public void AddTemplate(FormTemplate template)
        {
            // Null is ignored, and Contains uses Equals, so a template is listed at most once.
            if (template != null && !myTemplates.Contains(template))
                myTemplates.Add(template);
        }

        public void RemoveTemplate(FormTemplate template)
        {
            // Removing a template that was never added leaves the list unchanged.
            myTemplates.Remove(template);
        }

        #endregion

        #region Queries

        /// <summary>
        /// No future handling and the default aggregation: futureSymbol ends up equal to symbol.
        /// </summary>
        public MenuItem[] GetMenuItemsForSingle(object queryingTemplate, string symbol)
        {
            return GetMenuItemsForSingle(queryingTemplate, symbol, false, null, ourDefaultIntradayAggregation);
        }

        /// <summary>
        /// Same as the shorter overload, but aggregation-aware handlers receive the given
        /// aggregation.
        /// </summary>
        public MenuItem[] GetMenuItemsForSingle(object queryingTemplate, string symbol, Aggregation preferredIntradayAggregation)
        {
            return GetMenuItemsForSingle(queryingTemplate, symbol, false, null, preferredIntradayAggregation);
        }

        /// <summary>
        /// For a future, the future-symbol handlers are asked about ergonomicName (the chain's
        /// short name) when one is given; every other handler gets the symbol itself.
        /// </summary>
        public MenuItem[] GetMenuItemsForSingle(object queryingTemplate, string symbol, bool isFuture, string ergonomicName)
        {
            return GetMenuItemsForSingle(queryingTemplate, symbol, isFuture, ergonomicName, ourDefaultIntradayAggregation);
        }

        private MenuItem[] GetMenuItemsForSingle(object queryingTemplate, string symbol, bool isFuture, string ergonomicName, Aggregation aggregation)
        {
            // The ergonomic name replaces the symbol only when isFuture is true and the name is
            // non-null and non-empty; in every other case the future handlers also receive symbol.
            string futureSymbol = isFuture && ergonomicName != null && ergonomicName.Length > 0 ? ergonomicName : symbol;
            MenuGroups groups = new MenuGroups();
            foreach (FormTemplate template in myTemplates)
            {
                // A template that implements more than one of these interfaces is asked once for
                // each, in this order: plain, with aggregation, future. All of its answers land in
                // the same position group.
                if (template is IMenuFormSingleSymbolHandler)
                    groups.Add(template, ((IMenuFormSingleSymbolHandler)template).QueryMenuSingle(queryingTemplate, symbol));
                if (template is IMenuFormSingleSymbolWithAggregationHandler)
                    groups.Add(template, ((IMenuFormSingleSymbolWithAggregationHandler)template).QueryMenuSingle(queryingTemplate, symbol, aggregation));
                if (template is IMenuFormSingleFutureSymbolHandler)
                    groups.Add(template, ((IMenuFormSingleFutureSymbolHandler)template).QueryMenuSingle(queryingTemplate, futureSymbol));
            }
            // With no matching templates, or only empty answers, the result is an empty array.
            return groups.ToArray();
        }

        public MenuItem[] GetMenuItemsForMulti(object queryingTemplate, string[] symbols)
        {
            MenuGroups groups = new MenuGroups();
            foreach (FormTemplate template in myTemplates)
            {
                // Only templates that implement the multi-symbol interface are asked, and all of
                // them receive the whole symbols array.
                if (template is IMenuFormMultiHandler)
                    groups.Add(template, ((IMenuFormMultiHandler)template).QueryMenuMulti(queryingTemplate, symbols));
            }
            return groups.ToArray();
        }

        public MenuItem[] GetMenuItemsForSingleRecordSource(object queryingTemplate, string expression)
        {
            return GetMenuItemsForSingleRecordSource(queryingTemplate, expression, ourDefaultIntradayAggregation);
        }

        public MenuItem[] GetMenuItemsForSingleRecordSource(object queryingTemplate, string expression, Aggregation preferredIntradayAggregation)
        {
            MenuGroups groups = new MenuGroups();
            foreach (FormTemplate template in myTemplates)
            {
                // Both record-source interfaces are checked, so one template can add items twice;
                // only the second receives the aggregation.
                if (template is IMenuFormSingleRecordSourceHandler)
                    groups.Add(template, ((IMenuFormSingleRecordSourceHandler)template).QueryMenuSingleRecordSource(queryingTemplate, expression));
                if (template is IMenuFormSingleRecordSourceWithAggregationHandler)
                    groups.Add(template, ((IMenuFormSingleRecordSourceWithAggregationHandler)template).QueryMenuSingleRecordSource(queryingTemplate, expression, preferredIntradayAggregation));
            }
            return groups.ToArray();
        }

        public MenuItem[] GetMenuItemsForSingleChartSourceWithDefaultField(object queryingTemplate, string expression)
        {
            return GetMenuItemsForSingleChartSourceWithDefaultField(queryingTemplate, expression, ourDefaultIntradayAggregation);
        }

        public MenuItem[] GetMenuItemsForSingleChartSourceWithDefaultField(object queryingTemplate, string expression, Aggregation preferredIntradayAggregation)
        {
            MenuGroups groups = new MenuGroups();
            foreach (FormTemplate template in myTemplates)
            {
                // Chart-source queries accept only the aggregation-aware interface; there is no
                // plain variant.
                if (template is IMenuFormSingleChartSourceWithDefaultFieldWithAggregationHandler)
                    groups.Add(template, ((IMenuFormSingleChartSourceWithDefaultFieldWithAggregationHandler)template).QueryMenuSingleChartSourceWithDefaultField(queryingTemplate, expression, preferredIntradayAggregation));
            }
            return groups.ToArray();
        }

        public MenuItem[] GetMenuItemsForSingleChartSourceWithoutDefaultField(object queryingTemplate, string expression)
        {
            return GetMenuItemsForSingleChartSourceWithoutDefaultField(queryingTemplate, expression, ourDefaultIntradayAggregation);
        }

        public MenuItem[] GetMenuItemsForSingleChartSourceWithoutDefaultField(object queryingTemplate, string expression, Aggregation preferredIntradayAggregation)
        {
            MenuGroups groups = new MenuGroups();
            foreach (FormTemplate template in myTemplates)
            {
                // Same pattern as the default-field query, using the interface without a default
                // field.
                if (template is IMenuFormSingleChartSourceWithoutDefaultFieldWithAggregationHandler)
                    groups.Add(template, ((IMenuFormSingleChartSourceWithoutDefaultFieldWithAggregationHandler)template).QueryMenuSingleChartSourceWithoutDefaultField(queryingTemplate, expression, preferredIntradayAggregation));
            }
            return groups.ToArray();
        }

        #endregion

        #region MenuGroups

        /// <summary>
        /// Collects the answers of one query in top, middle and bottom groups, each in template
        /// order.
        /// </summary>
        private class MenuGroups
        {
            /// <summary>
            /// One list per MenuPosition; Add appends to them and ToArray joins them.
            /// </summary>
            private ArrayList myTop = new ArrayList();
            private ArrayList myMiddle = new ArrayList();
            private ArrayList myBottom = new ArrayList();

            public void Add(FormTemplate template, MenuItem[] items)
            {
                // Null or empty answers are dropped here, so they never make a group non-empty and
                // never cause a separator.
                if (items == null || items.Length == 0)
                    return;
                // Every template that answers must also implement IMenuHandlerBase; otherwise this
                // cast throws InvalidCastException.
                switch (((IMenuHandlerBase)template).MenuPosition)
                {
                    case MenuSymbolHandlerPosition.PositionTop:
                        myTop.AddRange(items);
                        break;
                    case MenuSymbolHandlerPosition.PositionBottom:
                        myBottom.AddRange(items);
                        break;
                    // Any position other than top or bottom is placed in the middle group.
                    default:
                        myMiddle.AddRange(items);
                        break;
                }
            }

            public MenuItem[] ToArray()
            {
                ArrayList result = new ArrayList();
                // Example: two top items, no middle items, one bottom item gives top1, top2, "-",
                // bottom1. A separator goes only between non-empty groups, never first or last.
                foreach (ArrayList group in new ArrayList[] { myTop, myMiddle, myBottom })
                {
                    if (group.Count == 0)
                        continue;
                    if (result.Count > 0)
                        result.Add(new MenuItem("-"));
                    result.AddRange(group);
                }
                // ToArray with typeof(MenuItem) builds a MenuItem[] directly, so the cast always
                // succeeds.
                return (MenuItem[])result.ToArray(typeof(MenuItem));
            }
        }

        #endregion
    }
}
