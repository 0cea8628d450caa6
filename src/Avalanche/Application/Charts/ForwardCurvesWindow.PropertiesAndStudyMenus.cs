/*
 * This part of the forward-curves chart window does four jobs. It renders the chart into a 128x128
 * thumbnail. It applies chart display properties (colours, tabs, headers) to every forward-curves
 * window of an environment as one undoable composite action, recolouring objects that used a
 * changed auto-assign colour. It rebuilds the study, seasonal and forward-curve menus from the
 * studies that fit a target data source found from the current selection. It routes toolbar and
 * context-menu mouse events to the chart tool and the registered handler delegates. Recent study
 * names live in the shared static list ourRecentStudies, which AddNameToRecentStudies updates and
 * FillStudiesMenu reads.
 */
using System;
using System.Collections;
using System.Drawing.Printing;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using LorleZo;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Avalanche.KitSupport;




namespace Avalanche.Application.Charts
{
	/// <summary>
	/// Summary description for ForwardCurvesWindow.
	/// </summary>
	public partial class ForwardCurvesWindow : AvalancheFormBase, EditMenuUpdater, ControlFix, DomObjectContainer, DomObject, ContextMenuOpener, Saveable, IPrintable, IPrintableHeader, ISymbolEditReplacer
	{
		#region Miscellaneous

		/// <summary>
		/// Temporarily makes the chart square, snapshots its client area, restores its size, then
		/// scales the snapshot into a 128x128 bitmap with its aspect ratio kept and centred. For a
		/// 300x200 snapshot, height = 128*200/300 = 85, so it is drawn 128x85 at offset (0, 21).
		/// </summary>
		private Bitmap GenerateThumbnailImage()
		{
			SuspendLayout(); // To avoid visual flicker while we are momentarily changing the size of the control.

			// The on-screen size is saved so it can be restored right after the snapshot and
			// before layout resumes.
			Size originalSize = myChartControl.Size;

            // Now create a small thumbnail image.
            Size imageSize = myChartControl.Size;
            // Charts narrower than 400 become square at their own width, so a 250-wide chart is
            // captured at 250x250. Wider ones are forced to 400x400.
            if (imageSize.Width < 400)
            {
                // Make the chart square at its current width.
                myChartControl.Size = new Size(myChartControl.Size.Width, myChartControl.Size.Width);
            }
            else
            {
                myChartControl.Size = new Size(400, 400);
            }
            // Get a snapshot of the control's client area.
            Bitmap selectedBitmap = DalleZo.Windows.Forms.Utility.FormBitmap.GetClientArea(myChartControl);

			// Restore the chart size.
			myChartControl.Size = originalSize;

			// Passing false resumes layout without forcing an immediate layout pass, since the
			// size is already back to its original value.
			ResumeLayout(false);

			// Create a graphics device context that is compatible with the one we'll eventually be
			// drawing to.
			Graphics graphics = this.CreateGraphics();
			// The bitmap is built from the window's Graphics so it takes on that device's
			// resolution. The Graphics is needed only for construction and is disposed at once.
			Bitmap thumbnailBitmap = new Bitmap(128, 128, graphics);
			graphics.Dispose();

			int width = 128;
			int height = 128;

            Graphics grafix = Graphics.FromImage(thumbnailBitmap);
            try
            {
                grafix.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;


                // The longer side of the snapshot is fitted to 128 and the other side is scaled by
                // integer division, then clamped to 1..128. A 200x400 snapshot gives width =
                // 128*200/400 = 64.
                if (selectedBitmap.Height > selectedBitmap.Width)
                {
                    width = (height * selectedBitmap.Width) / selectedBitmap.Height;
                    if (width < 1)
                    {
                        width = 1;
                    }
                    if (width > 128)
                    {
                        width = 128;
                    }
                }
                else
                {
                    height = (width * selectedBitmap.Height) / selectedBitmap.Width;
                    if (height < 1)
                    {
                        height = 1;
                    }
                    if (height > 128)
                    {
                        height = 128;
                    }
                }

                SolidBrush whiteBrush = new SolidBrush(Color.FromArgb(0, Color.White));
                try
                {
                    grafix.FillRectangle(whiteBrush, 0, 0, 129, 129);
                }
                finally { if(whiteBrush != null) whiteBrush.Dispose(); }

                // Offsets centre the scaled image in the square. A 64-wide image is drawn at x =
                // (128-64)/2 = 32.
                grafix.DrawImage(selectedBitmap, (128 - width) / 2, (128 - height) / 2, width, height);
            }
            finally{ if(grafix != null) grafix.Dispose();}

            return thumbnailBitmap;
		}

