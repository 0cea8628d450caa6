/*
 * Builds the chart window's Studies, Time Templates and Seasonal menus each time they pop up, and
 * handles drawing-tool buttons, context menus on scales, panes and header cells, and drag and drop
 * of chart objects. What the menus offer depends on the selection.
 * GetTargetChartDataSourceProvider resolves one data source provider and
 * GetTargetChartDataSourceProviders resolves a group of two or more; both fall back from the
 * selection to the whole chart. Study factories come from registered study creators whose
 * parameters have defaults. Time template changes, pane deletion and drag-and-drop moves run
 * through the shared UndoBuffer, and proxies taken from a provider are released with
 * DecrementRefCount once read.
 */
using System;
using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility.CrashReporting;
using DalleZo.Utility.Undo;
using System.Collections;
using System.Drawing;
using DalleZo.Avalanche.Printing;
using System.Drawing.Printing;
using System.Windows.Forms;
using LorleZo;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DataSource = DalleZo.Avalanche.Charts.ChartDataSource;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace Avalanche.Application.Charts
{
    public partial class ChartWindow : AvalancheFormBase, EditMenuUpdater, AddedToWorkspaceListener, ControlFix, DomObjectContainer, DomObject, ContextMenuOpener, Saveable, IPrintable, IPrintableHeader, ISymbolEditReplacer, ISymbolLinkReceiver, ISymbolLinkClient
    {
        /// <summary>
        /// Rebuilds the menu from scratch: a recent section, a separator, then every applicable
        /// study. A recent study therefore appears twice, once in each section. Both sections use
        /// the same comparer, so each is in the same order.
        /// </summary>
        private void FillStudiesMenu(MenuItem studyMenu)
        {
            studyMenu.MenuItems.Clear();
            StudyFactory[] studyFactories = GetApplicableStudies();
            Array.Sort(studyFactories, new StudyFactoryComparer());

            // build recent inventory
            ArrayList sortedRecentStudies = new ArrayList();
            foreach (string recent in ourRecentStudies)
            {
                StudyFactory matching = null;
                foreach (StudyFactory fac in studyFactories)
                {
                    if (fac.Description == recent) { matching = fac; break; }
                }
                if (matching != null)
                {
                    sortedRecentStudies.Add(matching);
                    // Stops once RecentStudiesToDisplay matches are found. For example, with five
                    // stored names of which the second is not applicable, the limit is filled from
                    // the first, third, fourth and so on.
                    if (sortedRecentStudies.Count == RecentStudiesToDisplay) break;
                }
            }
            // The recent section is chosen by recency but shown in comparer order.
            sortedRecentStudies.Sort(new StudyFactoryComparer());
            // populate recent studies menu items
            foreach (StudyFactory fac in sortedRecentStudies)
                studyMenu.MenuItems.Add(new MyStudyMenuItem(fac));
            // add separator line between recent and all
            if (studyMenu.MenuItems.Count != 0)
                studyMenu.MenuItems.Add(new MenuItem("-"));
            // populate all studies items
            foreach (StudyFactory fac in studyFactories)
                studyMenu.MenuItems.Add(new MyStudyMenuItem(fac));
            // add a None item is necessary
            if (studyMenu.MenuItems.Count == 0)
            {
                MenuItem item = new MenuItem("None");
                item.Enabled = false;
                studyMenu.MenuItems.Add(item);
            }
        }
        
        /// <summary>
        /// Refilling on each popup keeps the list in step with the current selection, because
        /// applicability depends on the target data sources.
        /// </summary>
        private void OnStudyMenuPopup(object sender, EventArgs args)
        {
            FillStudiesMenu(myStudyMenu);
        }

        /// <summary>
        /// The edit entry is always present. The clear and template entries are added only when a
        /// single target data source resolves and its inner source is a TimeTemplateUser.
        /// </summary>
        private void FillTimeTemplatesMenu(MenuItem ttMenu)
        {
            ttMenu.MenuItems.Clear();
            MenuItem item = new MenuItem("Edit Time Templates", OnEditTimeTemplates);
            ttMenu.MenuItems.Add(item);
            ChartDataSourceProvider p = GetTargetChartDataSourceProvider();
            // With no resolvable target, the menu holds only the edit entry, and no proxy has been
            // taken that would need releasing.
            if (p == null) return;
            ChartDataSourceProxy proxy = p.GetImbuedIdentity();
            DalleZo.Avalanche.Charts.ChartDataSource src = proxy.GetInner();
            if (src is TimeTemplateUser)
            {
                TimeTemplateUser ttUser = src as TimeTemplateUser;
                string currentName = ttUser.TimeTemplate;
                // Clear is offered only when a template is set, so a null name gives no Clear
                // item.
                if (currentName != null)
                {
                    ttMenu.MenuItems.Add(new MenuItem("-"));
                    item = new MenuItem("Clear Time Template", OnClearTimeTemplate);
                    ttMenu.MenuItems.Add(item);
                }
                string[] names = TimeTemplatesManager.Instance.GetTemplatesNames();
                // Adds a separator before the names only when there is at least one template.
                if (names.Length > 0)
                    ttMenu.MenuItems.Add(new MenuItem("-"));
                foreach (string name in names)
                {
                    // The item text is the template name, and OnSetTimeTemplate reads it back as
                    // the name to apply.
                    MenuItem template = new MenuItem(name, OnSetTimeTemplate);
                    // The item whose name equals the current template is checked. When no template
                    // is set, currentName is null and nothing is checked.
                    if (name == currentName) template.Checked = true;
                    ttMenu.MenuItems.Add(template);
                }
            }
            // Releases both the inner source and the proxy on every path past the null check,
            // whether or not the source uses templates.
            src.DecrementRefCount();
            proxy.DecrementRefCount();
        }

        private void OnTimeTemplatesMenuPopup(object sender, EventArgs args)
        {
            FillTimeTemplatesMenu(myTimeTemplatesMenuItem);
        }

        private void OnEditTimeTemplates(object sender, EventArgs args)
        {
            TimeTemplatesManager.Instance.InvokeTemplatesDialog(this);
        }

        private void OnClearTimeTemplate(object sender, EventArgs args)
        {
            SetTimeTemplate(null);
        }
        
        /// <summary>
        /// Relies on the sender being one of the template items built in FillTimeTemplatesMenu,
        /// whose Text is exactly the template name.
        /// </summary>
        private void OnSetTimeTemplate(object sender, EventArgs args)
        {
            string newTemplateName = (sender as MenuItem).Text;
            SetTimeTemplate(newTemplateName);
        }
        
        /// <summary>
        /// Reads the current template only so it can be handed to the undo action as the value to
        /// restore. The change itself is applied by executing ChangeTimeTemplateAction through the
        /// UndoBuffer, against the provider rather than the proxy.
        /// </summary>
        private void SetTimeTemplate(string newTemplateName)
        {
            ChartDataSourceProvider p = GetTargetChartDataSourceProvider();
            // Does nothing when no single target resolves, so no undo entry is created.
            if (p == null) return;
            string current = null;
            ChartDataSourceProxy proxy = p.GetImbuedIdentity();
            ChartDataSource src = proxy.GetInner();
            if (src is TimeTemplateUser)
            {
                TimeTemplateUser ttUser = src as TimeTemplateUser;
                current = ttUser.TimeTemplate;
            }
            src.DecrementRefCount();
            proxy.DecrementRefCount();
            // The later checks override the earlier ones. Current "A" to new "B" gives "Change
            // Time Template", null to "B" gives "Set Time Template", and any null new name gives
            // "Clear Time Template", even when current is also null.
            string desc = "Change Time Template";
            if (current == null) desc = "Set Time Template";
            if (newTemplateName == null) desc = "Clear Time Template";
            UndoBuffer.Get.Execute(new ChangeTimeTemplateAction(this, p, newTemplateName, current, desc));
        }

        /// <summary>
        /// Recreates both seasonal items on each popup instead of keeping them from the previous
        /// opening.
        /// </summary>
        private void OnSeasonalMenuPopup(object sender, EventArgs args)
        {
            mySeasonalMenu.MenuItems.Clear();
            mySeasonalMenu.MenuItems.Add(CreateAddSeasonalMenuItem());
            mySeasonalMenu.MenuItems.Add(CreateAddSeasonalSpreadMenuItem());
        }

        /// <summary>
        /// Only layer objects that are ChartDataSourceProviders are offered to the predicate, so
        /// every entry in the result can be cast to ChartDataSourceProvider by the callers.
        /// </summary>
        private ArrayList FindAllMatchingDataSources(Layer layer, MatchLayerObject match)
        {
            ArrayList matched = new ArrayList();
            foreach (LayerObject lo in layer.LayerObjects)
                if (lo is ChartDataSourceProvider && match(lo))
                    matched.Add(lo);
            return matched;
        }

        /// <summary>
        /// Concatenates the matches of each layer in the group's layer order.
        /// </summary>
        private ArrayList FindAllMatchingDataSources(LayerGroup g, MatchLayerObject match)
        {
            ArrayList matched = new ArrayList();
            foreach (Layer layer in g.Layers)
                matched.AddRange(FindAllMatchingDataSources(layer, match));
            return matched;
        }

        /// <summary>
        /// Used through the MatchLayerObject delegate to narrow a search to symbols. Because of the
        /// filter in FindAllMatchingDataSources, it only ever sees providers.
        /// </summary>
        public bool IsSymbol(LayerObject o)
        {
            return o is Symbol;
        }

        /// <summary>
        /// Used as a delegate that accepts every provider, symbols included, so the wider search is
        /// a superset of the symbol search.
        /// </summary>
        public bool MatchAnyChartDataSourceProvider(LayerObject o)
        {
            return o is ChartDataSourceProvider;
        }

        /// <summary>
        /// Returns a group only when it has more than one member. Symbols take precedence over
        /// other providers, and the selected layer group or value scale takes precedence over the
        /// whole chart. For example, a selected group with three symbols yields those three. With
        /// one symbol and one other provider it yields both providers. With one provider in total
        /// it yields nothing from the group and falls back to scanning all panes.
        /// </summary>
        private ChartDataSourceProvider[] GetTargetChartDataSourceProviders()
        {
            SelectionManager selectionManager = myChartControl.Chart.SelectionManager;
            Object selected = selectionManager.SelectedObject;
            ArrayList foundTargets = new ArrayList();
            if (selected is LayerGroup)
            {
                ArrayList symbols = FindAllMatchingDataSources(
                    selected as LayerGroup, new MatchLayerObject(IsSymbol));
                if (symbols.Count > 1)
                    foundTargets.AddRange(symbols);
                else
                {
                    ArrayList anyChartDataSourceProviders = FindAllMatchingDataSources(
                        selected as LayerGroup, new MatchLayerObject(MatchAnyChartDataSourceProvider));
                    if (anyChartDataSourceProviders.Count > 1)
                        foundTargets.AddRange(anyChartDataSourceProviders); 
                }
            }
            else if (selected is ValueScale)
            {
                // For a value scale, only its first layer is searched.
                Layer firstLayer = (((ValueScale) selected).Layers)[0] as Layer;
                ArrayList symbols = FindAllMatchingDataSources(
                    firstLayer, new MatchLayerObject(IsSymbol));
                if (symbols.Count > 1)
                    foundTargets.AddRange(symbols);
                else
                {
                    ArrayList anyChartDataSourceProviders = FindAllMatchingDataSources(
                        firstLayer, new MatchLayerObject(MatchAnyChartDataSourceProvider));
                    if (anyChartDataSourceProviders.Count > 1)
                        foundTargets.AddRange(anyChartDataSourceProviders); 
                }
            }
            // The chart-wide scan runs only when the selection produced no group. It collects
            // symbols and all providers across every pane, and again keeps a list only when it has
            // more than one entry, so a result is either empty or has at least two elements.
            if (foundTargets.Count == 0)
            {
                ArrayList allSymbols = new ArrayList();
                ArrayList anyChartDataSourceProviders = new ArrayList();
                foreach (Pane pane in myChartControl.Chart.Panes)
                {
                    allSymbols.AddRange(FindAllMatchingDataSources(pane.LayerGroup, 
                        new MatchLayerObject(IsSymbol)));
                    anyChartDataSourceProviders.AddRange(FindAllMatchingDataSources(pane.LayerGroup, 
                        new MatchLayerObject(MatchAnyChartDataSourceProvider)));
                }
                if (allSymbols.Count > 1)
                    foundTargets.AddRange(allSymbols);
                else if (anyChartDataSourceProviders.Count > 1)
                    foundTargets.AddRange(anyChartDataSourceProviders);
            }
            return (ChartDataSourceProvider[]) foundTargets.ToArray(typeof(ChartDataSourceProvider));
        }

        /// <summary>
        /// Resolves the single provider a command should act on. A directly selected provider comes
        /// first, then the provider owning a selected visual object. After that come a lone symbol,
        /// or failing that a lone provider, within the selected layer group or the first layer of
        /// the selected value scale. The last resort is the same uniqueness test across all panes.
        /// It returns null when each step finds zero or several candidates, for example a chart
        /// with one symbol in each of two panes.
        /// </summary>
        private ChartDataSourceProvider GetTargetChartDataSourceProvider()
        {
            SelectionManager selectionManager = myChartControl.Chart.SelectionManager;
            Object selected = selectionManager.SelectedObject;
            ChartDataSourceProvider selectedCDSP = null;
            if (selectionManager.SelectedObject is ChartDataSourceProvider)
                selectedCDSP = (ChartDataSourceProvider) selectionManager.SelectedObject;
            else if (selectionManager.SelectedObject is VisualObject)
            {
                VisualObject vo = selectionManager.SelectedObject as VisualObject;
                if (vo.Owner is ChartDataSourceProvider)
                    selectedCDSP = (ChartDataSourceProvider) vo.Owner;
            }
            // This step is reached only when the selection is neither a provider nor a visual
            // object owned by one.
            if (selectedCDSP == null)
            {
                if (selected is LayerGroup)
                {
                    ArrayList symbols = FindAllMatchingDataSources(
                        selected as LayerGroup, new MatchLayerObject(IsSymbol));
                    if (symbols.Count == 1)
                        selectedCDSP = (ChartDataSourceProvider)symbols[0];
                    else
                    {
                        ArrayList anyChartDataSourceProviders = FindAllMatchingDataSources(
                            selected as LayerGroup, new MatchLayerObject(MatchAnyChartDataSourceProvider));
                        if (anyChartDataSourceProviders.Count == 1)
                            selectedCDSP = (ChartDataSourceProvider)anyChartDataSourceProviders[0];
                    }
                }
                else if (selected is ValueScale)
                {
                    Layer firstLayer = (((ValueScale) selected).Layers)[0] as Layer;
                    ArrayList symbols = FindAllMatchingDataSources(
                        firstLayer, new MatchLayerObject(IsSymbol));
                    if (symbols.Count == 1)
                        selectedCDSP = (ChartDataSourceProvider)symbols[0];
                    else
                    {
                        ArrayList anyChartDataSourceProviders = FindAllMatchingDataSources(
                            firstLayer, new MatchLayerObject(MatchAnyChartDataSourceProvider));
                        if (anyChartDataSourceProviders.Count == 1)
                            selectedCDSP = (ChartDataSourceProvider)anyChartDataSourceProviders[0];
                    }
                }
            }
            // The chart-wide fallback also applies when the selected group or scale held several
            // candidates. Exactly one symbol wins over exactly one provider.
            if (selectedCDSP == null)
            {
                ArrayList allSymbols = new ArrayList();
                ArrayList anyChartDataSourceProviders = new ArrayList();
                foreach (Pane pane in myChartControl.Chart.Panes)
                {
                    allSymbols.AddRange(FindAllMatchingDataSources(pane.LayerGroup, 
                        new MatchLayerObject(IsSymbol)));
                    anyChartDataSourceProviders.AddRange(FindAllMatchingDataSources(pane.LayerGroup, 
                        new MatchLayerObject(MatchAnyChartDataSourceProvider)));
                }
                if (allSymbols.Count == 1)
                    selectedCDSP = (ChartDataSourceProvider)allSymbols[0];
                else if (anyChartDataSourceProviders.Count == 1)
                    selectedCDSP = (ChartDataSourceProvider)anyChartDataSourceProviders[0];
            }
            return selectedCDSP;
        }

        /// <summary>
        /// A creator whose description starts with the fixed prefix is offered only when the
        /// enablements flag allows it. All other creators are always enabled.
        /// </summary>
        private bool IsStudyEnabled(StudyCreator creator)
        {
            string desc = creator.GetDescription();
            return !desc.StartsWith("Traders International") || EnablementsHandler.Instance.AllowTIStudies;
        }

        /// <summary>
        /// For each enabled creator, checks its parameters and chooses which factories to build.
        /// Integer and double parameters must have defaults. A data-source-and-fields parameter
        /// counts toward dsapCount when the string form of its default is null, and each of its
        /// field properties must have a default. A creator that passes can add up to two factories:
        /// one single-source or no-source factory and one double-source factory.
        /// </summary>
        private StudyFactory[] GetApplicableStudies()
        {
            ArrayList factories = new ArrayList();
            // Both the single target and the multi-target group are resolved once, before the
            // creator loop, and shared by every creator.
            ChartDataSourceProvider cdsp = GetTargetChartDataSourceProvider();
            ChartDataSourceProvider[] cdsps = GetTargetChartDataSourceProviders();
            StudyCreator[] creators = ChartsTemplate.GetStudyCreators();
            for (int i = 0; i < creators.Length; i++)
            {
                if (IsStudyEnabled(creators[i]))
                {
                    bool allDefaulted = true;
                    int dsapCount = 0;
                    int allDsapCount = 0;
                    string dsapDsName = null;
                    ArrayList allDsFieldNames = new ArrayList();
                    foreach (StudyTemplateField field in creators[i].GetFields())
                    {
                        if (field.Value is IntProperty)
                        {
                            IntProperty prop = field.Value as IntProperty;
                            // A defaulted numeric parameter lets the scan continue. The first one
                            // without a default rules the creator out and leaves the field loop.
                            if (prop.DefaultValue != null) continue;
                            allDefaulted = false; 
                            break;
                        }
                        else if (field.Value is DoubleProperty)
                        {
                            DoubleProperty prop = field.Value as DoubleProperty;
                            if (prop.DefaultValue != null) continue;
                            allDefaulted = false;
                            break;
                        }
                        else if (field.Value is DataSourceAndFieldsProperty)
                        {
                            DataSourceAndFieldsProperty prop = field.Value as DataSourceAndFieldsProperty;
                            // Names are collected in field order, so allDsFieldNames[0] and [1]
                            // are the first two data-source parameters, paired below with cdsps[0]
                            // and cdsps[1].
                            allDsFieldNames.Add(prop.Name);
                            allDsapCount++;
                            if (prop.DefaultValue.ToString() == null)
                            {
                                dsapDsName = prop.Name;
                                dsapCount++;
                            }
                            foreach (FieldProperty fieldProp in prop.Fields)
                            {
                                if (fieldProp.DefaultValue == null)
                                {
                                    allDefaulted = false;
                                    // This break leaves only the inner field loop. The outer loop
                                    // carries on, but allDefaulted stays false, so the creator is
                                    // still excluded.
                                    break;
                                }
                            }
                        }
                    }
                    if (allDefaulted)
                    {
                        // One unresolved data-source parameter is bound to the single target, and
                        // the factory is built for that provider's layer. With no single target,
                        // or with two or more such parameters, no factory comes from this branch.
                        // With zero, the study needs no source.
                        if (dsapCount == 1 && cdsp != null)
                        {
                            DalleZo.Avalanche.Charts.Layer layer = cdsp.Layer;
                            ChartDataSourceProxy dsp = cdsp.GetImbuedIdentity();
                            factories.Add(new SingleDataSourceStudyFactory(myKit, dsp, dsapDsName,
                                creators[i], layer, this, creators[i].GetDescription()));
                            // Releases the proxy obtained two lines up once the factory has been
                            // constructed with it.
                            dsp.DecrementRefCount();
                        }
                        else if (dsapCount == 0)
                            factories.Add(new NoDataSourceStudyFactory(myKit, creators[i], this, 
                                creators[i].GetDescription()));
                        // A two-input study is offered only when the creator allows explicit
                        // inputs, has exactly two data-source parameters, places everything in a
                        // separate pane, and at least two targets were found. Only the first two
                        // targets are used.
                        if (creators[i].ExplicitInputsAllowed &&
                            cdsps.Length >= 2 &&
                            allDsapCount == 2 &&
                            creators[i].GetPlacement() == StudyPlacement2.AllToSeparatePane)
                        {
                            ChartDataSourceProxy dsp0 = cdsps[0].GetImbuedIdentity();
                            ChartDataSourceProxy dsp1 = cdsps[1].GetImbuedIdentity();
                            Hashtable props = new Hashtable();
                            // The description is built from the targets' short names keyed by
                            // parameter name. This lets the menu text show which two sources the
                            // study will combine.
                            props[allDsFieldNames[0]] = dsp0.GetName(DalleZo.Avalanche.Charts.KindOfName.Short);
                            props[allDsFieldNames[1]] = dsp1.GetName(DalleZo.Avalanche.Charts.KindOfName.Short);
                            string desc = creators[i].GetDescription(props);
                            factories.Add(new DoubleDataSourceStudyFactory(myKit, dsp0, (string) allDsFieldNames[0],
                                dsp1, (string) allDsFieldNames[1], creators[i], this, desc));
                            dsp0.DecrementRefCount();
                            dsp1.DecrementRefCount();
                        }
                    }
                }
            }
            return (StudyFactory[]) factories.ToArray(typeof(StudyFactory));
        }

        private void OnEditStudies(object sender, EventArgs args)
        {
            ChartsTemplate.EditStudies();
        }

        private void OnSnapButtonCheckedChanged(object sender, EventArgs args)
        {
            InactiveChartTool.Snap = mySnapOptionButton.Checked;
        }

        private void OnZoomOutButtonClick(object sender, EventArgs e)
        {
            myChartControl.Chart.ZoomingManager.ZoomOut();
        }

        /// <summary>
        /// Relies on each drawing toolbar button's index matching the index of its template in
        /// PlugInManager's ChartToolTemplates. The matching button switches off tracking in peer
        /// windows and installs a new tool instance on the chart.
        /// </summary>
        public void BasicOnCheckedChange(Object sender, EventArgs args)
        {
            ToolbarPushButton senderButton = sender as ToolbarPushButton;
            for (int i = 0; i < myDrawingToolbarButtons.Length; i++)
                if (senderButton == myDrawingToolbarButtons[i].CurrentButton)
                {
                    TurnOffTrackingInAllOtherPeers();
                    myChartControl.Chart.ChartTool =
                        PlugInManager.Instance.ChartToolTemplates[i].NewTool(myChartControl.Chart);
                }
        }

        private void OnContextMenuOpeningByTimeScale(TimeScale timeScale, MouseEventArgs args)
        {
            // The tool sees the click before the menu is built, so the click can update state
            // first. Other buttons end after this call.
            myChartControl.Chart.ChartTool.OnClick(timeScale, args);
            if (args.Button == MouseButtons.Right)
            {
                // Without a subscriber no menu is shown. The subscriber must supply ContextMenu,
                // which is then shown at the click point on the scale's host control.
                if (myTimeScaleContextMenuOpened != null)
                {
                    ContextMenuOpenedEventArgs menuArgs =
                        new ContextMenuOpenedEventArgs(timeScale);
                    myTimeScaleContextMenuOpened(menuArgs);
                    menuArgs.ContextMenu.Show(
                        timeScale.Host as System.Windows.Forms.Control, new Point(args.X, args.Y));
                }
            }
        }

        private void OnContextMenuOpeningByValueScale(ValueScale valueScale, MouseEventArgs args)
        {
            myChartControl.Chart.ChartTool.OnClick(valueScale, args);
            if (args.Button == MouseButtons.Right)
            {
                if (myValueScaleContextMenuOpened != null)
                {
                    ContextMenuOpenedEventArgs menuArgs =
                        new ContextMenuOpenedEventArgs(valueScale);
                    myValueScaleContextMenuOpened(menuArgs);
                    menuArgs.ContextMenu.Show(
                        valueScale.Host as System.Windows.Forms.Control, new Point(args.X, args.Y));
                }
            }
        }

        private void OnContextMenuOpeningByLayerGroup(LayerGroup layerGroup, MouseEventArgs args)
        {
            // When either coordinate is -1, the click is not passed to the tool, but a
            // right-button event still opens the menu.
            if (args.X != -1 && args.Y != -1)
                myChartControl.Chart.ChartTool.OnClick(layerGroup, args);
            if (args.Button == MouseButtons.Right)
            {
                if (myLayerGroupContextMenuOpened != null)
                {
                    // The menu targets the selection as it stands after the tool handled the
                    // click, not the layer group itself.
                    ContextMenuOpenedEventArgs menuArgs =
                        new ContextMenuOpenedEventArgs(layerGroup.SelectionManager.SelectedObject);
                    myLayerGroupContextMenuOpened(menuArgs);
                    menuArgs.ContextMenu.Show(
                        layerGroup.Host as System.Windows.Forms.Control, new Point(args.X, args.Y));
                }
            }
        }

        private void OnContextMenuOpeningByHeaderCell(HeaderCellWithAssociatedVisualObject cell, MouseEventArgs args)
        {
            // The cell handles the click itself instead of the chart tool.
            cell.OnClick(args);
            if (args.Button == MouseButtons.Right)
            {
                if (myLayerGroupContextMenuOpened != null)
                {
                    ContextMenuOpenedEventArgs menuArgs =
                        new ContextMenuOpenedEventArgs(cell.VisualObject.Owner.GetVisualObjects().Length != 1 ?
                            cell.VisualObject.Owner : cell.VisualObject);
                    myLayerGroupContextMenuOpened(menuArgs);
                    menuArgs.ContextMenu.Show(
                        cell.VisualObject.Owner.Layer.LayerGroup.Host as System.Windows.Forms.Control, new Point(args.X, args.Y));
                }
            }
        }

        private void OnPaneDeleted(int paneNumber)
        {
            // Deleting through the UndoBuffer lets the pane removal be undone.
            UndoBuffer.Get.Execute(new DeletePaneAction(myChartControl.Chart, myChartControl.Chart.GetPane(paneNumber)));
        }

        /// <summary>
        /// Starts a drag from the object under the pointer and packs its symbol and quote-row
        /// forms, when it converts to a symbol, plus its serialized layer-object form. DoDragDrop
        /// blocks until the drop finishes, and all undoable work done meanwhile plus any source
        /// deletion is grouped into one composite undo action named after the outcome.
        /// </summary>
        private void OnLayerGroupSystemDragStart(DalleZo.Avalanche.Charts.LayerGroup layerGroup, MouseEventArgs args)
        {
            VisualObject visualObject = layerGroup.GetObjectAt(args.X, args.Y);
            // Nothing happens when the press is not over a visual object, and no composite action
            // is opened.
            if (visualObject != null)
            {
                LayerObject sourceObject = visualObject.Owner;
                DataObject dataObject = new DataObject();
                DESymbolInfo symbol = ConvertLayerObjectToDESymbol(sourceObject, visualObject);
                if (symbol != null)
                {
                    DESymbols attachment = new DESymbols();
                    attachment.Add(symbol);
                    dataObject.SetData(DEFormats.DESymbolFormat, attachment);
                    DEQuoteRows attachment2 = new DEQuoteRows();
                    // A source that is a Symbol is described by record expression, and any other
                    // source by alias.
                    attachment2.Add(new DEQuoteRowInfo(symbol.RecordExpression, sourceObject is Symbol ?
                        QuoteRowType.RecordExpression : QuoteRowType.Alias));
                    dataObject.SetData(DEFormats.DEQuoteRowFormat, attachment2);
                }
                SerializedSaveable serializedObject = SaveableSerializer.Serialize(
                    new SaveableLayerObject(sourceObject));
                DELayerObjectInfo layerObjectInfo = new DELayerObjectInfo(serializedObject, sourceObject.GetLongName(),
                    sourceObject is ChartDataSourceProvider);
                dataObject.SetData(DEFormats.DELayerObjectFormat, layerObjectInfo);
                // Marks this group as the drag source so OnLayerGroupSystemDragEnter refuses drops
                // back onto it. It is cleared right after the drag ends.
                myDragInitiator = layerGroup;
                Control control = layerGroup.Host as Control;
                string description = "Drag and Drop";
                // The composite action is opened before DoDragDrop so that actions executed by the
                // drop target are grouped with the deletion below.
                UndoBuffer.Get.BeginCompositeAction(description);
                DragDropEffects effect = control.DoDragDrop(dataObject, DragDropEffects.Copy | DragDropEffects.Move);
                myDragInitiator = null;
                // A move removes the source after the drop. If the source is alone in its layer:
                // with one value scale and more than one pane the whole pane goes; with several
                // scales the scale and its layers go; with one scale in the only pane just the
                // object goes. Otherwise just the object goes.
                if (effect == DragDropEffects.Move)
                {
                    Layer layer = sourceObject.Layer;
                    if (layer.LayerObjects.Count == 1)
                    {
                        int scaleCount = layerGroup.Layers.Count;
                        if (scaleCount == 1 && myChartControl.Chart.Panes.Count > 1)
                            UndoBuffer.Get.Execute(new DeletePaneAction(myChartControl.Chart,
                                myChartControl.Chart.GetPaneThatContains(layerGroup)));
                        else if (scaleCount > 1)
                            UndoBuffer.Get.Execute(new DeleteValueScaleAndAssociatedLayersAction(
                                myChartControl.Chart, sourceObject.Layer.ValueScale));
                        else
                            UndoBuffer.Get.Execute(new DeleteLayerObjectAction(sourceObject));
                    }
                    else
                        UndoBuffer.Get.Execute(new DeleteLayerObjectAction(sourceObject));
                    // These strings are read back from the data object after the drop, so the drop
                    // target is expected to have written them. A drop described as "Chart" gets no
                    // " from Chart to" suffix.
                    string dropDescription = (string) dataObject.GetData(DEFormats.DEDropDescriptionFormat);
                    description = "Move " + (string) dataObject.GetData(DEFormats.DEWhatDroppedFormat);
                    if (dropDescription != "Chart")
                        description += " from Chart to " + dropDescription;
                }
                else if (effect == DragDropEffects.Copy)
                    description = (string) dataObject.GetData(DEFormats.DEDropActionNameFormat);
                UndoBuffer.Get.EndCompositeAction(description);
            }
        }

        /// <summary>
        /// Accepts layer objects, showing their name, and symbol sets, showing their chart
        /// expressions. It creates the feedback painter used by OnLayerGroupSystemDragOver. A drag
        /// returning to its own source group is refused.
        /// </summary>
        private void OnLayerGroupSystemDragEnter(DalleZo.Avalanche.Charts.LayerGroup layerGroup, DragEventArgs args)
        {
            if (myDragInitiator == layerGroup)
            {
                args.Effect = DragDropEffects.None;
                return;
            }
            if (args.Data.GetDataPresent(DEFormats.DELayerObjectFormat))
            {
                DELayerObjectInfo layerObjectInfo = (DELayerObjectInfo) args.Data.GetData(
                    DEFormats.DELayerObjectFormat);
                string pendingChangeDescription = layerObjectInfo.Name;
                myDNDFeedback = new DNDFeedbackPainter(layerGroup.Host as Control, true,
                    new string[] {pendingChangeDescription});
                myDNDFeedback.Enter(new Point (args.X, args.Y));
                args.Effect = DragDropEffects.Copy | DragDropEffects.Move;
            }
            else if (args.Data.GetDataPresent(DEFormats.DESymbolFormat))
            {
                DESymbols symbols = (DESymbols) args.Data.GetData(DEFormats.DESymbolFormat);
                myDNDFeedback = new DNDFeedbackPainter(layerGroup.Host as Control, true,
                    symbols.GetChartExpressions());
                myDNDFeedback.Enter(new Point (args.X, args.Y));
                args.Effect = DragDropEffects.Copy | DragDropEffects.Move;
            }
            else
                args.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Runs only after DragEnter created feedback. A WinForms KeyState of 4 is Shift and 8 is
        /// Ctrl, so Shift without Ctrl gives a move when the source allows it. Every other key
        /// state, or a move the source does not allow, gives a copy.
        /// </summary>
        private void OnLayerGroupSystemDragOver(DalleZo.Avalanche.Charts.LayerGroup layerGroup, DragEventArgs args)
        {
            if (myDNDFeedback != null)
            {
                if ((args.KeyState & 4) != 0 && (args.KeyState & 8) == 0 &&
                    (args.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
                    args.Effect = DragDropEffects.Move;
                else
                    args.Effect = DragDropEffects.Copy;
                myDNDFeedback.Move(new Point(args.X, args.Y));
            }
        }
    }
}
