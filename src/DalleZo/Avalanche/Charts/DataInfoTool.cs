using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.Charts
{
	#region DataInfoTool

	/// <summary>
	///	Provides a presentation of the current <see cref="DataInfoToolData.Date"/> and
	///	<see cref="DataInfoToolData.Time"/>.
	/// </summary>
	public class DataInfoTool : ChartToolProxy
	{

		#region Construction

		/// <summary>
		///	Initializes a new instance of the <see cref="DataInfoTool"/> class.
		/// </summary>
		/// <param name="context">Owning <see cref="ChartContext"/>.</param>
		/// <param name="data">Interactive data for display, sharable among (<see cref="DataInfoTool"/>s.</param>
		/// <param name="sticky">If <b>true</b> the isn't automatically canceled on mouse movements.</param>
		/// <param name="shared">Whether <b>this</b> tool is marked with "Shared Data".</param>
		/// <param name="trackAlways">If <b>true</b> the tool will track data even when not mouse down.</param>
		/// <param name="cancelThisTool">VoidFunction to cancel this tool.</param>
		/// <param name="mode">Specifies the mode of data </param>
		/// <param name="inner">Called <see cref="ChartTool"/>.</param>
		/// <param name="onlyShowIfActive">Whether should the tool be visible only if the container window is active.</param>
		/// <exception cref="ArgumentNullException"><paramref name="context"/> or <paramref name="data"/> is <b>null</b>.</exception>
		public DataInfoTool(ChartContext context, DataInfoToolData data, bool sticky, bool shared, bool trackAlways, VoidFunction cancelThisTool, DataInfoMode mode, ChartTool inner, bool onlyShowIfActive) :
			base(inner)
		{
			Param.NotNull(context, data, cancelThisTool);

			myContext = context;
			myIsSticky = sticky;
			myData = data;
			myIsShared = shared;
			myTrackAlways = trackAlways;
			myOnlyShowIfActive = onlyShowIfActive;
			myCancelThisTool = cancelThisTool;
			myValueScaleOrnament = new TextualValueScaleOrnament(new TextualOrnamentDataProvider(GetValueScaleOrnament));
			myTimeScaleOrnament = new TextualTimeScaleOrnament(new TextualTimeOrnamentDataProvider(GetTimeScaleOrnament));
			myMode = mode;
		}

		#endregion Construction


		#region ChartToolProxy Overrides


		/// <summary>
		///	Called by the <see cref="Chart"/> container when <b>this</b> <see cref="DataInfoTool"/>
		///	object is attached to the <see cref="Chart.ToolStack"/> engine as its top tool.
		/// </summary>
		public override void OnSelected()
		{
			base.OnSelected();

			Debug.Assert(myData != null);

			// Subscribed here and unsubscribed in OnDeselected. Selecting twice without a deselect
			// in between would repaint twice per change.
			myData.DataChanged += OnDataInfoToolDataChanged;

			// Repaints so the crosshair and ornaments appear right away. The data window is added
			// only when the tool is not limited to an active window; otherwise activation adds it.
			InvalidateEverythingInContext(false);

			if (!myOnlyShowIfActive)
				AddDataWindow();

			// The window counts as inactive until an activation event arrives, so a tool limited
			// to the active window stays hidden at first.
			myIsContainerWindowActive = false;
		}

		/// <summary>
		///	Called by the <see cref="Chart"/> container when <b>this</b> <see cref="DataInfoTool"/>
		///	object is detached from the <see cref="Chart.ToolStack"/> engine as its top tool.
		/// </summary>
		public override void OnDeselected()
		{
			// The data window is disposed before the base deselect and before the final repaint,
			// so no stale panel remains once the tool is gone.
			if (myDataWindow != null)
			{
				myDataWindow.Dispose();
				myDataWindow = null;
			}

			base.OnDeselected();
			Debug.Assert(myData != null);
			myData.DataChanged -= OnDataInfoToolDataChanged;
			InvalidateEverythingInContext(false);
		}

		private void AddDataWindow()
		{
			if (this.myContext is HostedComponent)
			{
				ComponentHost host = ((HostedComponent)this.myContext).Host;
				if (host is ScreenHost)
				{
					ScreenHost screenHost = (ScreenHost)host;

					// The window is reused if it already exists. The Add call is repeated on every
					// activation, and child index 0 keeps the panel above the chart's other
					// controls.
					if (myDataWindow == null)
					{
						myDataWindow = new DataWindow(myContext, this.myData);
					}

					screenHost.Controls.Add(myDataWindow);

					screenHost.Controls.SetChildIndex(myDataWindow, 0);
				}
			}
		}

		/// <summary>
		///	Handler for <see cref="DataInfoToolData.DataChanged"/> event.
		///	Simply forces re-painting.
		/// </summary>
		/// <param name="layerGroup">Refers to <see cref="DataInfoToolData.LayerGroup"/>.</param>
		/// <param name="dateTime">Refers to <see cref="DataInfoToolData.Date"/>.</param>
		/// <param name="price">Refers to <see cref="DataInfoToolData.Price"/>.</param>
		private void OnDataInfoToolDataChanged(bool layerGroup, bool dateTime, bool price)
		{
			// Only the chart that holds the crosshair is repainted at once. Other charts sharing
			// the data are just invalidated, so a mouse move repaints one chart synchronously, not
			// all of them.
			InvalidateEverythingInContext(myData.LayerGroup != null && myData.LayerGroup.ChartContext == myContext);
		}

		/// <summary>
		///	Called from any <see cref="LayerGroup"/> within the owning chart contaiter
		///	when the user moves the mouse into a <see cref="LayerGroup"/> object's area.
		/// </summary>
		/// <param name="layerGroup">The particular <see cref="LayerGroup"/> object whose area was entered.</param>
		/// <param name="args">Standard mouse event parameter values.</param>
		/// <exception cref="ArgumentNullException">Any of the parameters is <b>null</b></exception>
		public override void OnMouseEnter(LayerGroup layerGroup, EventArgs args)
		{
			base.OnMouseEnter(layerGroup, args);
			layerGroup.Cursor = Cursors.Arrow;
		}

		/// <summary>
		///	Called from any <see cref="LayerGroup"/> within the owning chart contaiter
		///	when the user moves the mouse out of a <see cref="LayerGroup"/> object's area.
		/// </summary>
		/// <param name="layerGroup">The particular <see cref="LayerGroup"/> object whose area was left.</param>
		/// <param name="args">Standard mouse event parameter values.</param>
		/// <exception cref="ArgumentNullException">Any of the parameters is <b>null</b></exception>
		public override void OnMouseLeave(LayerGroup layerGroup, EventArgs args)
		{
			base.OnMouseLeave(layerGroup, args);

			// Leaving the area ends any drag, because the matching mouse-up may never reach this
			// tool.
			if (myIsMouseDown)
			{
				// Just in case there is some kind of intricate mouse operation in
				// progress.
				//
				myIsMouseDown = false;
				InvalidateEverythingInContext(false);
			}
		}

		/// <summary>
		///	Computes the current <see cref="Date"/>, <see cref="Time"/>, and
		///	<see cref="Price"/> properties, with respect to the set <paramref name="layerGroup"/>
		///	location <paramref name="p"/>'s x and y components give the canvas location from
		///	any <see cref="HostedComponent"/>'s paint method or from the <see cref="Component.Site"/>
		///	<see cref="HostedComponent.Host"/>'s corresponding canvas, depending on the mode.
		/// </summary>
		/// <param name="layerGroup">The origin location in the canvas.</param>
		/// <param name="p">The graphical location to interpret and whose interpretation to set.</param>
		private void UpdateData(LayerGroup layerGroup, Point p)
		{
			using (Graphics g = layerGroup.Host.CreateGraphics())
			{
				// Converts the pointer position with the top layer's rendering context. The price
				// is rounded to the scale's format, so the shown price is always one the scale can
				// display.
				LayerRenderingContext layerRenderingContext = layerGroup.TopLayer.GetLayerRenderingContext(g, layerGroup.Host.RenderingContext);
				DateTime dateTime;
				dateTime = layerRenderingContext.XTODateTime(p.X);
				double price = layerGroup.TopLayer.ValueScale.FormatDef.Round(layerRenderingContext.YToValue(p.Y));
				DateTime date;
				DateTime time;
				FillInTimes(layerGroup.TimeScale, dateTime, out date, out time);
				myData.Set(layerGroup, time, date, price);
			}
		}

		/// <summary>
		///	Called from any <see cref="LayerGroup"/> within the owning chart contaiter
		///	when the user clicks a mouse button while the keyboard cursor is in a
		///	<see cref="LayerGroup"/> object's area.
		/// </summary>
		/// <param name="layerGroup">The particular <see cref="LayerGroup"/> object.</param>
		/// <param name="args">Standard mouse event parameter values.</param>
		/// <exception cref="ArgumentNullException">Any of the parameters is <b>null</b></exception>
		public override void OnMouseDown(LayerGroup layerGroup, MouseEventArgs args)
		{
			base.OnMouseDown(layerGroup, args);

			// With always-tracking the data is updated on any button. A left press then sets it a
			// second time, which is harmless because the point is the same.
			if (myTrackAlways)
				UpdateData(layerGroup, new Point(args.X, args.Y));

			if (args.Button == MouseButtons.Left)
			{
				myIsMouseDown = true;
				UpdateData(layerGroup, new Point(args.X, args.Y));
			}
			else if (args.Button == MouseButtons.Right)
			{
				// A right button press or release only matters during a left drag. It forces a
				// data-changed notice so the panels catch up.
				if (myIsMouseDown)
					OnRightMouseButtonStateChanged();
			}
		}

		/// <summary>
		/// With intraday aggregation, the full timestamp goes to dateTime. The trading date comes
		/// from the sessions and the time-zone offset; it is undefined if there are no sessions or
		/// no matching session. Without time aggregation, only the date is set and the time is
		/// undefined.
		/// </summary>
		private void FillInTimes(TimeScale ts, DateTime t, out DateTime date, out DateTime dateTime)
		{
			if (ts.TimeSeriesProperties.Aggregation.HasTime)
			{
				dateTime = t;
				CanonicalSession[] sessions = ts.GetTimeline().GetSessions();
				if (sessions != null)
				{
					Date d = TickTimeToDate.GetDateToWhichTickBelongs(t, ts.GetTimeZoneOffset(t), sessions, TimeSpan.FromDays(1));
					date = Value.IsDefined(d) ? d.ToDateTime() : Value.UndefinedDateTime;
				}
				else
				{
					date = Value.UndefinedDateTime;
				}
			}
			else
			{
				date = t;
				dateTime = Value.UndefinedDateTime;
			}
		}

		/// <summary>
		///	Called from any <see cref="LayerGroup"/> within the owning chart contaiter
		///	when the user releases a mouse button while the keyboard cursor is in a
		///	<see cref="LayerGroup"/> object's area.
		/// </summary>
		/// <param name="layerGroup">The particular <see cref="LayerGroup"/> object.</param>
		/// <param name="args">Standard mouse event parameter values.</param>
		/// <exception cref="ArgumentNullException">Any of the parameters is <b>null</b></exception>
		public override void OnMouseUp(LayerGroup layerGroup, MouseEventArgs args)
		{
			base.OnMouseUp(layerGroup, args);

			if (myTrackAlways)
				UpdateData(layerGroup, new Point(args.X, args.Y));

			// The drag ends only if the left press began inside this tool. The final point is
			// recorded before the flag is cleared.
			if (args.Button == MouseButtons.Left && myIsMouseDown)
			{
				UpdateData(layerGroup, new Point(args.X, args.Y));
				myIsMouseDown = false;
				InvalidateEverythingInContext(false);
			}
			else if (args.Button == MouseButtons.Right)
			{
				if (myIsMouseDown)
					OnRightMouseButtonStateChanged();
			}
		}

		/// <summary>
		///	Called from any <see cref="LayerGroup"/> within the owning chart contaiter
		///	when the user moves the mouse whilst the keyboard cursor is in a
		///	<see cref="LayerGroup"/> object's area.
		/// </summary>
		/// <remarks>
		///	Only updates the data if <see cref="myIsMouseDown"/> or <see cref="myTrackAlways"/> is <b>true</b>.
		/// </remarks>
		/// <param name="layerGroup">The particular <see cref="LayerGroup"/> object.</param>
		/// <param name="args">Standard mouse event parameter values.</param>
		/// <exception cref="ArgumentNullException">Any of the parameters is <b>null</b></exception>
		public override void OnMouseMove(LayerGroup layerGroup, MouseEventArgs args)
		{
			base.OnMouseMove(layerGroup, args);

			// Moves are ignored while content is hidden, so an inactive window keeps its last
			// crosshair position.
			if (myIsMouseDown || myTrackAlways)
				if (ShouldPaintContent)
					UpdateData(layerGroup, new Point(args.X, args.Y));
		}

		/// <summary>
		///	Called from the <see cref="ChartToolProxy"/>'s block's left/bottom
		///	<see cref="HeaderCell"/> <paramref name="cell"/>
		///	when the user presses a character key whilst the keyboard cursor is
		///	in such a cell.
		/// </summary>
		/// <param name="cell">The particular header cell which received the event.</param>
		/// <param name="key">Information about the key press.</param>
		public override void OnKeyPress(HeaderCell cell, KeyPressEventArgs key)
		{
			HandleKeyPress(key);

			base.OnKeyPress(cell, key);
		}

		/// <summary>
		///	Called from any <see cref="LayerGroup"/> within the owning chart contaiter
		///	when the user presses a character key while the keyboard cursor is in a
		///	<see cref="LayerGroup"/> object's area.
		/// </summary>
		/// <param name="layerGroup">The particular <see cref="LayerGroup"/> object.</param>
		/// <param name="key">Information about the key press.</param>
		/// <exception cref="ArgumentNullException">Any of the parameters is <b>null</b></exception>
		public override void OnKeyPress(LayerGroup layerGroup, KeyPressEventArgs key)
		{
			HandleKeyPress(key);

			base.OnKeyPress(layerGroup, key);
		}

		/// <summary>
		///	Called from any <see cref="TimeScale"/> within the owning chart contaiter
		///	when the user presses a character key while the keyboard cursor is in a
		///	<see cref="TimeScale"/> object's area.
		/// </summary>
		/// <param name="timeScale">The particular <see cref="TimeScale"/> object.</param>
		/// <param name="key">Information about the key press.</param>
		/// <exception cref="ArgumentNullException">Any of the parameters is <b>null</b></exception>
		public override void OnKeyPress(TimeScale timeScale, KeyPressEventArgs key)
		{
			HandleKeyPress(key);

			base.OnKeyPress(timeScale, key);
		}

		/// <summary>
		///	Called from any <see cref="ValueScale"/> within the owning chart contaiter
		///	when the user presses a character key while the keyboard cursor is in a
		///	<see cref="ValueScale"/> object's area.
		/// </summary>
		/// <param name="valueScale">The particular <see cref="ValueScale"/> object.</param>
		/// <param name="key">Information about the key press.</param>
		/// <exception cref="ArgumentNullException">Any of the parameters is <b>null</b></exception>
		public override void OnKeyPress(ValueScale valueScale, KeyPressEventArgs key)
		{
			HandleKeyPress(key);

			base.OnKeyPress(valueScale, key);
		}

		/// <summary>
		///	Handles a key press.
		///	<see cref="KeyPressEventArgs.Handled"/> is <b>true</b> after exit if
		///	<paramref name="key"/> is <b>escape</b> (this cancels <b>this</b> tool).
		/// </summary>
		/// <param name="key">Information about the key press.</param>
		/// <exception cref="ArgumentNullException"><paramref name="key"/> is <b>null</b></exception>
		private void HandleKeyPress(KeyPressEventArgs key)
		{
			// Escape cancels the tool from any of the chart's areas. It is marked handled so the
			// base does not act on it again.
			if (key.KeyChar == (char)Keys.Escape)
			{
				myCancelThisTool();
				key.Handled = true;
			}
		}

		/// <summary>
		///	Called from any <see cref="LayerGroup"/> within the owning chart contaiter
		///	when the user presses a key while the keyboard cursor is in a
		///	<see cref="LayerGroup"/> object's area and the <see cref="ModifierKeys"/>
		///	are in a known state (see discussion under <see cref="InputKeys"/>).
		/// </summary>
		/// <param name="layerGroup">The particular <see cref="LayerGroup"/> object.</param>
		/// <param name="key">Information about the key press.</param>
		/// <remarks>
		///	Any <see cref="KeyEventArgs.Handled"/> <b>true</b> state in <paramref name="key"/>
		///	parameter value as passed to this method effectively prevents base class from
		///	continuing processing.
		/// </remarks>
		/// <exception cref="ArgumentNullException">Any of the parameters is <b>null</b></exception>
		public override void OnKeyDown(LayerGroup layerGroup, KeyEventArgs key)
		{
			HandleKeyDown(key, layerGroup.TimeScale);

			// The arrow keys used here set Handled, which stops the base tool from also scrolling
			// or acting on them.
			if (!key.Handled)
				base.OnKeyDown(layerGroup, key);
		}

		/// <summary>
		///	Called from any <see cref="TimeScale"/> within the owning chart contaiter
		///	when the user presses a key while the keyboard cursor is in a
		///	<see cref="TimeScale"/> object's area and the <see cref="ModifierKeys"/>
		///	are in a known state (see discussion under <see cref="InputKeys"/>).
		/// </summary>
		/// <param name="timeScale">The particular <see cref="TimeScale"/> object.</param>
		/// <param name="key">Information about the key press.</param>
		/// <remarks>
		///	Any <see cref="KeyEventArgs.Handled"/> <b>true</b> state in <paramref name="key"/>
		///	parameter value as passed to this method effectively prevents base class from
		///	continuing processing.
		/// </remarks>
		/// <exception cref="ArgumentNullException">Any of the parameters is <b>null</b></exception>
		public override void OnKeyDown(TimeScale timeScale, KeyEventArgs key)
		{
			HandleKeyDown(key, timeScale);

			if (!key.Handled)
				base.OnKeyDown(timeScale, key);
		}

		/// <summary>
		///	Called from any <see cref="ValueScale"/> within the owning chart contaiter
		///	when the user presses a key while the keyboard cursor is in a
		///	<see cref="ValueScale"/> object's area and the <see cref="ModifierKeys"/>
		///	are in a known state (see discussion under <see cref="InputKeys"/>).
		/// </summary>
		/// <param name="valueScale">The particular <see cref="ValueScale"/> object.</param>
		/// <param name="key">Information about the key press.</param>
		/// <remarks>
		///	Any <see cref="KeyEventArgs.Handled"/> <b>true</b> state in <paramref name="key"/>
		///	parameter value as passed to this method effectively prevents base class from
		///	continuing processing.
		/// </remarks>
		/// <exception cref="ArgumentNullException">Any of the parameters is <b>null</b></exception>
		public override void OnKeyDown(ValueScale valueScale, KeyEventArgs key)
		{
			HandleKeyDown(key, valueScale.LayerGroup.TimeScale);

			if (!key.Handled)
				base.OnKeyDown(valueScale, key);
		}

		/// <summary>
		///	Deals with the <see cref="System.Windows.Forms.MouseButtons.Right"/> mouse button
		///	being pressed/released while the left button is in a <b>mouse down</b> state.
		///	</summary>
		///	<remarks>
		///	Wouldn't be needed (the data fields were recalculated whenever needed by the
		///	<see cref="PaintHook(LayerGroup, Graphics, RenderingContext)"/> method anyway)
		///	if it wasn't for the fact that the mouse move events are only processed when
		///	<see cref="myIsMouseDown"/> is <b>true</b>, thus the values we in a state of
		///	inconsistency with the chart when this mouse button is being used in sticky
		///	mode (<see cref="IsSticky"/> is <b>true</b>).
		/// </remarks>
		private void OnRightMouseButtonStateChanged()
		{
			myData.ForceDataChanged();
		}

		/// <summary>
		///	Handles user key press while <b>this</b> <see cref="DataInfoTool"/> is the top
		///	<see cref="ChartTool"/>.
		/// </summary>
		/// <param name="key">Specifies the key pressed.</param>
		/// <param name="timeScale">The <see cref="TimeScale"/> where the user interaction may have taken place.</param>
		/// <exception cref="ArgumentNullException"><paramref name="key"/> or <paramref name="timeScale"/> is <b>null</b>.</exception>
		private void HandleKeyDown(KeyEventArgs key, TimeScale timeScale)
		{
			if (ShouldPaintContent)
			{
				if (myIsSticky || myTrackAlways)
				{
					// Keyboard movement works only for a sticky or always-tracking tool. It is
					// also blocked while a left drag is in progress, so the keys and the mouse do
					// not fight over the data.
					if (!myIsMouseDown)
					{
						// Note that myData.LayerGroup can be null.
						//
						if (myData.LayerGroup != null)
						{
							if (!myData.LayerGroup.IsDisposed)
							{
								// The shared data may point at a layer group in another chart.
								// Keys move the crosshair only in the chart that owns it.
								if (myData.LayerGroup.ChartContext == myContext)
								{
									if (key.KeyCode == Keys.Left)
									{
										using (Graphics g = timeScale.Host.CreateGraphics())
										{
											TimeScaleRenderingContext tsc = myContext.TimeScale.GetTimeScaleRenderingContext(g, myContext.TimeScale.Host.RenderingContext);
											DateTime from = tsc.XTODateTime(0);
											DateTime to = tsc.XTODateTime(tsc.ClientSize.Width - 1);
											// Intraday aggregations move by Time and daily or
											// longer ones by Date, which matches how FillInTimes
											// fills the two fields.
											DateTime d = timeScale.TimeSeriesProperties.Aggregation.HasTime ? myData.Time : myData.Date;
											// Arrow keys act only when the crosshair time is
											// defined and on screen. Otherwise the key is still
											// marked handled, so it does nothing instead of
											// reaching the base tool.
											if (Value.IsDefined(d) && from <= d && d <= to)
											{
												TimeIterator it = myContext.TimeScale.GetTimeline().GetSmallerOrEqualTimeIterator(d);
												it.Decrement();
												if (it.Time < from)
												{
													// Stepping left went past the first visible bar. The
													// reference time is moved so that the new bar lands
													// near the left edge. The bar's X plus one client
													// width minus one pixel is turned back into a time,
													// which scrolls the view by exactly the distance
													// needed.
													DateTime newReference = tsc.XTODateTime(tsc.DateTimeToX(it.Time) + tsc.ClientSize.Width - 1);
													myContext.TimeScale.ReferenceTime = newReference;
												}
												DateTime date; DateTime dateTime;
												FillInTimes(timeScale, it.Time , out date, out dateTime);
												// The price is kept and only the time axis moves.
												// FillInTimes returns the date and the time-of-day
												// value in the order Set expects.
												myData.Set(myData.LayerGroup, dateTime, date, myData.Price);
											}
										}
										key.Handled = true;
									}
									else if (key.KeyCode == Keys.Right)
									{
										using (Graphics g = myContext.TimeScale.Host.CreateGraphics())
										{
											TimeScaleRenderingContext tsc = myContext.TimeScale.GetTimeScaleRenderingContext(g, myContext.TimeScale.Host.RenderingContext);
											DateTime from = tsc.XTODateTime(0);
											DateTime to = tsc.XTODateTime(tsc.ClientSize.Width - 1);
											DateTime d = timeScale.TimeSeriesProperties.Aggregation.HasTime ? myData.Time : myData.Date;
											if (Value.IsDefined(d) && from <= d && d <= to)
											{
												TimeIterator it = myContext.TimeScale.GetTimeline().GetSmallerOrEqualTimeIterator(d);
												it.Increment();
												// Stepping right past the reference time scrolls the
												// chart so the new bar becomes the reference time.
												// Inside the view the reference time is left alone.
												if (it.Time > myContext.TimeScale.ReferenceTime)
													myContext.TimeScale.ReferenceTime = it.Time;
												DateTime date; DateTime dateTime;
												FillInTimes(timeScale, it.Time, out date, out dateTime);
												myData.Set(myData.LayerGroup, dateTime, date, myData.Price);
											}
										}
										key.Handled = true;
									}
									else if (key.KeyCode == Keys.Up)
									{
										MovePrice(1);
										key.Handled = true;
									}
									else if (key.KeyCode == Keys.Down)
									{
										MovePrice(-1);
										key.Handled = true;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		///	Moved into <see cref="increment"/> pixel's range (vertical movement) in <see cref="myData"/>.
		/// </summary>
		/// <param name="increment">1 = upwards, -1 = downwards.</param>
		private void MovePrice(int increment)
		{
			ValueScale scale = myData.LayerGroup.TopLayer.ValueScale;
			using (Graphics g = scale.Host.CreateGraphics())
			{
				ValueScaleRenderingContext context = scale.GetValueScaleRenderingContext(g, scale.Host.RenderingContext);

				FormatDefinition fd = scale.FormatDef;
				// Moves the price by one tick: scale to ticks, add the increment, scale back.
				// Example: TicksPerPoint 4, price 10.25 and increment 1 give (41 + 1) / 4 = 10.5.
				double dest = (fd.TicksPerPoint * myData.Price + increment) / fd.TicksPerPoint;
				float curr = scale.ValueToY(myData.Price, context);
				float dtst = scale.ValueToY(dest, context);
				// When one tick is smaller than a pixel, the step would not move the crosshair on
				// screen. In that case the price is taken from the next pixel row instead. Screen
				// Y grows downwards, so an upward step uses Y - 1.
				if ((int)curr == (int)dtst)
					dest = fd.Round(scale.YToValue((int)curr - increment, context));
				// A step that would leave the visible value range is dropped. The price is left
				// unchanged rather than clamped.
				if (context.MinValue <= dest && dest <= context.MaxValue)
					myData.Set(myData.LayerGroup, myData.Time, myData.Date, dest);
			}
		}

		/// <summary>
		///	Tests whether specified <see cref="Keys"/> value is an input key for a <b>docked</b>
		///	layer group of a <see cref="DataInfoTool"/> that is <b>visible</b>.
		/// </summary>
		/// <param name="lg">The <see cref="LayerGroup"/> to test the key on.</param>
		/// <param name="k">The key pressed.</param>
		/// <returns>For details, see <see cref="IsInputKey"/>.</returns>
		public override bool IsLayerInputKey(LayerGroup lg, Keys k)
		{
			// The arrow keys and Control are claimed as input keys. Without this, Windows Forms
			// would use the arrows for focus navigation before the key-down handlers could see
			// them.
			return base.IsLayerInputKey(lg, k) || IsInputKey(k);
		}

		/// <summary>
		///	Tests whether specified <see cref="Keys"/> value is an input key for a <b>docked</b>
		///	time contex of a <see cref="DataInfoTool"/> that is <b>visible</b>.
		/// </summary>
		/// <param name="vs">The <see cref="ValueScale"/> to test the key on.</param>
		/// <param name="k">The key pressed.</param>
		/// <returns>For details, see <see cref="IsInputKey"/>.</returns>
		public override bool IsValueScaleInputKey(ValueScale vs, Keys k)
		{
			return base.IsValueScaleInputKey(vs, k) || IsInputKey(k);
		}

		/// <summary>
		///	Tests whether specified <see cref="Keys"/> value is an input key for a <b>docked</b>
		///	time contex of a <see cref="DataInfoTool"/> that is <b>visible</b>.
		/// </summary>
		/// <param name="ts">The <see cref="TimeScale"/> to test the key on.</param>
		/// <param name="k">The key pressed.</param>
		/// <returns>For details, see <see cref="IsInputKey"/>.</returns>
		public override bool IsTimeScaleInputKey(TimeScale ts, Keys k)
		{
			return base.IsTimeScaleInputKey(ts, k) || IsInputKey(k);
		}

		/// <summary>
		///	Ascertains that <paramref name="k"/> is an input key.
		/// </summary>
		/// <param name="k">The <see cref="Keys"/> value to test.</param>
		/// <returns><b>True</b> if <paramref name="k"/> is <see cref="Keys.Left"/>,
		///	<see cref="Keys.Right"/>, <see cref="Keys.Up"/>, <see cref="Keys.Down"/>
		///	or <see cref="Keys.Control"/>, <b>false</b> otherwise.</returns>
		private bool IsInputKey(Keys k)
		{
			switch (k)
			{
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
				case Keys.Control:
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		///	Performs the core action of this <see cref="DataInfoTool"/>, that is,
		///	draws the horizontal and vertical lines that depict the location
		///	of <see cref="DataInfoToolData"/>.
		/// </summary>
		/// <param name="layerGroup">Top <see cref="LayerGroup"/>.</param>
		/// <param name="g">The <see cref="Graphics"/> value.</param>
		/// <param name="context">Current <see cref="RenderingContext"/> value.</param>
		/// <remarks>
		///	Does nothing and quickly returns if the content shouldn't be painted,
		///	or the <see cref="DataInfoToolData.LayerGroup"/> property is <b>null</b>.
		/// </remarks>
		/// <exception cref="ArgumentNullException">Any of the parameters is <b>null</b></exception>
		public override void PaintHook(LayerGroup layerGroup, Graphics g, RenderingContext context)
		{
			base.PaintHook(layerGroup, g, context);

			if (!ShouldPaintContent)
				return;

			// Lines are drawn only during a drag or in sticky, always-tracking modes. A plain tool
			// shows nothing after release.
			if (myIsMouseDown || myIsSticky || myTrackAlways)
			{
				bool hasTicks = layerGroup.ChartContext.TimeSeriesProperties.Aggregation.HasTime;

				if (myData.LayerGroup != null)
				{
					DateTime dt = hasTicks ? myData.Time : myData.Date;
					if (Value.IsDefined(dt))
					{
						// The time is snapped to where the bar sits for weekly or monthly charts,
						// so the vertical line and the time ornament fall on an actual bar.
						dt = AdjustTime(dt, layerGroup.ChartContext.TimeSeriesProperties.Aggregation);

						using (Pen p = new Pen(myContext.ChartColors.CrosshairsColor))
						{
							LayerRenderingContext lContext = layerGroup.TopLayer.GetLayerRenderingContext(g, context);
							// The vertical line is drawn in every layer group. The horizontal line
							// is drawn only in the group that owns the data, because the price has
							// no meaning on another group's scale.
							if (IsVisible(dt, lContext) && myMode != DataInfoMode.Horizontal)
							{
								int eX = lContext.DateTimeToXMid(dt);
								g.DrawLine(p, eX, 0, eX, lContext.ClientSize.Height);
							}
							if (layerGroup == myData.LayerGroup && myMode == DataInfoMode.Cross && IsVisible(myData.Price, lContext))
							{
								float y = lContext.ValueToY(myData.Price);
								g.DrawLine(p, 0, y, lContext.ClientSize.Width, y);
							}
						}
					}
				}
			}
		}

		/// <summary>
		///	Aligns a timestamp to a time when a tick can exist. For weekly aggregation,
		///	days before Friday are moved forward to the Friday of the same week; for
		///	monthly aggregation, the time is moved to the first day of the month.
		/// </summary>
		/// <param name="t">Time to adjust.</param>
		/// <param name="ag">Based in which aggregation?</param>
		/// <returns>Aligned time.</returns>
		private DateTime AdjustTime(DateTime t, Aggregation ag)
		{
			if (Value.IsUndefined(t))
				return t;

			if (ag.AggregationType == AggregationType.Weekly)
			{
				DayOfWeek dw = t.DayOfWeek;
				// Example: a Tuesday (2) moves forward 5 - 2 = 3 days to Friday. Saturday (6) and
				// Sunday (0) differ: Saturday is left as it is, while Sunday is below Friday and
				// moves forward 5 days.
				if (dw < DayOfWeek.Friday)
					return t + TimeSpan.FromDays((int)DayOfWeek.Friday - (int)dw);
				return t;
			}
			else if (ag.AggregationType == AggregationType.Monthly)
			{
				// The time of day is dropped along with the day.
				return new DateTime(t.Year, t.Month, 1);
			}

			// No changes.
			//
			return t;
		}

		private bool IsVisible(DateTime t, LayerRenderingContext lContext)
		{
			return lContext.XTODateTime(0) <= t && t <= lContext.XTODateTime(lContext.ClientSize.Width - 1);
		}

		private bool IsVisible(double price, LayerRenderingContext lContext)
		{
			return lContext.ValueScaleMin <= price && price <= lContext.ValueScaleMax;
		}

		private TextualOrnamentData GetValueScaleOrnament(ValueScale scale, Graphics g, RenderingContext context, ValueScaleRenderingContext context2)
		{
			return new TextualOrnamentData(scale.FormatDef.Format(myData.Price), myData.Price, myContext.ChartColors.Background, myContext.ChartColors.CrosshairsColor);
		}

		/// <summary>
		///	If the price is defined the displays the relevant <see cref="TextualValueScaleOrnament"/> in the referenced
		///	<see cref="LayerGroup"/>.
		/// </summary>
		/// <param name="valueScale">The value scale that the ornament of which is to paint.</param>
		/// <param name="g"><see cref="Graphics"/> object to paint the ornament on.</param>
		/// <param name="context">Current rendering context.</param>
		/// <param name="context2">Most important parameter.</param>
		public override void PaintHook(ValueScale valueScale, Graphics g, RenderingContext context, ValueScaleRenderingContext context2)
		{
			base.PaintHook(valueScale, g, context, context2);

			if (!ShouldPaintContent)
				return;

			if (valueScale.LayerGroup == myData.LayerGroup)
			{
				// A shared tool shows the price label even when it is not dragging or sticky, so
				// linked charts keep showing it.
				if (myMode == DataInfoMode.Cross && (myIsMouseDown || myIsSticky || myIsShared || myTrackAlways))
					myValueScaleOrnament.Render(valueScale, g, context, context2);
			}
		}

		private TextualTimeOrnamentData GetTimeScaleOrnament(TimeScale scale, Graphics g, RenderingContext context, TimeScaleRenderingContext context2)
		{
			bool hasTicks = myContext.TimeSeriesProperties.Aggregation.HasTime;
			DateTime dt = hasTicks ? myData.Time : myData.Date;
			dt = AdjustTime(dt, myContext.TimeSeriesProperties.Aggregation);
			return new TextualTimeOrnamentData(dt, myContext.ChartColors.Background, myContext.ChartColors.CrosshairsColor);
		}

		/// <summary>
		///	If the date/time is defined the displays the relevant <see cref="TextualTimeScaleOrnament"/> in the
		///	<see cref="TimeScale"/>.
		/// </summary>
		/// <param name="timeScale">The time scale that the ornament of which is to paint.</param>
		/// <param name="g"><see cref="Graphics"/> object to paint the ornament on.</param>
		/// <param name="context">Current rendering context.</param>
		/// <param name="context2">Most important parameter.</param>
		public override void PaintHook(TimeScale timeScale, Graphics g, RenderingContext context, TimeScaleRenderingContext context2)
		{
			base.PaintHook(timeScale, g, context, context2);

			// The time ornament ignores ShouldPaintContent and the mode. It is drawn whenever the
			// data's time is defined.
			bool hasTicks = myContext.TimeSeriesProperties.Aggregation.HasTime;
			DateTime dt = hasTicks ? myData.Time : myData.Date;
			if (Value.IsDefined(dt))
				myTimeScaleOrnament.Render(timeScale, g, context, context2);
		}

		private void InvalidateEverythingInContext(bool fastUiResponse)
		{
			// Every layer group, every value scale and the time scale are invalidated, because the
			// crosshair and both ornaments span all of them.
			foreach (LayerGroup lg in myContext.LayerGroups)
			{
				InvalidateHostedComponent(lg, fastUiResponse);
				foreach (ValueScale vs in lg.ValueScales)
					InvalidateHostedComponent(vs, fastUiResponse);
			}
			InvalidateHostedComponent(myContext.TimeScale, fastUiResponse);
		}

		private void InvalidateHostedComponent(HostedComponent c, bool fastUiResponse)
		{
			c.Invalidate();
			// Update paints at once instead of waiting for the next paint message.
			if (fastUiResponse)
				c.Update();
		}

		private static int GetColumnSpacing(Graphics g)
		{
			return (int)(g.DpiX / 12);
		}

		#endregion ChartToolProxy Overrides


		#region Public Interface

		/// <summary>
		///	Gets or sets the type of the object that created <b>this</b> <see cref="DataInfoTool"/>.
		/// </summary>
		/// <value>
		///	The type of end-user <see cref="Chart"/> component interaction object that created
		///	<b>this</b> <see cref="DataInfoTool"/>.
		/// </value>
		public override Type CreatorType
		{
			get { return myCreatorType; }
			set { myCreatorType = value; }
		}

		/// <summary>
		///	Gets a value indicating whether the <see cref="DataInfoTool"/> is sticky.
		/// </summary>
		/// <value>
		///	<b>True</b> if this <see cref="DataInfoTool"/> is sticky,
		///	<b>false</b> otherwise.
		/// </value>
		public bool IsSticky
		{
			get { return myIsSticky; }
		}

		/// <summary>
		///	Gets a value indicating whether this <see cref="DataInfoTool"/>
		///	is shared.
		/// </summary>
		/// <value>
		///	<b>True</b> if this <see cref="DataInfoTool"/> is shared,
		///	<b>false</b> otherwise.
		/// </value>
		public bool IsShared
		{
			get { return myIsShared; }
		}

		/// <summary>
		///	Gets the <see cref="DataInfoToolData"/> object for this <see cref="DataInfoTool"/>.
		/// </summary>
		/// <value>
		///	The lead <see cref="DataInfoToolData"/> object for this <see cref="DataInfoTool"/>.
		/// </value>
		public DataInfoToolData Data
		{
			get { return myData; }
		}

		/// <summary>
		///	Gets the mode of <b>this</b> <see cref="DataInfoTool"/>.
		/// </summary>
		/// <value>The <see cref="DataInfoMode"/> value of <b>this</b> <see cref="DataInfoTool"/>.</value>
		public DataInfoMode Mode
		{
			get { return myMode; }
		}

		private bool myIsContainerWindowActive = false;

		private readonly bool myOnlyShowIfActive;

		/// <summary>
		///	Executes when the user activates the container window for the Study chart
		/// </summary>
		public override void OnContainerWindowActivated()
		{
			base.OnContainerWindowActivated();

			// The flag is set before the repaint, so ShouldPaintContent is already true when
			// painting runs.
			myIsContainerWindowActive = true;

			if (myOnlyShowIfActive)
			{
				InvalidateEverythingInContext(false);
				AddDataWindow();
			}
		}

		/// <summary>
		///	Executes when the user de-activates the container window for the Study chart
		/// </summary>
		public override void OnContainerWindowDeactivated()
		{
			base.OnContainerWindowDeactivated();

			myIsContainerWindowActive = false;

			if (myOnlyShowIfActive)
			{
				InvalidateEverythingInContext(false);

				if (myDataWindow != null)
				{
					if (this.myContext is HostedComponent)
					{
						ComponentHost host = ((HostedComponent)this.myContext).Host;
						if (host is ScreenHost)
						{
							ScreenHost screenHost = (ScreenHost)host;
							// The panel is removed from the host's controls before disposal. It is
							// disposed only if a screen host is found, otherwise the window is
							// kept.
							screenHost.Controls.Remove(myDataWindow);
							myDataWindow.Dispose();
							myDataWindow = null;
						}
					}
				}
			}
		}

		
		/// <summary>
		///	Disposes of resources.
		/// </summary>
		public override void Dispose()
		{
			// Covers the case where the tool is disposed without being deselected first.
			if (myDataWindow != null)
			{
				myDataWindow.Dispose();
				myDataWindow = null;
			}

			base.Dispose();
		}

		#endregion Public Interface


		#region Private State

		private readonly bool myIsSticky;
		private readonly bool myIsShared;
		private readonly bool myTrackAlways;
		private readonly DataInfoToolData myData;
		private bool myIsMouseDown;
		private readonly ChartContext myContext;
		private readonly TextualValueScaleOrnament myValueScaleOrnament;
		private readonly TextualTimeScaleOrnament myTimeScaleOrnament;
		private readonly VoidFunction myCancelThisTool;
		private readonly DataInfoMode myMode;
		private Type myCreatorType;

		private DataWindow myDataWindow;

		#endregion Private State

		/// <summary>
		///	Gets a value indicating whether <see cref="myDataWindow"/> in particular
		///	and content in general should be displayed.
		/// </summary>
		/// <value>
		///	A <b>bool</b> value indicating whether <see cref="myDataWindow"/> in particular
		///	and content in general should be displayed.
		/// </value>
		private bool ShouldPaintContent
		{
			// 1.  Data windows will be shown only when the container window is active
			//     and the myOnlyShowIfActive flag is true.
			//
			// 2.  Data windows will be shown in the other cases provided that the myOnlyShowIfActive
			//     flag is false, regardless of whether the container window is active or not.
			//
			get {return !myOnlyShowIfActive || myIsContainerWindowActive;}
		}
	}

	#endregion DataInfoTool
}