		#endregion Miscellaneous

		#region ??? Ex Edit Menu
		/// <summary>
		/// Compares each open forward-curves window in the environment with newcp (colours plus
		/// showing tabs) and queues an apply action only for windows that differ. If the checkbox
		/// is set and newcp differs from the template defaults, it also queues a change-defaults
		/// action. Everything goes into one composite, so a single undo reverts the whole change.
		/// Nothing is executed when neither any window nor the defaults differ.
		/// </summary>
		private void OnApplyColorsToHandler(AvalancheEnvironmentForms env, ChartsProperties newcp, bool isChangeDefaultChecked)
		{
			CompositeAction ca = new CompositeAction(""); 
			bool atleast1 = false;
			bool isdefaultchange = false;
			// One scratch ChartsProperties is refilled from each window's colours and tabs before
			// comparing, and it is disposed after the loop.
			using(ChartsProperties cp = new ChartsProperties())
				foreach( AvalancheForm form in env.FormSet)
				{
					if( form is ForwardCurvesWindow)
					{
						ForwardCurvesWindow cw = (ForwardCurvesWindow) form;
						cp.GetFromChartColors(cw.myChartControl.Chart.ChartColors);
						cp.GetFromShowingTabs(cw.ShowingTabs);
						if(!newcp.Equals(cp))
						{
							UserAction ua = GetApplyPropertiesToWindowAction(cw, newcp);
							ca.AddUserAction(ua);
							atleast1 = true;
						}
					}
				}
			if(isChangeDefaultChecked && !newcp.Equals(ForwardCurvesTemplate.DefaultChartsProperties))
			{
				UserAction uaupdatedefault = new ForwardCurvesTemplate.ChangeDefaultPropertiesForNewWindows(newcp);
				ca.AddUserAction(uaupdatedefault);
				isdefaultchange = true;
			}
			// The action name depends on what changed. Defaults plus windows, windows only and
			// defaults only each get their own name.
			if(ca.ActionCount > 0)
			{
                if (isdefaultchange)
                {
                    if (atleast1)
                        ca.SetActionName("Change Default and Display Settings For" +" "+ env.AvalancheEnvironmentName);
                    else
                        ca.SetActionName("Change Default Chart Display Settings");
                }
                else if (atleast1)
                    ca.SetActionName("Change Display Settings For" + " " + env.AvalancheEnvironmentName);
				// Running through the undo buffer both performs the composite and records it for
				// undo.
				UndoBuffer.Get.Execute(ca);
			}
		}

