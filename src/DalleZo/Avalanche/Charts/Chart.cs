/*
 * Hosts one time scale and an ordered list of panes, each pane holding a layer group and its value
 * scales, and acts as their parent component and change hub. Panes stack top to bottom. Each
 * pane's myPercentHeight is its share of TotalPanesHeight, and adding, inserting, removing and
 * drag-resizing panes keep those shares summing to that total. DoLayout turns the shares into
 * pixel bounds and Render paints dividers, separators, selection and focus frames around those
 * bounds. Mouse handlers drag separators to resize or collapse panes through the undo buffer. Save
 * and the XML constructor write and read the same element sequence, and a one-minute idle timer
 * can snap intraday charts back to the latest time.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Drawing.Imaging;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;


namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// The pane list, the time scale and the selection manager are shared by layout, painting,
	/// mouse handling and the pane bookkeeping methods. Layout and hit-testing both read bounds
	/// from the rendering context, so separator hit-tests use the positions set by the most recent
	/// DoLayout.
	/// </summary>
	public class Chart : HostedComponent, ChartContext, DomObjectContainer, Saveable, IdleTimeCountingObject, ChartShimContext
	{
		public event NewPlotStyleDefaultsSetRequested NewPlotStyleDefaultsSetRequested;
		/// <summary>
		/// Raises the event only when there is at least one subscriber, so calling it with no
		/// listeners does nothing.
		/// </summary>
		public void FireNewPlotStyleDefaultsSetRequested(PlotStyle plotStyle, AdditionalSettings settings)
		{
			if (NewPlotStyleDefaultsSetRequested != null)
				NewPlotStyleDefaultsSetRequested(plotStyle, settings);
		}

		/// <summary>
		/// The change event fires only when the value actually differs, so setting the same value
		/// twice raises it once. The value is saved as its own element from format version 2 on.
		/// </summary>
		public bool AbbreviateHeaderText
		{
			get
			{
				return myAbbreviateHeaderText;
			}
			set
			{
				if (value != myAbbreviateHeaderText)
				{
					myAbbreviateHeaderText = value;
					if (AbbreviateHeaderTextChanged != null)
						AbbreviateHeaderTextChanged();
				}
			}
		}
		private bool myAbbreviateHeaderText;

		public event VoidFunction AbbreviateHeaderTextChanged;

		/// <summary>
		/// Behaves like AbbreviateHeaderText: the event fires only on a real change. The value is
		/// saved from format version 3 on.
		/// </summary>
		public bool ShowSymbolDescriptions
		{
			get
			{
				return myShowSymbolDescriptions;
			}
			set
			{
				if (value != myShowSymbolDescriptions)
				{
					myShowSymbolDescriptions = value;
					if (ShowSymbolDescriptionsChanged != null)
						ShowSymbolDescriptionsChanged();
				}
			}
		}
		private bool myShowSymbolDescriptions;

		public event VoidFunction ShowSymbolDescriptionsChanged;

		/// <summary>
		/// Builds an empty chart with daily aggregation and default colors. mySelectionManager is a
		/// field initializer, so it already exists when it is handed to the new time scale here.
		/// </summary>
		public Chart(ComponentHost host)
			: base(host)
		{
			TabStop = false;
			Selectable = false;

			myTimeSeriesProperties =
				new SimpleTimeSeriesProperties(new Aggregation(AggregationType.Daily));

			myChartColors = new ChartColors();

			// The time scale gets its own component host from the rendering context, and it is
			// added as a child before any panes exist.
			myTimeScale = new TimeScale(host.RenderingContext.CreateNewComponentHost(),
				myTimeSeriesProperties, this, mySelectionManager);
			BindTimeScaleEvents();
			AddChild(myTimeScale);

			EventBinder.Bind(this, typeof (Chart));
			CommonConstruction();
		}

		/// <summary>
		/// Reads what Save writes, in the same order: colors, time scale, panes, then the
		/// version-dependent boolean elements. The reader must be positioned on an InteractiveChart
		/// element. A missing Version attribute counts as version 1.
		/// </summary>
		public Chart(Kit kit, ComponentHost host, XmlReader reader, IdToObjectMap sharedObjects,
			SimpleTimeSeriesProperties props)
			: base(host)
		{
			using (XmlReadBlock xmlBlock = new XmlReadBlock(reader, "InteractiveChart"))
			{
				string version = xmlBlock.GetAttribute("Version");
				int versionNumber = version != null ? Int32.Parse(version,
					CultureInfo.InvariantCulture) : 1;
				
				TabStop = false;
				Selectable = false;

				myChartColors = new ChartColors(reader, sharedObjects);

				myKit = kit;
				myTimeSeriesProperties = props;

				myTimeScale = new TimeScale(host.RenderingContext.CreateNewComponentHost(),
					myTimeSeriesProperties, this, mySelectionManager, reader, sharedObjects);
				BindTimeScaleEvents();
				AddChild(myTimeScale);

				using (XmlReadBlock paneBlock = new XmlReadBlock(reader, "Panes"))
				{
					// Each Pane constructor has to move the reader past its own element, because
					// the loop stops as soon as the current element name is no longer a pane
					// element.
					while (reader.Name == Pane.XmlElementName)
					{
						Pane newPane = new Pane(kit, this, host.RenderingContext, reader,
							sharedObjects, mySelectionManager);
						myPanes.Add(newPane);
						// Loaded panes go through the same layer-group and value-scale hookup as
						// new panes. Their proportions are not rescaled here, unlike in
						// OnPaneAdded, so the saved shares are kept as read.
						OnLayerGroupSet(newPane, newPane.LayerGroup, null);
						foreach (ValueScale vs in newPane.ValueScales)
						{
							OnValueScaleAdded(newPane, vs);
						}
						SubscribeToPaneEvents(newPane);
					}
				}

				// Version 1 files have neither boolean element and version 2 files have only
				// AbbreviateHeaderText. Absent settings default to false.
				if (versionNumber >= 2)
				{
					myAbbreviateHeaderText = XmlUtils.ReadBoolElement(reader,
						"AbbreviateHeaderText");
				}
				else
				{
					myAbbreviateHeaderText = false;
				}

				if (versionNumber >= 3)
				{
					myShowSymbolDescriptions = XmlUtils.ReadBoolElement(reader,
						"ShowSymbolDescriptions");
				}
				else
				{
					myShowSymbolDescriptions = false;
				}

				// Binding happens only after myChartColors is assigned, so the fields named by the
				// ListensTo attributes exist when the binding runs. OnDisposed undoes it with
				// Unbind.
				EventBinder.Bind(this, typeof (Chart));
			}
			CommonConstruction();
		}

		/// <summary>
		/// Shared by both constructors. Each subscription made here and the idle timer are undone
		/// in OnDisposed.
		/// </summary>
		private void CommonConstruction()
		{
			TimeDisplay.TimeDisplayChanged += OnTimeDisplayChanged;
			myTimeSeriesProperties.TimeSeriesPropertiesChangedEvent +=
				OnTimeSeriesPropertiesChanged;
			InitializeIdleTimer();
		}

		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects,
			ObjectPathManager pathManager)
		{
			using (new XmlWriteBlock(writer, "InteractiveChart"))
			{
				// The version written here must match the highest version the XML constructor
				// understands, because version 3 is what makes it read both trailing boolean
				// elements.
				writer.WriteAttributeString("Version", "3");

				myChartColors.Save(writer, sharedObjects, pathManager);

				myTimeScale.Save(writer, sharedObjects, pathManager);

				using (new XmlWriteBlock(writer, "Panes"))
				{
					foreach (Pane p in myPanes)
					{
						p.Save(writer, sharedObjects, pathManager);
					}
				}

				XmlUtils.WriteBoolElement(writer, "AbbreviateHeaderText", myAbbreviateHeaderText);
				XmlUtils.WriteBoolElement(writer, "ShowSymbolDescriptions", myShowSymbolDescriptions);
			}
		}

		public override void OnDisposed()
		{
			DeinitializeIdleTimer();
			EventBinder.Unbind(this, typeof (Chart));
			myChartColors.Dispose();
			TimeDisplay.TimeDisplayChanged -= OnTimeDisplayChanged;
			myTimeSeriesProperties.TimeSeriesPropertiesChangedEvent -= OnTimeSeriesPropertiesChanged;
			base.OnDisposed();
		}


		/// <summary>
		/// Colors affect layout as well as paint: DoLayout reads SelectionRectanglesWidth from them
		/// and Render uses their font. So both layout and paint are invalidated.
		/// </summary>
		[ListensTo("myChartColors", "Changed")]
		private void OnChartColorsChanged()
		{
			InvalidateLayout();
			Invalidate();
		}

		private void BindTimeScaleEvents()
		{
			myTimeScaleShim = new TimeScaleShim(this, myTimeScale);
		}

		/// <summary>
		/// Panes are named "Pane #0", "Pane #1" and so on, in their current list order. The names
		/// therefore shift when a pane is inserted or removed.
		/// </summary>
		public void GetDomSubObjects(DomObjectCollection collection)
		{
			collection.Add("Time Scale", myTimeScale);
			for (int i = 0; i < myPanes.Count; i++)
			{
				collection.Add("Pane #" + i, (DomObject)myPanes[i]);
			}
			collection.Add("TimeSeriesProperties", myTimeSeriesProperties);
		}

		public Kit Kit
		{
			get
			{
				return myKit;
			}
			set
			{
				myKit = value;
			}
		}

		private TimeScaleShim myTimeScaleShim;

		private ArrayList myLayerGroupShims = new ArrayList();

		/// <summary>
		/// Builds a new array on every call, in pane order, so changing the array does not change
		/// the chart.
		/// </summary>
		public LayerGroup[] LayerGroups
		{
			get 
			{
				LayerGroup[] layerGroups = new LayerGroup[myPanes.Count];
				for (int i = 0; i < layerGroups.Length; i++)
				{
					layerGroups[i] = ((Pane)myPanes[i]).LayerGroup;
				}
				return layerGroups;
			}
		}

		[NonSerializedEvent]
		public event LayerGroupChangeDelegate LayerGroupAdded;

		[NonSerializedEvent]
		public event LayerGroupChangeDelegate LayerGroupRemoved;

		private ArrayList myValueScaleShims = new ArrayList();

		/// <summary>
		/// Repaints when either the old or the new selection is FocusableAndSelectable, so both
		/// selection frames are updated. The color-change subscription moves from the old selection
		/// to the new one, so ChartChanged fires only for color edits on the currently selected
		/// object. A null before or after matches none of the type checks and is skipped.
		/// </summary>
		[ListensTo("mySelectionManager", "SelectionChanged")]
		public void OnSelectionChanged(Object before, Object after)
		{
			ProcessSelectionChange(before);
			ProcessSelectionChange(after);
			if (before is Colored)
				((Colored)before).ColoredChanged -= OnColoredChanged;
			if (before is AlternateColored)
				((AlternateColored)before).AlternateColoredChanged -=
					OnAlternateColoredChanged;
			if (after is Colored)
				((Colored)after).ColoredChanged += OnColoredChanged;
			if (after is AlternateColored)
				((AlternateColored)after).AlternateColoredChanged +=
					OnAlternateColoredChanged;
			if (after is HostedComponent)
				((HostedComponent)after).Focus();
		}

		private void ProcessSelectionChange(Object obj)
		{
			if (obj is FocusableAndSelectable)
			{
				Invalidate();
			}
		}

		public void OnFocusOrSelectionChanged(HostedComponent c)
		{
			Invalidate();
		}

		private void OnColoredChanged(Colored colored, Color newColor)
		{
			if (ChartChanged != null)
				ChartChanged(this);
		}

		private void OnAlternateColoredChanged(AlternateColored alternateColored, Color newColor)
		{
			if (ChartChanged != null)
				ChartChanged(this);
		}

		/// <summary>
		/// Paints in layers, and later steps draw over earlier ones: background, divider lines,
		/// pane separators, selection frames, focus frames, and last the aggregation label.
		/// </summary>
		public override void
			Render(Graphics g, RenderingContext context)
		{
			Size clientSize = context.GetClientSize(this);
			int separatorHeight = GetSeparatorHeight(context);
			int selectionRectanglesWidth = ChartColors.SelectionRectanglesWidth;

			// Paint the background first.
			ChartColors.BackgroundPainter.PaintBackground(g, this, context);

			// Then paint separators in the lines between panes.
			if (selectionRectanglesWidth > 0)
			{
				using (Pen pen = new Pen(context.IsForcedBW ? Color.Black :
					ChartColors.ComponentDividerColor))
				{
					Rectangle timeRect = context.GetBounds(myTimeScale);
					g.DrawLine(pen, 0, timeRect.Top - selectionRectanglesWidth,
						clientSize.Width, timeRect.Top - selectionRectanglesWidth);

					foreach (Pane p in myPanes)
					{
						Rectangle layerRect = context.GetBounds(p.LayerGroup);
						g.DrawLine(pen, layerRect.Left - selectionRectanglesWidth,
							layerRect.Top, layerRect.Left - selectionRectanglesWidth,
							layerRect.Bottom);

						foreach (ValueScale vs in p.ValueScales)
						{
							Rectangle vsRect = context.GetBounds(vs);
							// A value scale left of its layer group gets its line on its right
							// edge. A scale on the right side gets it one pixel left of its left
							// edge.
							if (vsRect.Left < layerRect.Left)
							{
								g.DrawLine(pen, vsRect.Right, vsRect.Top, vsRect.Right,
									vsRect.Bottom);
							}
							else
							{
								g.DrawLine(pen, vsRect.Left - 1, vsRect.Top, vsRect.Left - 1,
									vsRect.Bottom);
							}
						}
					}
				}
			}

			int[] separatorPositions = GetSeparatorPositions(context);
			foreach (int sep in separatorPositions)
			{
				// Printing draws a single line through the middle of the separator band (for
				// example sep 100 and height 5 give y 102). The screen draws a filled band with a
				// light top edge and a dark bottom edge in system colors.
				if (context is PrintRenderingContext)
				{
					using (Pen pen = new Pen(context.IsForcedBW ? Color.Black :
						ChartColors.ComponentDividerColor))
					{
						g.DrawLine(pen, 0, sep + separatorHeight / 2, clientSize.Width,
							sep + separatorHeight / 2);
					}
				}
				else
				{
					g.FillRectangle(SystemBrushes.Control, 0, sep, clientSize.Width,
						separatorHeight);
					g.DrawLine(SystemPens.ControlLightLight, 0, sep, clientSize.Width, sep);
					g.DrawLine(SystemPens.ControlLight, 0, sep + 1, clientSize.Width, sep + 1);
					g.DrawLine(SystemPens.ControlDark, 0,
						sep + separatorHeight - 2, clientSize.Width, sep + separatorHeight - 2);
					g.DrawLine(SystemPens.ControlDarkDark, 0,
						sep + separatorHeight - 1, clientSize.Width, sep + separatorHeight - 1);
				}
			}

			// Then paint selection rectangles.
			foreach (Pane p in myPanes)
			{
				DrawSelectionRectangleIfNecessary(p.LayerGroup, g, context);
				foreach (ValueScale vs in p.ValueScales)
				{
					DrawSelectionRectangleIfNecessary(vs, g, context);
				}
			}
			DrawSelectionRectangleIfNecessary(myTimeScale, g, context);

			// Then paint the focus rectangles.
			foreach (Pane p in myPanes)
			{
				DrawFocusRectangleIfNecessary(p.LayerGroup, g, context);
				foreach (ValueScale vs in p.ValueScales)
				{
					DrawFocusRectangleIfNecessary(vs, g, context);
				}
			}
			DrawFocusRectangleIfNecessary(myTimeScale, g, context);

			// Then paint the aggregation on top of everything.
			using (SolidBrush brush = new SolidBrush(context.IsForcedBW ? Color.Black :
				myChartColors.Foreground))
			{
				Rectangle timeScaleRect = context.GetBounds(myTimeScale);
				// The aggregation name sits just to the right of the time scale, past the
				// selection border width.
				g.DrawString(myTimeSeriesProperties.Aggregation.ToString(), myChartColors.Font,
					brush, timeScaleRect.Right + selectionRectanglesWidth + 1,
					timeScaleRect.Top + 1);
			}
		}

		/// <summary>
		/// Frames a FocusableAndSelectable component that asks for a selection frame, and only when
		/// the border width is over 1. The frame grows the bounds by the width on every side, with
		/// the pen inset so it stays outside the component. For example, bounds (10, 20, 100, 50)
		/// with width 3 give a frame at (7, 17, 106, 57), where the extra pixel of height comes
		/// from the +1.
		/// </summary>
		private void DrawSelectionRectangleIfNecessary(HostedComponent c, Graphics g,
			RenderingContext context)
		{
			if (c is FocusableAndSelectable)
			{
				FocusableAndSelectable fas = (FocusableAndSelectable)c;
				if (fas.NeedsSelectionRectangle)
				{
					Rectangle rect = context.GetBounds(c);
					int selectionRectanglesWidth = ChartColors.SelectionRectanglesWidth;
					if (selectionRectanglesWidth > 1)
					{
						using (Pen pen = new Pen(ChartColors.SelectedPanelHighlight,
							selectionRectanglesWidth))
						{
							pen.Alignment = System.Drawing.Drawing2D.PenAlignment.Inset;
							g.DrawRectangle(pen, rect.X - selectionRectanglesWidth,
								rect.Y - selectionRectanglesWidth,
								rect.Width + 2 * selectionRectanglesWidth,
								rect.Height + 2 * selectionRectanglesWidth + 1);
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the same rectangle as the selection frame, grown by the border width on each side
		/// but without the extra pixel of height, and draws it as a dotted focus rectangle.
		/// </summary>
		private void DrawFocusRectangleIfNecessary(HostedComponent c, Graphics g,
			RenderingContext context)
		{
			if (c is FocusableAndSelectable)
			{
				FocusableAndSelectable fas = (FocusableAndSelectable)c;
				if (fas.NeedsFocusRectangle)
				{
					Rectangle rect = context.GetBounds(c);
					int selectionRectanglesWidth = ChartColors.SelectionRectanglesWidth;
					if (selectionRectanglesWidth > 1)
					{
						ControlPaint.DrawFocusRectangle(g, new Rectangle(
							rect.X - selectionRectanglesWidth, rect.Y - selectionRectanglesWidth,
							rect.Width + 2 * selectionRectanglesWidth,
							rect.Height + 2 * selectionRectanglesWidth));
					}
				}
			}
		}

		/// <summary>
		/// Returns one position fewer than the number of panes. Each position is the bottom of that
		/// pane's layer group plus the border width, and the last pane gets none. The result is
		/// empty for zero or one pane. It depends on bounds set by the most recent DoLayout.
		/// </summary>
		private int[] GetSeparatorPositions(RenderingContext context)
		{
			if (myPanes.Count <= 1)
			{
				return new int[0];
			}
			int[] positions = new int[myPanes.Count - 1];
			Size clientSize = context.GetClientSize(this);
			int separatorHeight = GetSeparatorHeight(context);
			int i = 0;
			foreach (Pane p in myPanes)
			{
				Rectangle layerGroupBounds = context.GetBounds(p.LayerGroup);
				if (i != myPanes.Count - 1)
				{
					int position = layerGroupBounds.Bottom + ChartColors.SelectionRectanglesWidth;
					positions[i] = position;
				}
				i++;
			}
			return positions;
		}

		public delegate bool MatchLayerObject(LayerObject o);

		/// <summary>
		/// Collects only ChartDataSource objects, and the predicate is evaluated only after that
		/// type check passes. IsSymbol and MatchAny are predicates ready to pass in.
		/// </summary>
		public ArrayList FindAllMatchingDataSources(Layer layer, MatchLayerObject match)
		{
			ArrayList list = new ArrayList();
			foreach (LayerObject o in layer.LayerObjects)
			{
				if (o is ChartDataSource && match(o))
				{
					list.Add(o);
				}
			}
			return list;
		}

		/// <summary>
		/// Runs the single-layer search over every layer of the group and joins the results in
		/// layer order.
		/// </summary>
		public ArrayList FindAllMatchingDataSources(LayerGroup g,
			MatchLayerObject match)
		{
			ArrayList list = new ArrayList();
			foreach (Layer layer in g.Layers)
			{
				list.AddRange(FindAllMatchingDataSources(layer, match));
			}
			return list;
		}

		public bool IsSymbol(LayerObject o)
		{
			return o is Symbol;
		}

		public bool MatchAny(LayerObject o)
		{
			return true;
		}

		/// <summary>
		/// Orders Pair instances by their Second value. Both Seconds must hold boxed ints, or the
		/// cast or the comparison throws.
		/// </summary>
		public class HeightComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				Pair first = (Pair)x;
				Pair second = (Pair)y;
				return ((int)first.Second).CompareTo(second.Second);
			}
		}

		/// <summary>
		/// A press inside a separator band [position, position + separatorHeight) starts a drag of
		/// that separator. The proportions are saved first so a finished drag can be undone, or
		/// restored if a pane collapses.
		/// </summary>
		public override void OnMouseDown(MouseEventArgs args)
		{
			RenderingContext context = Host.RenderingContext;
			int separatorHeight = GetSeparatorHeight(context);
			int[] positions = GetSeparatorPositions(context);
			for (int i = 0; i < positions.Length; i++)
			{
				int position = positions[i];
				if (position <= args.Y && args.Y < position + separatorHeight)
				{
					// We are in resizing a pane.
					myPaneBeingResized = i;
					myOriginalPaneProportions = GetPaneProportions();
					return;
				}
			}
		}

		/// <summary>
		/// While a drag is active, every move resizes at once. Otherwise the cursor becomes a split
		/// cursor over any separator band and an arrow elsewhere.
		/// </summary>
		public override void OnMouseMove(MouseEventArgs args)
		{
			if (myPaneBeingResized != -1)
			{
				HandlePaneResizing(args);
				return;
			}
			RenderingContext context = Host.RenderingContext;
			int separatorHeight = GetSeparatorHeight(context);
			int[] positions = GetSeparatorPositions(context);
			bool didntDefault = false;
			for (int i = 0; i < positions.Length; i++)
			{
				int position = positions[i];
				if (position <= args.Y && args.Y < position + separatorHeight)
				{
					Cursor = Cursors.HSplit;
					didntDefault = true;
					break;
				}
			}
			if (!didntDefault)
			{
				Cursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// Finishing a normal drag records a single undo action holding the proportions from before
		/// and after. If the drag collapsed a pane, the proportions are restored from the snapshot
		/// and the pane index is handed to the chart tool through OnPaneDeleted instead.
		/// </summary>
		public override void OnMouseUp(MouseEventArgs args)
		{
			if (myPaneBeingResized != -1)
			{
				int paneRemovedNumber = HandlePaneResizing(args);
				myPaneBeingResized = -1;
				// Handle undo/redo.
				if (paneRemovedNumber == -1)
				{
					UndoBuffer.Get.Execute(
						new ResizePanesAction(this, myOriginalPaneProportions,
						GetPaneProportions()));
				}
				else
				{
					// Restore panes.
					SetPaneProportions(myOriginalPaneProportions);
					// Remove pane.
					OnPaneDeleted(paneRemovedNumber);
				}
			}
		}

		/// <summary>
		/// Moves the dragged separator i to the mouse y between the previous separator (or
		/// -separatorHeight for the first one) and the next separator (or the bottom of the last
		/// pane). It returns the index of a pane to delete when the upper pane (i) or the lower
		/// pane (i + 1) would get no pixel height left, and -1 after a normal resize. Proportions
		/// are changed only in the -1 case.
		/// </summary>
		private int HandlePaneResizing(MouseEventArgs args)
		{
			RenderingContext context = Host.RenderingContext;
			int separatorHeight = GetSeparatorHeight(context);
			int selectionRectanglesWidth = ChartColors.SelectionRectanglesWidth;
			int[] positions = GetSeparatorPositions(context);
			int upperBoundMin = myPaneBeingResized != 0 ?
				positions[myPaneBeingResized - 1] : -separatorHeight;
			int lowerBoundMax = myPaneBeingResized != positions.Length - 1 ?
				positions[myPaneBeingResized + 1] : context.GetBounds(GetPane(
				myPanes.Count - 1).LayerGroup).Bottom + ChartColors.SelectionRectanglesWidth;
			// Pixel heights of the two panes on either side of the mouse. For example, separator 0
			// with separator height 5, border width 2 and Y 200 gives upper bound -5 and height1 =
			// 200 + 5 - 5 - 2 - 4 = 194.
			int height1 = args.Y - upperBoundMin - separatorHeight - (separatorHeight / 2) -
				2 * selectionRectanglesWidth;
			int height2 = lowerBoundMax - args.Y - (separatorHeight / 2) -
				2 * selectionRectanglesWidth;
			if (height1 <= 0)
			{
				// Remove pane.
				return myPaneBeingResized;
			}
			if (height2 <= 0)
			{
				// Remove pane.
				return myPaneBeingResized + 1;
			}
			int timeHeight = ((Control)myTimeScale.Host).Height;
			Size clientSize = context.GetClientSize(this);
			int width = clientSize.Width;
			int height = clientSize.Height;
			int panesAreaHeight = height - (timeHeight + 2 * selectionRectanglesWidth) -
				(myPanes.Count - 1) * separatorHeight - 1;
			int thisAndNextHeight = GetPane(myPaneBeingResized).myPercentHeight +
				GetPane(myPaneBeingResized + 1).myPercentHeight;
			// The upper pane's new share is its pixel height scaled to TotalPanesHeight, and the
			// lower pane gets the rest of the pair's combined share, so the total stays unchanged.
			// For example, 10000 * 194 / 600 = 3233, and from a combined 10000 the next pane gets
			// 6767.
			int proportionOfThisPane = TotalPanesHeight * height1 / panesAreaHeight;
			int proportionOfNextPane = thisAndNextHeight - proportionOfThisPane;
			GetPane(myPaneBeingResized).myPercentHeight = proportionOfThisPane;
			GetPane(myPaneBeingResized + 1).myPercentHeight = proportionOfNextPane;
			// Lays out and paints at once on a temporary Graphics, then forces each child to
			// update, so the panes follow the mouse during the drag instead of waiting for a later
			// paint.
			Graphics g = Host.CreateGraphics();
			try
			{
				DoLayout(g, context);
				Render(g, context);
			}
			finally
			{
				g.Dispose();
			}
			foreach (Pane p in myPanes)
			{
				p.LayerGroup.Update();
				foreach (ValueScale v in p.ValueScales)
				{
					v.Update();
				}
			}
			Update();
			return -1;
		}

		/// <summary>
		/// Leaving the chart resets the cursor and ends any drag. myPaneBeingResized returns to -1,
		/// so a later OnMouseUp records nothing.
		/// </summary>
		public override void OnMouseLeave(EventArgs args)
		{
			Cursor = Cursors.Default;
			myPaneBeingResized = -1;
		}

		/// <summary>
		/// First finds the widest left and right value-scale margins over all panes, so all layer
		/// groups share the same left and right edges. It then stacks the panes by their shares and
		/// puts the time scale at the bottom. The laid-out area is at least the client size, and it
		/// can be larger when the minimum content size needs it.
		/// </summary>
		public override void DoLayout(Graphics g, RenderingContext c)
		{
			int leftWidth = 0;
			int rightWidth = 0;
			int selectionRectanglesWidth = ChartColors.SelectionRectanglesWidth;
			foreach (Pane p in myPanes)
			{
				int i = 0;
				int paneLeftWidth = selectionRectanglesWidth;
				int paneRightWidth = selectionRectanglesWidth;
				foreach (ValueScale vs in p.ValueScales)
				{
					// Orientation comes from the scale's position in the pane: scale 0 goes right,
					// odd positions go left and other even positions go right. Each scale adds its
					// optimal width plus one border width to that side.
					ValueScaleOrientation orientation = GetOrientationForValueScaleNumber(i);
					int amount = vs.GetOptimalWidth(g);
					if (orientation == ValueScaleOrientation.Left)
					{
						paneLeftWidth += selectionRectanglesWidth + amount;
					}
					else
					{
						paneRightWidth += selectionRectanglesWidth + amount;
					}
					i++;
				}
				if (paneLeftWidth > leftWidth)
				{
					leftWidth = paneLeftWidth;
				}
				if (paneRightWidth > rightWidth)
				{
					rightWidth = paneRightWidth;
				}
			}

			int tabIndex = 0;

			// Compute heights.
			int timeHeight = myTimeScale != null ? myTimeScale.GetOptimalHeight(g) : 0;
			int separatorHeight = GetSeparatorHeight(c);
			// Minimum height: the time scale with its borders, the separators between panes, and
			// at least one pixel plus borders for each pane.
			int totalHeight = timeHeight + 2 * selectionRectanglesWidth +
				(myPanes.Count - 1) * separatorHeight + myPanes.Count *
				(1 + 2 * selectionRectanglesWidth) + 1;

			int totalWidth = leftWidth + rightWidth + 1;

			// Compute actual width.
			Size clientSize = c.GetClientSize(this);
			int actualWidth = Math.Max(clientSize.Width, totalWidth);
			int actualHeight = Math.Max(clientSize.Height, totalHeight);
			
			// Pixels left for panes after the time scale, its borders and the separators. The
			// shares divide this area.
			int panesAreaHeight = actualHeight - (timeHeight + 2 * selectionRectanglesWidth) -
				(myPanes.Count - 1) * separatorHeight - 1;

			// Now lay out the panes.
			int n = 0;
			int y = 0;
			int lastOne = panesAreaHeight;
			foreach (Pane p in myPanes)
			{
				// Every pane except the last gets two border widths plus its share of the area,
				// and the last pane takes whatever is left, so rounding never leaves a gap. For
				// example, area 600, border 2 and shares 5000/5000 give 304 and then 296.
				int height = n != myPanes.Count - 1 ? 2 * selectionRectanglesWidth +
					(panesAreaHeight * p.myPercentHeight) / TotalPanesHeight : lastOne;
				int valueScalesCount = p.ValueScales.Count;
				// Tab order inside a pane: the layer group sits in the middle at base + count / 2,
				// left scales count down before it and right scales count up after it. With three
				// scales, the group is base+1, scale 0 (right) is base+2, scale 1 (left) is base+0
				// and scale 2 (right) is base+3.
				int i = valueScalesCount / 2;
				p.LayerGroup.TabIndex = tabIndex + i;
				c.SetBounds(p.LayerGroup, leftWidth, y + selectionRectanglesWidth,
					actualWidth - leftWidth - rightWidth, height - 2 * selectionRectanglesWidth);
				int x = leftWidth;
				int x2 = actualWidth - rightWidth;
				int leftVSCount = 0;
				int rightVSCount = 0;
				int leftWidthDone = 0;
				foreach (ValueScale v in p.ValueScales)
				{
					ValueScaleOrientation orientation =
						GetOrientationForValueScaleNumber(leftVSCount);
					int amount = v.GetOptimalWidth(g);
					if (orientation ==
						ValueScaleOrientation.Left)
					{
						// Left scales stack outward from the layer group's left edge and right
						// scales stack outward from its right edge, each one border width apart.
						x -= amount + selectionRectanglesWidth;
						c.SetBounds(v, x, y + selectionRectanglesWidth, amount,
							height - 2 * selectionRectanglesWidth);
						v.TabIndex = tabIndex + i - leftWidthDone - 1;
						leftWidthDone++;
					}
					else
					{
						c.SetBounds(v, x2 + selectionRectanglesWidth,
							y + selectionRectanglesWidth, amount,
							height - 2 * selectionRectanglesWidth);
						x2 += amount + selectionRectanglesWidth;
						v.TabIndex = tabIndex + (i + 1) + rightVSCount;
						rightVSCount++;
					}
					leftVSCount++;
				}
				n++;
				y += height + separatorHeight;
				lastOne -= height;
				// Each pane uses one tab index for its layer group plus one per scale, so the next
				// pane continues after them and the time scale comes last.
				tabIndex += 1 + valueScalesCount;
			}

			// Place the time scale.
			if (myTimeScale != null)
			{
				c.SetBounds(myTimeScale, leftWidth, actualHeight - timeHeight -
					selectionRectanglesWidth, actualWidth - leftWidth - rightWidth, timeHeight);
				myTimeScale.TabIndex = tabIndex++;
			}
		}

		/// <summary>
		/// Separator thickness scales with vertical DPI and is truncated. For example, 96 dpi gives
		/// 5 pixels and 144 dpi gives 7 pixels.
		/// </summary>
		private int GetSeparatorHeight(RenderingContext c)
		{
			return (int)(c.DpiY / 19.0f);
		}

		private enum ValueScaleOrientation
		{
			Left, Right
		}

		public Pane GetPane(int i)
		{
			return (Pane)myPanes[i];
		}

		public int PaneCount
		{
			get
			{
				return myPanes.Count;
			}
		}

		private ArrayList myPanes = new ArrayList();

		public IList Panes
		{
			get
			{
				return myPanes;
			}
		}

		/// <summary>
		/// The new pane gets about 1/n of the height for n panes, and the existing panes shrink in
		/// proportion.
		/// </summary>
		public Pane CreateAndAppendNewPane()
		{
			Pane p = new Pane();
			myPanes.Add(p);
			OnPaneAdded(p);
			return p;
		}

		/// <summary>
		/// The existing panes keep the given fraction of their shares, and the new pane gets the
		/// rest of TotalPanesHeight.
		/// </summary>
		public Pane CreateAndAppendNewPane(double fraction)
		{
			Pane p = new Pane();
			myPanes.Add(p);
			OnPaneAdded(p, fraction);
			return p;
		}

		public Pane InsertPane(int pos)
		{
			Pane p = new Pane();
			myPanes.Insert(pos, p);
			OnPaneAdded(p);
			return p;
		}

		/// <summary>
		/// Re-adds an existing pane. If its stored share is below the total, the other panes are
		/// scaled by (total - share) / total, so it gets back about its old share. For example, a
		/// stored share of 2500 scales the others to 75% and the pane gets 10000 minus their sum.
		/// </summary>
		public void InsertPane(int pos, Pane pane)
		{
			myPanes.Insert(pos, pane);
			if (pane.myPercentHeight == TotalPanesHeight)
			{
				// A pane that claims the full height gets the default proportions.
				OnPaneAdded(pane);
			}
			else
			{
				OnPaneAdded(pane, (TotalPanesHeight - pane.myPercentHeight) /
					(double)TotalPanesHeight);
			}
			Invalidate();
		}

		public void RemovePane(int pos)
		{
			RemovePane(GetPane(pos));
		}

		/// <summary>
		/// Clears the selection on every removal, even when the selected object was not in this
		/// pane.
		/// </summary>
		public void RemovePane(Pane p)
		{
			myPanes.Remove(p);
			OnPaneRemoved(p);
			mySelectionManager.SelectedObject = null;
		}

		[NonSerializedEvent]
		public event ChartChanged ChartChanged;

		/// <summary>
		/// Invalidates the chart before raising ChartChanged, so listeners see the chart already
		/// marked for repaint.
		/// </summary>
		void ChartShimContext.OnChartChanged()
		{
			Invalidate();
			FireChartChanged();
		}

		public void FireChartChanged()
		{
			if (ChartChanged != null)
			{
				ChartChanged(this);
			}
		}

		public void OnLayerGroupChanged(LayerGroup g)
		{
			FireChartChanged();
		}

		private void SubscribeToLayerGroupEvents(LayerGroup newGroup)
		{
			LayerGroupShim shim = new LayerGroupShim(this, newGroup);
			myLayerGroupShims.Add(shim);
		}

		/// <summary>
		/// Swaps a pane's layer group. The old group is deselected if it was selected, its shim is
		/// found and disposed, LayerGroupRemoved is raised, and then it leaves the child list. The
		/// new group gets a shim, takes the chart's header and active flags, becomes a child, and
		/// then LayerGroupAdded is raised. ChartChanged fires in every case, including when both
		/// groups are null.
		/// </summary>
		public void OnLayerGroupSet(Pane pane, LayerGroup newGroup, LayerGroup oldGroup)
		{
			if (mySelectionManager.SelectedObject == oldGroup)
			{
				mySelectionManager.SelectedObject = null;
			}
			if (oldGroup != null)
			{
				LayerGroupShim shim = null;
				foreach (LayerGroupShim s in myLayerGroupShims)
				{
					if (s.LayerGroup == oldGroup)
					{
						shim = s;
						break;
					}
				}
				myLayerGroupShims.Remove(shim);
				shim.Dispose();
				if (LayerGroupRemoved != null)
					LayerGroupRemoved(this, oldGroup);
				RemoveChild(oldGroup);
			}
			if (newGroup != null)
			{
				SubscribeToLayerGroupEvents(newGroup);
				newGroup.ShowingHeaders = ShowingHeaders;
				newGroup.IsActive = IsActive;
				AddChild(newGroup);
				if (LayerGroupAdded != null)
					LayerGroupAdded(this, newGroup);
			}
			FireChartChanged();
		}

		private void SubscribeToValueScaleEvents(ValueScale vs)
		{
			ValueScaleShim shim = new ValueScaleShim(this, vs);
			myValueScaleShims.Add(shim);
		}

		/// <summary>
		/// Each value scale gets its own shim, kept in myValueScaleShims until OnValueScaleRemoved
		/// finds and disposes it by matching ValueScale.
		/// </summary>
		public void OnValueScaleAdded(Pane pane, ValueScale vs)
		{
			SubscribeToValueScaleEvents(vs);
			AddChild(vs);
		}

		public void OnValueScaleRemoved(Pane pane, ValueScale vs)
		{
			if (mySelectionManager.SelectedObject == vs)
			{
				mySelectionManager.SelectedObject = null;
			}
			ValueScaleShim shim = null;
			foreach (ValueScaleShim s in myValueScaleShims)
			{
				if (s.ValueScale == vs)
				{
					shim = s;
					break;
				}
			}
			myValueScaleShims.Remove(shim);
			shim.Dispose();
			RemoveChild(vs);
		}

		/// <summary>
		/// The chart starts with an inactive tool rather than none.
		/// </summary>
		[NonSerialized]
		private ChartTool myChartTool = new InactiveChartTool();

		[NonSerializedEvent]
		public event ChartToolChanged ChartToolChanged;

		private void FireChartToolChanged(ChartTool oldTool, ChartTool newTool)
		{
			if (ChartToolChanged != null)
				ChartToolChanged(oldTool, newTool);
		}

		public ChartTool ChartTool
		{
			get
			{
				return myChartTool;
			}
			// Changing tools runs in this order: the old tool is deselected, the new one is
			// selected, the change event is raised, and then the old tool is disposed. If the
			// mouse is over a layer group inside the host control, the new tool gets a synthetic
			// mouse enter and move at that point, so it can react before the mouse moves.
			set
			{
				if (value != myChartTool)
				{
					ChartTool oldTool = myChartTool;
					if (myChartTool != null)
					{
						myChartTool.OnDeselected();
					}
					myChartTool = value;
					if (myChartTool != null)
					{
						myChartTool.OnSelected();
					}

					FireChartToolChanged(oldTool, myChartTool);
					oldTool.Dispose();
					// Suggest to the new tool where the mouse is.
					if (Host is Control)
					{
						Control parentControl = (Control)Host;
						Point mouse = Cursor.Position;
						Point formRelativePosition = PointToClient(mouse);
						if (parentControl.ClientRectangle.Contains(formRelativePosition))
						{
							// We're in control coordinates.
							Control c = parentControl.GetChildAtPoint(formRelativePosition);
							if (c is ScreenHost)
							{
								ScreenHost lgHost = (ScreenHost)c;
								HostedComponent guest = lgHost.HostedComponent;
								Point lgRelativePosition = lgHost.PointToClient(mouse);
								if (guest is LayerGroup)
								{
									myChartTool.OnMouseEnter((LayerGroup)guest, EventArgs.Empty);
									myChartTool.OnMouseMove((LayerGroup)guest, new MouseEventArgs
										(MouseButtons.None, 0, lgRelativePosition.X,
										lgRelativePosition.Y, 0));
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Drag permission on the time scale is decided entirely by the current tool.
		/// </summary>
		public ECanDrag CanTimeScaleDrag(HostedComponent timeScale, MouseEventArgs args)
		{
			return myChartTool.CanDrag((TimeScale)timeScale, args);
		}

		/// <summary>
		/// Returns the pane index in list order. A layer group not found fails the Param.Check
		/// before -1 is returned.
		/// </summary>
		public int FindPaneNumberThatHasLayerGroup(LayerGroup layerGroup)
		{
			for (int i = 0; i < PaneCount; i++)
			{
				Pane pane = (Pane)Panes[i];
				if (pane.LayerGroup == layerGroup)
				{
					return i;
				}
			}
			Param.Check(false);
			return -1;
		}

		/// <summary>
		/// Scans panes in order and returns the first layer with no objects. When the flag is set,
		/// only layer groups with exactly one layer are considered. Returns null when nothing
		/// matches. The overload without arguments passes true.
		/// </summary>
		public Layer FindEmptyLayerInNewPane(bool checkIfOnlyLayerInLayerGroup)
		{
			for (int i = 0; i < PaneCount; i++)
			{
				Pane newPane = GetPane(i);
				LayerGroup group = newPane.LayerGroup;
				if (!checkIfOnlyLayerInLayerGroup || group.Layers.Count == 1)
				{
					foreach (Layer layer in group.Layers)
					{
						if (layer.LayerObjects.Count == 0)
						{
							return layer;
						}
					}
				}
			}
			return null;
		}

		public Layer FindEmptyLayerInNewPane()
		{
			return FindEmptyLayerInNewPane(true);
		}

		/// <summary>
		/// Like FindEmptyLayerInNewPane, but a layer qualifies when none of its objects is a
		/// ChartDataSourceProvider, so layers holding other objects can still be returned.
		/// </summary>
		public Layer FindLayerWithNoChartDataSources(bool checkIfOnlyLayerInLayerGroup)
		{
			for (int i = 0; i < PaneCount; i++)
			{
				Pane newPane = GetPane(i);
				LayerGroup group = newPane.LayerGroup;
				if (!checkIfOnlyLayerInLayerGroup || group.Layers.Count == 1)
				{
					foreach (Layer layer in group.Layers)
					{
						bool hasChartDataSources = false;
						foreach (LayerObject o in layer.LayerObjects)
						{
							if (o is ChartDataSourceProvider)
							{
								hasChartDataSources = true;
								break;
							}
						}
						if (!hasChartDataSources)
						{
							return layer;
						}
					}
				}
			}
			return null;
		}

		public Layer FindLayerWithNoChartDataSources()
		{
			return FindLayerWithNoChartDataSources(true);
		}

		/// <summary>
		/// With the selection tool active, pressing on a plot gives a system drag. Every other case
		/// is left to the current tool.
		/// </summary>
		public ECanDrag CanLayerGroupDrag(HostedComponent layerGroup, MouseEventArgs args)
		{
			if (((LayerGroup)layerGroup).GetObjectAt(args.X, args.Y) is Plot &&
				ActiveTool() is SelectionTool)
			{
				return ECanDrag.System;
			}
			return myChartTool.CanDrag((LayerGroup)layerGroup, args);
		}

		public void OnPaneDeleted(int paneNumber)
		{
			myChartTool.OnPaneDeleted(paneNumber);
		}

		private void SubscribeToPaneEvents(Pane p)
		{
			p.LayerGroupSet += OnLayerGroupSet;
			p.ValueScaleAdded += OnValueScaleAdded;
			p.ValueScaleRemoved += OnValueScaleRemoved;
		}

		/// <summary>
		/// The pane must already be in myPanes, because the default fraction (n - 1) / n uses the
		/// count after adding. For example, shares 5000/5000 plus a new pane become 3333, 3333 and
		/// 3334.
		/// </summary>
		private void OnPaneAdded(Pane p)
		{
			OnPaneAdded(p, ((double)myPanes.Count - 1) / myPanes.Count);
		}

		/// <summary>
		/// Hooks up the pane's existing layer group and scales and subscribes to its events. It
		/// then rescales every share by the fraction. The new pane's share is zeroed first, so it
		/// takes no part in the scaling and afterwards receives the exact remainder up to
		/// TotalPanesHeight.
		/// </summary>
		private void OnPaneAdded(Pane p, double fraction)
		{
			if (p.LayerGroup != null)
			{
				OnLayerGroupSet(p, p.LayerGroup, null);
			}
			foreach (ValueScale vs in p.ValueScales)
			{
				OnValueScaleAdded(p, vs);
			}
			SubscribeToPaneEvents(p);

			p.myPercentHeight = 0;
			int newHeight = 0;
			foreach (Pane p2 in myPanes)
			{
				p2.myPercentHeight = (int)(p2.myPercentHeight * fraction);
				newHeight += p2.myPercentHeight;
			}
			p.myPercentHeight = TotalPanesHeight - newHeight;
			InvalidateLayout();
            Invalidate();
			
			if (p.LayerGroup != null)
			{
				p.LayerGroup.ShowingHeaders = ShowingHeaders;
				p.LayerGroup.IsActive = IsActive;
			}
		}

		/// <summary>
		/// Returns a copy in pane order, which SetPaneProportions and ResizePanesAction can use as
		/// a snapshot.
		/// </summary>
		public int[] GetPaneProportions()
		{
			int[] proportions = new int[myPanes.Count];
			for (int i = 0; i < proportions.Length; i++)
			{
				Pane p = (Pane)myPanes[i];
				proportions[i] = p.myPercentHeight;
			}
			return proportions;
		}

		/// <summary>
		/// The shares must add up to exactly TotalPanesHeight and are assigned by index, so the
		/// array cannot be longer than the pane list. Only the layout is invalidated here, with no
		/// repaint.
		/// </summary>
		public void SetPaneProportions(int[] proportions)
		{
			Param.NotNull(proportions);
			int sum = 0;
			for (int i = 0; i < proportions.Length; i++)
			{
				sum += proportions[i];
			}
			Param.Check(sum == TotalPanesHeight);
			for (int i = 0; i < proportions.Length; i++)
			{
				Pane p = (Pane)myPanes[i];
				p.myPercentHeight = proportions[i];
			}
			InvalidateLayout();
		}

		/// <summary>
		/// Runs after the pane has left myPanes. It detaches the pane's layer group, scales and
		/// events, then rescales the remaining shares to add up to TotalPanesHeight, and the first
		/// pane absorbs the integer rounding. For example, 3334 and 3333 become 5000 and 4999, and
		/// then 5001 and 4999.
		/// </summary>
		private void OnPaneRemoved(Pane p)
		{
			if (p.LayerGroup != null)
			{
				OnLayerGroupSet(p, null, p.LayerGroup);
			}
			foreach (ValueScale vs in p.ValueScales)
			{
				OnValueScaleRemoved(p, vs);
			}
			p.LayerGroupSet -= OnLayerGroupSet;
			p.ValueScaleAdded -= OnValueScaleAdded;
			p.ValueScaleRemoved -= OnValueScaleRemoved;
			
			int oldTotal = 0;
			foreach (Pane p2 in myPanes)
			{
				oldTotal += p2.myPercentHeight;
			}
			int newTotal = 0;
			foreach (Pane p2 in myPanes)
			{
				p2.myPercentHeight = p2.myPercentHeight * TotalPanesHeight / oldTotal;
				newTotal += p2.myPercentHeight;
			}
			Pane zero = (Pane)myPanes[0];
			zero.myPercentHeight += TotalPanesHeight - newTotal;
			InvalidateLayout();
		}

		private TimeScale myTimeScale;

		public TimeScale TimeScale
		{
			get
			{
				return myTimeScale;
			}
		}

		/// <summary>
		/// The context key matches the "TimeSeriesProperties" entry that CreateContext puts in the
		/// dictionary.
		/// </summary>
		[NonSerialized]
		[InitFromContext("TimeSeriesProperties")]
		private SimpleTimeSeriesProperties myTimeSeriesProperties;
		public TimeSeriesProperties TimeSeriesProperties
		{
			get
			{
				return myTimeSeriesProperties;
			}
		}
		public SimpleTimeSeriesProperties SimpleTimeSeriesProperties
		{
			get
			{
				return myTimeSeriesProperties;
			}
		}

		private SelectionManager mySelectionManager = new SelectionManager();

		public SelectionManager SelectionManager
		{
			get
			{
				return mySelectionManager;
			}
		}

		/// <summary>
		/// Created on the first access to ZoomingManager and reused after that.
		/// </summary>
		ZoomingManager myZoomingManager;
		public ZoomingManager ZoomingManager
		{
			get
			{
				if (myZoomingManager == null)
				{
					myZoomingManager = new ZoomingManager(this);
				}
				return myZoomingManager;
			}
		}

		private ChartColors myChartColors;

		public ChartColors ChartColors
		{
			get
			{
				return myChartColors;
			}
		}

		[NonSerialized]
		private Kit myKit;

		/// <summary>
		/// The flag is stored in the chart colors, so it is saved with them, and every pane's layer
		/// group is kept in step with it.
		/// </summary>
		public bool ShowingHeaders
		{
			get
			{
				return myChartColors.ShowingHeaders;
			}
			set
			{
				myChartColors.ShowingHeaders = value;
				foreach (Pane p in myPanes)
				{
					p.LayerGroup.ShowingHeaders = value;
				}
			}
		}

		/// <summary>
		/// Reads the state from the first pane's layer group, so at least one pane with a layer
		/// group must exist. Setting it applies the value to all panes.
		/// </summary>
		public bool IsActive
		{
			get
			{
				return ((Pane)myPanes[0]).LayerGroup.IsActive;
			}
			set
			{
				foreach (Pane p in myPanes)
				{
					p.LayerGroup.IsActive = value;
				}
			}
		}

		/// <summary>
		/// Stored on the time scale. Setting it always raises ChartChanged, even if the value does
		/// not change.
		/// </summary>
		public bool IsStretched
		{
			get
			{
				return myTimeScale.IsStretched;
			}
			set
			{
				myTimeScale.IsStretched = value;
				FireChartChanged();
			}
		}

		private ValueScaleOrientation GetOrientationForValueScaleNumber(int n)
		{
			if (n == 0)
			{
				return ValueScaleOrientation.Right;
			}
			if (n == 1)
			{
				return ValueScaleOrientation.Left;
			}
			if ((n & 1) != 0)
				return ValueScaleOrientation.Left;
			return ValueScaleOrientation.Right;
		}

		public ChartTool ActiveTool()
		{
			return myChartTool;
		}

		public IDictionary CreateContext()
		{
			return CreateContext(this);
		}

		/// <summary>
		/// Entries are keyed by string, and the kit is keyed by its type. This overload also
		/// supplies the undo buffer's path manager, which the two-argument overload leaves out.
		/// </summary>
		public static IDictionary CreateContext(ChartContext context)
		{
			return new ListDictionary
			{
				{ "TimeSeriesProperties", context.TimeSeriesProperties },
				{ typeof(Kit), context.Kit },
				{ "PathManager", UndoBuffer.Get.PathManager }
			};
		}

		public static IDictionary CreateContext(TimeSeriesProperties tsProps, Kit kit)
		{
			return new ListDictionary
			{
				{ "TimeSeriesProperties", tsProps },
				{ typeof(Kit), kit }
			};
		}

		/// <summary>
		/// Needs at least one pane with a layer group. Selecting does not move focus by itself, so
		/// the group is focused explicitly.
		/// </summary>
		public void SelectFirstLayerGroup()
		{
			Param.Check(PaneCount > 0);
			Pane p = (Pane)Panes[0];
			Param.NotNull(p.LayerGroup);
			SelectionManager.SelectedObject = p.LayerGroup;
			// We have to manually focus the LayerGroup.
			p.LayerGroup.Focus();
		}

		/// <summary>
		/// The pane is appended first, so its pane event handlers are already subscribed when the
		/// layer group and the value scale are attached. The new layer is bound to that value scale
		/// and returned.
		/// </summary>
		public Layer AppendNewPane()
		{
			Pane newPane = CreateAndAppendNewPane();
			LayerGroupControl lgs = new LayerGroupControl(TimeScale,
				SelectionManager, ChartColors, this);
			newPane.LayerGroup = lgs;
			ValueScaleControl vscs = new ValueScaleControl(lgs, ChartColors);
			newPane.AddScale(vscs);

			Layer layer = new Layer(vscs, this);
			lgs.LayerGroup.AddLayer(layer, false);
			return layer;
		}

		/// <summary>
		/// Throws when no pane of the chart holds the given layer group.
		/// </summary>
		private static Pane GetPaneThatContains(Chart chart, LayerGroup layerGroup)
		{
			foreach (Pane pane in chart.Panes)
			{
				if (pane.LayerGroup == layerGroup)
				{
					return pane;
				}
			}
			throw new ApplicationException("Bug");
		}

		public Pane GetPaneThatContains(LayerGroup layerGroup)
		{
			return GetPaneThatContains(this, layerGroup);
		}

		private void OnTimeDisplayChanged()
		{
			Invalidate();
		}

		private void OnTimeSeriesPropertiesChanged(TimeSeriesProperties prop)
		{
			Invalidate();
		}

		private Timer myIdleTimer;
		private int myIdleCount;

		/// <summary>
		/// Ticks once a minute, so myIdleCount counts minutes.
		/// </summary>
		private void InitializeIdleTimer()
		{
			myIdleTimer = new Timer();
			myIdleTimer.Tick += OnIdleTimerTick;
			myIdleTimer.Interval = 60000;
			myIdleTimer.Start();
		}

		private void DeinitializeIdleTimer()
		{
			if (myIdleTimer != null)
			{
				myIdleTimer.Stop();
				myIdleTimer.Dispose();
				myIdleTimer = null;
			}
		}

		/// <summary>
		/// Sets the idle minute count back to zero, so the 30-minute countdown starts over.
		/// </summary>
		public void ResetIdleCount()
		{
			myIdleCount = 0;
		}

		private void OnIdleTimerTick(object sender, EventArgs e)
		{
			// Auto-scroll only applies to intraday charts already scrolled away from the latest
			// time (offset -1, a fixed reference time); any other offset or a daily-and-above
			// aggregation resets the count.
			if (myTimeScale.RightMarginOffset != -1 ||
				myTimeSeriesProperties.Aggregation.IsDailyOrGreater)
			{
				myIdleCount = 0;
				return;
			}
			myIdleCount++;
			// After 30 consecutive qualifying ticks the count resets and the time scale moves to
			// the latest time through an undoable action.
			if (myIdleCount >= 30) // 30 minutes.
			{
				myIdleCount = 0;
				UndoBuffer.Get.Execute(new ChangeReferenceTimeAction(myTimeScale,
					new TimeScalePosition(myTimeScale), TimeScalePosition.LastTime));
			}
		}

		/// <summary>
		/// Groups the action, an optional change to the scale's scaling and a move to the latest
		/// time into one composite undo step named after the action.
		/// </summary>
		public void ExecuteAction(UserAction action, ValueScale valueScale)
		{
			UndoBuffer.Get.BeginCompositeAction(action.GetActionName());
			UndoBuffer.Get.Execute(action);
			if (!valueScale.Autoscale && !valueScale.IsLocked)
			{
				// If we were doing an autoscale, we might have put the value scale into
				// non-autoscaling under the user's nose. We make this up by explicitly
				// executing a change value scale scaling action.
				UndoBuffer.Get.Execute(new ChangeValueScaleScaling(valueScale,
					valueScale.Autoscale, GetCurrentDisplayedRange(valueScale),
					valueScale.IsLocked, valueScale.IsLogarithmic, true,
					new DoubleRange(), false, valueScale.IsLogarithmic));
			}
			UndoBuffer.Get.Execute(new ChangeReferenceTimeAction(TimeScale,
				new TimeScalePosition(TimeScale), TimeScalePosition.LastTime));
			UndoBuffer.Get.EndCompositeAction();
		}

		/// <summary>
		/// Uses a temporary Graphics only to build the scale's rendering context, and returns the
		/// minimum and maximum that context currently shows.
		/// </summary>
		private static DoubleRange GetCurrentDisplayedRange(ValueScale valueScale)
		{
			using (Graphics g = valueScale.Host.CreateGraphics())
			{
				ValueScaleRenderingContext context = valueScale.GetValueScaleRenderingContext(g,
					valueScale.Host.RenderingContext);
				return new DoubleRange(context.MinValue, context.MaxValue);
			}
		}

		/// <summary>
		/// Same as the overload that takes a value scale, but with no scaling adjustment.
		/// </summary>
		public void ExecuteAction(UserAction action)
		{
			UndoBuffer.Get.BeginCompositeAction(action.GetActionName());
			UndoBuffer.Get.Execute(action);
			UndoBuffer.Get.Execute(new ChangeReferenceTimeAction(TimeScale,
				new TimeScalePosition(TimeScale), TimeScalePosition.LastTime));
			UndoBuffer.Get.EndCompositeAction();
		}

		private LayerGroup myLastMousedLayerGroup;
		public LayerGroup LastMousedLayerGroup
		{
			get
			{
				return myLastMousedLayerGroup;
			}
			set
			{
				myLastMousedLayerGroup = value;
			}
		}

		private System.Drawing.Point myLastMousedPoint;
		public System.Drawing.Point LastMousedLayerGroupLocation
		{
			get
			{
				return myLastMousedPoint;
			}
			set
			{
				myLastMousedPoint = value;
			}
		}

		/// <summary>
		/// Lists the time scale first, then each pane's layer group followed by its value scales.
		/// Every entry must be a ChartingComponent, or the typed ToArray throws.
		/// </summary>
		public ChartingComponent[] GetAllChartingComponents()
		{
			ArrayList list = new ArrayList();
			list.Add(TimeScale);
			foreach (Pane p in Panes)
			{
				list.Add(p.LayerGroup);
				foreach (ValueScale vs in p.ValueScales)
				{
					list.Add(vs);
				}
			}
			return (ChartingComponent[])list.ToArray(typeof(ChartingComponent));
		}

		/// <summary>
		/// -1 means no drag is in progress. Any other value is the index of the separator being
		/// dragged, which lies between pane i and pane i + 1.
		/// </summary>
		private int myPaneBeingResized = -1;
		private int[] myOriginalPaneProportions;

		/// <summary>
		/// Pane shares are measured in units of 1/10000 of the pane area, and all shares together
		/// add up to this value.
		/// </summary>
		public const int TotalPanesHeight = 10000;
		
	}

}