		/// <summary>
		/// Returns action that changes the properties of a <c>ForwardCurvesWindow</c>. Useful for creation a
		/// composite action that transforms an entire session. If auto-assign colors changed,
		/// it creates a composite action that also changes each object colored with a changed
		/// auto-assign color on each page of the specified window.
		/// </summary>
		/// <param name="ForwardCurvesWindow"/>
		/// <param name="newcp"/>
		/// <returns/>
		private static UserAction GetApplyPropertiesToWindowAction(ForwardCurvesWindow ForwardCurvesWindow, ChartsProperties newcp)
		{
			UserAction ua = new ForwardCurvesWindow.ApplyPropertiesToWindow(ForwardCurvesWindow, newcp);

			// The old properties are read before any action has run, so the changed slots are
			// measured against the window's current colours.
			ChartsProperties oldcp = ForwardCurvesWindow.GetProperties();
			Color[] oldaamp = oldcp.AutoAssignColors;
			Color[] newaamp = newcp.AutoAssignColors;
			// Slots are paired by index, so the old and new palettes must have the same length.
			Param.Check(oldaamp.Length == newaamp.Length);
			ArrayList changedOldColors = new ArrayList(oldaamp.Length);
			ArrayList changedNewColors = new ArrayList(oldaamp.Length);
			// Only slots whose ARGB value changed are collected. The old and new lists (and the two for
			// alternate colours) stay index-aligned as old/new pairs.
			for (int i = 0; i < oldaamp.Length; ++i)
			{
				// Colours are compared by ARGB value. If slot 2 went from red to blue, red and
				// blue are appended at the same position in the two lists.
				if (oldaamp[i].ToArgb() != newaamp[i].ToArgb())
				{
					changedOldColors.Add(oldaamp[i]);
					changedNewColors.Add(newaamp[i]);
				}
			}

			Color[] oldaaamp = oldcp.AutoAssignAlternateColors;
			Color[] newaaamp = newcp.AutoAssignAlternateColors;
			Param.Check(oldaaamp.Length == newaaamp.Length);
			ArrayList changedOldAlternateColors = new ArrayList(oldaaamp.Length);
			ArrayList changedNewAlternateColors = new ArrayList(oldaaamp.Length);
			for (int i = 0; i < oldaaamp.Length; ++i)
			{
				if (oldaaamp[i].ToArgb() != newaaamp[i].ToArgb())
				{
					changedOldAlternateColors.Add(oldaaamp[i]);
					changedNewAlternateColors.Add(newaaamp[i]);
				}
			}

			// Create a composite action that also recolors objects that use a changed auto-assign color.
			CompositeAction ca = new CompositeAction(ua.GetActionName());
			ca.AddUserAction(ua);

			// Walks every tab page's chart, not only the visible one, and every pane, layer and
			// visual object in it.
			for (int i = 0; i < ForwardCurvesWindow.myTabs.TabPages.Count; ++i)
			{
				ChartControl cc = ((ChartTabPage) ForwardCurvesWindow.myTabs.TabPages[i]).ChartControl;
				Chart c = cc.Chart;
				foreach (Pane pane in c.Panes)
				{
					foreach (Layer layer in pane.LayerGroup.Layers)
					{
						foreach (VisualObject vo in layer.VisualObjects)
						{
							LayerObject owner = vo.Owner;
							// Only Colored visual objects owned by symbols, chart data sources,
							// seasonal objects or forward-curve objects are recoloured. An object
							// whose colour matches a changed old slot gets an action that sets the
							// paired new colour and keeps the old one.
							if (vo is Colored)
								if (owner is Symbol || owner is ChartDataSourceLayerObject || owner is SeasonalLayerObject || owner is ForwardCurveLayerObject )
								{
									Colored colored = (Colored) vo;
									for (int j = 0; j < changedOldColors.Count; ++j)
									{
										Color oldcolor = (Color)changedOldColors[j];
										if (oldcolor.ToArgb() == colored.Color.ToArgb())
										{
											ca.AddUserAction(
												new ChangeColorAction(colored, (Color)changedNewColors[j], oldcolor));
										}
									}
									// Alternate colours are matched separately, against the
									// changed alternate-colour slots.
									if (vo is AlternateColored)
									{
										AlternateColored alt = (AlternateColored) vo;
										for (int j = 0; j < changedOldAlternateColors.Count; ++j)
										{
											Color oldcolor = (Color)changedOldAlternateColors[j];
											if (oldcolor.ToArgb() == alt.AlternateColor.ToArgb())
											{
												ca.AddUserAction(
													new ChangeAlternateColorAction(alt, (Color)changedNewAlternateColors[j], oldcolor));
											}
										}
									}
								}
						}
					}
				}
			}
			// When no object needed recolouring, the composite holds only ua, so ua itself is
			// returned instead of a one-item wrapper.
			return ca.ActionCount==1 ? ua : ca;
		}

		/// <summary>
		/// Colours come from myChartControl only, while ShowingTabs is a window-level value.
		/// </summary>
		public ChartsProperties GetProperties()
		{
			ChartsProperties cp = new ChartsProperties();
			cp.GetFromChartColors(myChartControl.ChartColors);
            cp.ShowingTabs = ShowingTabs;
			// for those that are not in ChartsColors and matter only for opened windows.
			return cp;
		}

		/// <summary>
		/// Returns false and changes nothing when cp already equals the current properties.
		/// Otherwise it pushes colours and header visibility into every tab's chart and returns
		/// true. ShowingTabs is assigned on each pass with the same value.
		/// </summary>
		public bool SetProperties(ChartsProperties cp)
		{
			
			if(!GetProperties().Equals(cp))
			{
				for (int i = 0; i < myTabs.TabPages.Count; ++i)
				{
					ChartControl cc = ((ChartTabPage) myTabs.TabPages[i]).ChartControl;
					cp.SetToChartColors(cc.ChartColors);
                    ShowingTabs = cp.ShowingTabs;
					cc.Chart.ShowingHeaders = cp.ShowingHeaders;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same result as SetProperties: true only when something was different.
		/// </summary>
		public bool ApplyProperties(ChartsProperties newcp)
		{
			return SetProperties(newcp);
		}

		#endregion ??? Ex Edit Menu

		/// <summary>
		/// Keeps the names most-recent-first without duplicates, trimmed to RecentStudiesHistory.
		/// With a limit of 5 and [A,B,C,D,E], adding C gives [C,A,B,D,E]. Adding F instead gives
		/// [F,A,B,C,D,E], and then E is removed.
		/// </summary>
		private static void AddNameToRecentStudies(string s)
		{
			if (ourRecentStudies.Contains(s))
				ourRecentStudies.Remove(s);
			ourRecentStudies.Insert(0, s);
			if (ourRecentStudies.Count > RecentStudiesHistory)
				ourRecentStudies.RemoveAt(RecentStudiesHistory);
		}

		/// <summary>
		/// Rebuilds the menu from scratch. First come the recent studies that are still applicable,
		/// matched by description and sorted. Then a separator, then every applicable study sorted.
		/// A recent study therefore appears in both sections.
		/// </summary>
		private void FillStudiesMenu(MenuItem studyMenu)
		{
			studyMenu.MenuItems.Clear();
			StudyFactory[] sfs = GetApplicableStudies();
			Array.Sort(sfs, new StudyFactoryComparer());

			ArrayList alsf = new ArrayList();
			foreach (string ss in ourRecentStudies)
			{
				StudyFactory foundsf = null;
				foreach (StudyFactory sf in sfs)
				{
					if (sf.Description == ss)
					{
						foundsf = sf;
						break;
					}
				}	
				if (foundsf != null)
				{
					alsf.Add(foundsf);
					// Recent names with no applicable factory are skipped without counting toward
					// RecentStudiesToDisplay.
					if (alsf.Count == RecentStudiesToDisplay)
						break;
				}
			}
			alsf.Sort(new StudyFactoryComparer());
			foreach (StudyFactory sf in alsf)
				studyMenu.MenuItems.Add(new MyStudyMenuItem(sf));

			// The separator is added only when at least one recent entry was listed.
			if (studyMenu.MenuItems.Count != 0)
				studyMenu.MenuItems.Add(new MenuItem("-"));

			foreach (StudyFactory s in sfs)
				studyMenu.MenuItems.Add(new MyStudyMenuItem(s));

			// If there is no menu items, put back the
			// disabled "None" item.
			if (studyMenu.MenuItems.Count == 0)
			{
				MenuItem mi = new MenuItem("None");
				mi.Enabled = false;
				studyMenu.MenuItems.Add(mi);
			}
		}

		/// <summary>
		/// Refilled on every popup, so the list follows the current selection and target data
		/// source.
		/// </summary>
		private void OnStudyMenuPopup(object sender, System.EventArgs args)
		{
			FillStudiesMenu(myStudyMenu);
		}


		private void OnSeasonalMenuPopup(object sender, System.EventArgs args)
		{
			// Items are recreated on each popup rather than kept between openings.
			mySeasonalMenu.MenuItems.Clear();
			mySeasonalMenu.MenuItems.Add(CreateAddSeasonalMenuItem());
			mySeasonalMenu.MenuItems.Add(CreateAddSeasonalSpreadMenuItem());
		}

        private void OnForwardCurveMenuPopup(object sender, System.EventArgs args)
        {
            // Recreated on each popup: two add items and a separator, then the modify item.
            myForwardCurveMenu.MenuItems.Clear();
            myForwardCurveMenu.MenuItems.Add(CreateAddForwardCurveMenuItem());
            myForwardCurveMenu.MenuItems.Add(CreateAddForwardCurveSpreadMenuItem());
            myForwardCurveMenu.MenuItems.Add(new MenuItem("-"));
            myForwardCurveMenu.MenuItems.Add(CreateModifyForwardCurveOrSpreadMenuItem());
        }

		// Return all layer objects of a layer that match the specified matching criteria.
		private ArrayList FindAllMatchingDataSources(Layer layer, MatchLayerObject match)
		{
			ArrayList list = new ArrayList();
			foreach (LayerObject lo in layer.LayerObjects)
			{
				// Only ChartDataSourceProvider objects reach the match delegate, so a match only
				// needs to test for further type.
				if ((lo is ChartDataSourceProvider) && match(lo))
					list.Add(lo);
			}
			return list;
		}

		// Return all layer objects of all layers of a layer group that match the
		// specified matching criteria.
		private ArrayList FindAllMatchingDataSources(LayerGroup g, MatchLayerObject match)
		{
			ArrayList list = new ArrayList();
			foreach (Layer layer in g.Layers)
			{
				list.AddRange(FindAllMatchingDataSources(layer, match));
			}
			return list;
		}

		/// <summary>
		/// Used as a MatchLayerObject delegate to pick out symbols.
		/// </summary>
		public bool IsSymbol(LayerObject o)
		{
			return o is Symbol;
		}
		
		/// <summary>
		/// Used as a MatchLayerObject delegate to accept any data source provider.
		/// </summary>
		public bool MatchAnyChartDataSourceProvider(LayerObject o)
		{
			return o is ChartDataSourceProvider;
		}

		// Return the chart data source provider that is the "current target" for 
		// the user in the current application state.
		private ChartDataSourceProvider GetTargetChartDataSourceProvider()
		{
			// The logic to find the current target is complicated and potentially somewhat fragile
			// but anyway heres how it goes.

			// First of all, if the selected object is a chart data source provider (or a visual object
			// on such), we use that. This is most likely the default case.
			SelectionManager sm = myChartControl.Chart.SelectionManager;
			Object selobj = sm.SelectedObject;
			ChartDataSourceProvider cdsp = null;
			
			// A selected provider is used directly. A selected visual object is mapped to its
			// owner if that owner is a provider.
			if (sm.SelectedObject is ChartDataSourceProvider)
			{
				cdsp = (ChartDataSourceProvider)sm.SelectedObject;
			}
			else if (sm.SelectedObject is VisualObject)
			{
				VisualObject vo = sm.SelectedObject as VisualObject;
				if (vo.Owner is ChartDataSourceProvider)
					cdsp = (ChartDataSourceProvider)vo.Owner;
			}

			// This is a really exotic one: if the user has selected the symbol that actually launches the
			// pane, it must have been highlighted somehow. If there is exactly on symbol in it, use that
			// symbol.

			if (cdsp == null)
			{
				// For a selected layer group, a unique symbol wins, otherwise a unique provider of
				// any kind. Two symbols plus one other provider give three providers, so the
				// result stays null.
				if (selobj is LayerGroup)
				{
					ArrayList symbols = FindAllMatchingDataSources(selobj as LayerGroup, new MatchLayerObject(IsSymbol));
					if (symbols.Count == 1)
						cdsp = (ChartDataSourceProvider)symbols[0];
					else
					{
						ArrayList anycdsp = FindAllMatchingDataSources(selobj as LayerGroup, new MatchLayerObject(MatchAnyChartDataSourceProvider));
						if (anycdsp.Count == 1)
							cdsp = (ChartDataSourceProvider)anycdsp[0];
					}
				}
				else if (selobj is ValueScale)
				{
					// Only look in the coherent group.
					Layer coherentlayer = (((ValueScale)selobj).Layers[0]) as Layer;
					// A selected value scale is searched only in its first layer, using the same
					// unique-symbol-then-unique-provider rule.
					ArrayList symbols = FindAllMatchingDataSources(coherentlayer, new MatchLayerObject(IsSymbol));
					if (symbols.Count == 1)
						cdsp = (ChartDataSourceProvider)symbols[0];
					else
					{
						ArrayList anycdsp = FindAllMatchingDataSources(coherentlayer, new MatchLayerObject(MatchAnyChartDataSourceProvider));
						if (anycdsp.Count == 1)
							cdsp = (ChartDataSourceProvider)anycdsp[0];
					}
				}
			}

			// Now the really desparate attempts.

			if (cdsp == null)
			{
				// Find all data sources that are symbols.
				ArrayList allsymbols = new ArrayList();
				ArrayList allcdsps = new ArrayList();
				foreach (Pane p in myChartControl.Chart.Panes)
				{
					allsymbols.AddRange(FindAllMatchingDataSources(p.LayerGroup, new MatchLayerObject(IsSymbol)));
					allcdsps.AddRange(FindAllMatchingDataSources(p.LayerGroup, new MatchLayerObject(MatchAnyChartDataSourceProvider)));
				}
				// The last fallback covers every pane of the current chart with the same
				// uniqueness rule. If it finds nothing, null is returned and GetApplicableStudies
				// lists no studies.
				if (allsymbols.Count == 1)
					cdsp = (ChartDataSourceProvider)allsymbols[0];
				else if (allcdsps.Count == 1)
					cdsp = (ChartDataSourceProvider)allcdsps[0];
			}

			return cdsp;
		}

		/// <summary>
		/// Studies whose description starts with the prefix checked here depend on the enablement
		/// flag. All others are enabled.
		/// </summary>
		private bool IsStudyEnabled(StudyCreator creator)
		{
			string desc = creator.GetDescription();
			if (desc.StartsWith("Traders International"))
			    return EnablementsHandler.Instance.AllowTIStudies;
			return true;
		}

		// Return a list of all the studies that are applicable to the current session.
		// That is, that only have one chart data source property and no parameter properties
		// without default values, and where the current chart data source provider matches that one.
		private StudyFactory[] GetApplicableStudies()
		{
			ArrayList l = new ArrayList();
			ChartDataSourceProvider cdsp = GetTargetChartDataSourceProvider();
			StudyCreator[] creators = ChartsTemplate.GetStudyCreators();
			foreach (StudyCreator creator in creators)
			{
			   if (!IsStudyEnabled(creator))
			      continue;
			   // ok turns false when any int or double parameter, or any field of a data-source
			   // property, lacks a default value. itsprops counts the data-source properties that
			   // pass the test on the default value's string.
			   bool ok = true;
			   int itsprops = 0;
			   string itspropname = null;
			   foreach (StudyTemplateField f in creator.GetFields())
			   {
			      if (f.Value is IntProperty)
			      {
			         IntProperty tsp = f.Value as IntProperty;
			         if (tsp.DefaultValue == null)
			         {
			            ok = false;
			            break;
			         }
			      }
			      else if (f.Value is DoubleProperty)
			      {
			         DoubleProperty tsp = f.Value as DoubleProperty;
			         if (tsp.DefaultValue == null)
			         {
			            ok = false;
			            break;
			         }
			      }
			      else if (f.Value is DataSourceAndFieldsProperty)
			      {
			         DataSourceAndFieldsProperty tsp = f.Value as DataSourceAndFieldsProperty;
			         if (tsp.DefaultValue.ToString() == null) // ChartDataSource
			         {
			            itspropname = tsp.Name;
			            itsprops++;
			         }
			         // Fieldprops must have default value -- the study can't be invoked from menu, otherwise
			         foreach(FieldProperty fp in tsp.Fields)
			         {
			             if( fp.DefaultValue == null)
			             {
			                 ok = false;
			                 // This break leaves only the field loop. The outer field loop
			                 // continues, but ok stays false, so the creator is still rejected.
			                 break;
			             }
			         }
			      }
			   }

			   // A factory is built only when the creator passed every check, exactly one
			   // data-source property was counted, and a target provider exists. With no target,
			   // the returned array is empty.
			   if (ok && itsprops == 1 && cdsp != null)
			   {
			      Layer lay = cdsp.Layer;
			      ChartDataSource cds = cdsp.GetImbuedIdentity();
			      // Each factory is bound to the provider's layer, this window and the creator's
			      // description, and FillStudiesMenu matches recent names against that
			      // description.
			      l.Add(new SingleDataSourceStudyFactory(
                          myKit,
			      		cds,
			      		itspropname,
			      		creator,
			      		lay,
			      		this,
			      		creator.GetDescription()));
			      cds.DecrementRefCount();
			   }
			}

			return (StudyFactory[]) l.ToArray(typeof(StudyFactory));
		}

		#region ??? Toolbar setup & ControlFix

		private void OnSnapButtonCheckedChanged(object sender, System.EventArgs args)
		{
			// The snap setting follows the option button's checked state.
			InactiveChartTool.Snap = mySnapOptionButton.Checked;
		}

		// Drawing tool button delegate.
		public void BasicOnCheckedChange(object sender, System.EventArgs args)
		{
			// Finds the drawing button that raised the event by its index and installs a new tool
			// from the plug-in template at that same index. The button array and
			// StretchedChartCompatibleChartToolTemplates must therefore stay index-aligned.
			ToolbarPushButton p = sender as ToolbarPushButton;
			for(int i =0 ; i < myDrawingToolbarButtons.Length; i++)
			{
				if (p == myDrawingToolbarButtons[i].CurrentButton)
				{
					// Clear tracking flag of tool
					TurnOffTrackingInAllOtherPeers();
					myChartControl.Chart.ChartTool = PlugInManager.Instance.StretchedChartCompatibleChartToolTemplates[i].NewTool(myChartControl.Chart);
				}
			}
		}

		#endregion ??? Toolbar setup & ControlFix

		#region EditMenuUpdater implementation

		private void OnContextMenuOpeningByTimeScale(TimeScale timeScale, MouseEventArgs args)
		{
			// The chart tool sees every click first. A menu opens only on a right click with
			// handlers registered, and the handlers must fill in cmea.ContextMenu before it is
			// shown at the mouse point.
			myChartControl.Chart.ChartTool.OnClick(timeScale, args);
			if (args.Button == MouseButtons.Right && timeScaleContextMenuHandlers != null)
			{
				ContextMenuOpenedEventArgs cmea = new ContextMenuOpenedEventArgs(timeScale);
				timeScaleContextMenuHandlers(cmea);
				cmea.ContextMenu.Show(timeScale.Host as Control, new Point(args.X,args.Y));
			}
		}

		private void OnContextMenuOpeningByValueScale(ValueScale valueScale, MouseEventArgs args)
		{
			// Same order as for the time scale: the tool handles the click, then the value-scale
			// handlers build the menu that is shown.
			myChartControl.Chart.ChartTool.OnClick(valueScale, args);
			if (args.Button == MouseButtons.Right && valueScaleContextMenuHandlers != null)
			{
				ContextMenuOpenedEventArgs cmea = new ContextMenuOpenedEventArgs(valueScale);
				valueScaleContextMenuHandlers(cmea);
				cmea.ContextMenu.Show(valueScale.Host as Control, new Point(args.X,args.Y));
			}
		}

		private void OnContextMenuOpeningByLayerGroup(LayerGroup layerGroup, MouseEventArgs args)
		{
			// When either coordinate is -1, the click is not forwarded to the chart tool, but a
			// right-click menu can still open.
			if (args.X != -1 && args.Y != -1)
			{
				myChartControl.Chart.ChartTool.OnClick(layerGroup, args);
			}
			if (args.Button == MouseButtons.Right && layerGroupContextMenuHandlers != null)
			{
				// The menu targets the selection manager's current selected object rather than the
				// layer group itself.
				ContextMenuOpenedEventArgs cmea = new ContextMenuOpenedEventArgs(layerGroup.SelectionManager.SelectedObject);
				layerGroupContextMenuHandlers(cmea);
				cmea.ContextMenu.Show(layerGroup.Host as Control, new Point(args.X, args.Y));
			}
		}

		#endregion EditMenuUpdater implementation

		#region Adding one VisualObject object = Add setting item delegate handlers
		private void OnContextMenuOpeningByHeaderCell(HeaderCellWithAssociatedVisualObject cell, MouseEventArgs args)
		{
			cell.OnClick(args);
			if (args.Button == MouseButtons.Right && layerGroupContextMenuHandlers != null)
			{
				object owner;
				// An owner with exactly one visual object is represented by that visual object. An
				// owner with three is represented by the owner itself.
				if (cell.VisualObject.Owner.GetVisualObjects().Length != 1)
					owner = cell.VisualObject.Owner;
				else
					owner = cell.VisualObject;
				ContextMenuOpenedEventArgs cmea = new ContextMenuOpenedEventArgs(owner);
				layerGroupContextMenuHandlers(cmea);
				cmea.ContextMenu.Show(cell.VisualObject.Owner.Layer.LayerGroup.Host as Control, new Point(args.X, args.Y));
			}
		}

		private void OnContextMenuOpeningByGenerationSettingsHeaderCell(HeaderCellWithAssociatedGenerationSettings cell, MouseEventArgs args)
		{
			cell.OnClick(args);
			if (args.Button == MouseButtons.Right && valueScaleContextMenuHandlers != null)
			{
				// A generation-settings header cell opens the value-scale menu for its layer's
				// scale.
				object osc = cell.Layer.ValueScale;
				ContextMenuOpenedEventArgs cmea = new ContextMenuOpenedEventArgs(osc);
				valueScaleContextMenuHandlers(cmea);
				cmea.ContextMenu.Show(cell.Layer.LayerGroup.Host as Control, new Point(args.X, args.Y));
			}
		}

		private void OnPaneDeleted(int paneNumber)
		{
			// The pane is looked up by number when the call is made, and its deletion runs through
			// the undo buffer so it can be undone.
			UndoBuffer.Get.Execute(new DeletePaneAction(myChartControl.Chart, myChartControl.Chart.GetPane(paneNumber)));
		}
		#endregion Adding one VisualObject object = Add setting item delegate handlers

	}
}
