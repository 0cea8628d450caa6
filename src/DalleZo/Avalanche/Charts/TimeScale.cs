/*
 * Draws a chart's horizontal time axis and owns the objects attached to it. The axis follows a
 * composite timeline, or a simulated default timeline while none is added. A reference time fixes
 * the rightmost bar slot: either the timeline's last time moved right by a margin of bar slots, or
 * a fixed time when the margin is -1. Labels come from a chain of selectors, coarse to fine,
 * chosen by aggregation. Each selector places labels that fit and leaves gaps for the finer ones.
 * The rendering context, computed scale and cached last time are dropped by each change handler,
 * and TimeScaleChanged tells dependents to redraw. The scale and its time scale objects are saved
 * as versioned XML, and the objects are rebuilt by reflection on load.
 */
#region Using directives

using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

#endregion Using directives

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Holds the time axis state that the paint path reads: bar width in points, right margin
	/// offset, stretched mode, alignment and time zone offsets by priority. Time scale objects are
	/// kept in z-order, with later entries painted on top of earlier ones.
	/// </summary>
	public class TimeScale : ChartingComponent, Saveable, DomObjectContainer
	{
		//=====================================================================
		#region enums

		//====================================================================================
		public struct TimeScaleEntry
		{
			public readonly string DateTimeString;
			public readonly bool ShowDateTime;
			public readonly int X;

			//------------------------------------------------------------------------------
			public TimeScaleEntry(string dateTimeString, int x, bool showDateTime)
			{
				DateTimeString = dateTimeString;
				ShowDateTime = showDateTime;
				X = x;
			}	
		}
        
		/// <summary>
		/// Center puts the label's middle on the bar's center. Right anchors the label's left end
		/// at the bar's left edge, so the text extends to the right.
		/// </summary>
		public enum TextAlign { Center, Right }

		#endregion

		//=====================================================================
		#region Data Member Declarations

		private ChartContext myChartContext;
		/// <summary>
		/// Width of one bar in points (1/72 inch), converted to device units in
		/// GetTimeScaleRenderingContext. The AverageBarWidth setter requires at least 1, but the
		/// XML loader does not check it.
		/// </summary>
		private int myBarWidthInPoints = 5;
		private BarWidthSupplier myBarWidthSupplier = new SimpleBarWidthSupplier();
		private MethodInvoker theTimeScaleChanged;
		private DateTime myReferenceTime;
		/// <summary>
		/// Number of empty bar slots after the timeline's last time. 0 means the axis ends on the
		/// last bar, and -1 means the reference time is fixed at myReferenceTime. The loader resets
		/// values outside 0..150 to 0.
		/// </summary>
		private int myRightMarginOffset;
		[NonSerialized][DalleZo.Utility.Serialization.InitFromContext("TimeSeriesProperties")]
		private readonly TimeSeriesProperties myTimeSeriesProperties;
		[NonSerialized]
		private TimeScaleRenderingContext myCachedContext;
		[NonSerialized]	
		private RenderingContext myCachedContextRenderingContext;
		/// <summary>
		/// Last time of the timeline, filled lazily by ReferenceTime and set back to undefined by
		/// the timeline and properties handlers.
		/// </summary>
		private DateTime myCachedLastTime = Value.UndefinedDateTime;
		private TimeFormatter myTimeFormatter;
		private DefaultTimeline myDefaultTimeline;
		private bool myIsStretched;
		/// <summary>
		/// Time zone offsets ranked by priority. TopObject supplies the exchange display offset and
		/// the offset used by the intraday selectors.
		/// </summary>
		private PriorityNodes myPriorityNodes = new PriorityNodes();
		private ArrayList myLayerGroups = new ArrayList();
		/// <summary>
		/// Wrapper whose serialization writes nothing; deserializing it yields a new, empty
		/// CompositeTimeline.
		/// </summary>
		private readonly NonSerializedCompositeTimeline myNonSerializedCompositeTimeline = 
			new NonSerializedCompositeTimeline();
		private SelectionManager mySelectionManager;
		/// <summary>
		/// Scale produced by ComputeScale, valid only for the context object in
		/// myContextForCachedComputedScale; the two are compared by reference.
		/// </summary>
		private TimeScaleEntry[] myCachedComputedScale;
		private TimeScaleRenderingContext myContextForCachedComputedScale;
		private TextAlign myAlignment = TextAlign.Center;
		/// <summary>
		/// List of OwnerAndOrnamentPair. Render draws ornaments grouped by owner, in the z-order of
		/// myTimeScaleObjects.
		/// </summary>
		private ArrayList myOrnaments = new ArrayList();
		/// <summary>
		/// Set last in OnDisposed. Once set, removal and ornament methods return at once, so calls
		/// arriving during or after teardown change nothing.
		/// </summary>
		private bool myAmIDisposed;
		/// <summary>
		/// Z-order list: the index is the height reported by GetObjectZOrderHeight, and Save writes
		/// objects in this order.
		/// </summary>
		private readonly ArrayList myTimeScaleObjects = new ArrayList();
		private TimeScaleObjectsChanged myTimeScaleObjectAdded;
		private TimeScaleObjectsChanged myTimeScaleObjectRemoved;
		/// <summary>
		/// Ties an ornament to the time scale object that added it, so RemoveOrnament can require
		/// both to match.
		/// </summary>
		private class OwnerAndOrnamentPair
		{
			public TimeScaleOrnament Ornament;
			public TimeScaleObject Owner;

			public OwnerAndOrnamentPair(TimeScaleOrnament ornament, TimeScaleObject owner)
			{
				Ornament = ornament;
				Owner = owner;
			}
		}
        	
		#endregion

		//====================================================================================
		public TimeScale(ComponentHost host, TimeSeriesProperties timeSeriesProperties, 
			ChartContext chartContext, SelectionManager selectionManager) : 
			base(host, chartContext.ChartColors)
		{			
			// Starts on the default timeline with a UTC offset at lowest priority. ReferenceTime,
			// the scale and GetHighestPriorityTimeZoneOffset therefore have data before any real
			// timeline or offset arrives.
			Param.Check(timeSeriesProperties != null);
			myChartContext = chartContext;
			mySelectionManager = selectionManager;
			myRightMarginOffset = 0;

			myTimeSeriesProperties = timeSeriesProperties;			

			// Create the default timeline:
			myDefaultTimeline = new DefaultTimeline(timeSeriesProperties);
			// The default timeline supplies simulated times until AddTimeline removes it from the
			// composite.
			myTimeline.Add(myDefaultTimeline);
			// Add default time zone offset:
			TimeZoneOffset utcTZ = new SimpleTimeZoneOffset(new TimeSpan(0));
			AddTimeZoneOffset(utcTZ, VisualObjectPriority.Lowest);
			// Releases the local reference after the offset is registered; OnDisposed decrements
			// every offset still held in myPriorityNodes.
			utcTZ.DecrementRefCount();
						
			// Wires up the methods marked ListensTo, such as the timeline and properties handlers.
			// It is paired with the Unbind in OnDisposed.
			EventBinder.Bind(this, typeof (TimeScale));

			CommonInit();
		}

		/// <summary>
		/// Invokes the TimeScaleChanged subscribers; the null check skips the call when there are
		/// none.
		/// </summary>
		private void FireTimeScaleChanged() 
		{
			if (theTimeScaleChanged != null)
			{
				theTimeScaleChanged();
			}
		}

		//====================================================================================
		public TimeScale(ComponentHost host, TimeSeriesProperties timeSeriesProperties, ChartContext chartContext, 
			SelectionManager selectionManager, XmlReader reader, IdToObjectMap objectMap) : 
			this(host, timeSeriesProperties, chartContext, selectionManager)
		{
			// The chained constructor has already set up defaults, so only the values stored in
			// the XML replace them here.
			using(XmlReadBlock block = new XmlReadBlock(reader, "TimeScale"))
			{
				// Only versions 1 through 5 are accepted; a missing or non-numeric attribute makes
				// int.Parse throw.
				int version = int.Parse(block.GetAttribute("Version"));
#pragma warning disable 1718
				Param.Check(version == 1 || version == 2 || version == 3 || version == 4 || version == 5); // version 1 is obsolete
#pragma warning restore 1718
				// Before version 4 the position was stored as a flag plus an optional date. Both
				// are read and discarded so the reader moves past them; the position now comes
				// only from RightMarginOffset.
				if (version < 4)
				{
					bool positionedOnLastBar = XmlUtils.ReadBoolElement(reader, "PositionedOnLastBar");
					if (!positionedOnLastBar)
					{
						XmlUtils.ReadDateTimeElement(reader, "Position");
					}
				}
				if (version >= 3)
				{
					myRightMarginOffset = XmlUtils.ReadIntElement(reader, "RightMarginOffset");
				}
				// Stored offsets outside 0..150 fall back to the last bar. For example, a saved
				// fixed position of -1 loads as 0.
				if (myRightMarginOffset < 0 || myRightMarginOffset > 150)
				{
					myRightMarginOffset = 0;
				}
				// Read without the range check that the AverageBarWidth setter applies.
				myBarWidthInPoints = XmlUtils.ReadIntElement(reader, "BarWidth");
				if (version >= 2)
				{
					using(XmlReadBlock timeScaleObjectsBlock = new XmlReadBlock(reader, "TimeScaleObjects"))
					{					
						// Reads envelopes for as long as the reader sits on one. Each envelope
						// carries the assembly-qualified type name written by Save.
						while(reader.Name == "TimeScaleObjectEnvelope")
						{
							using(XmlReadBlock tsoEnvelopeBlock = new XmlReadBlock(reader, "TimeScaleObjectEnvelope"))
							{
								string type = tsoEnvelopeBlock.GetAttribute("type");
								// Throws if the type cannot be found, and matches the name without
								// regard to case.
								Type tsoType = Type.GetType(type, true, true // throw exception
									);					
								// The type must derive from TimeScaleObject and be concrete before
								// any instance is built.
								if (!typeof(TimeScaleObject).IsAssignableFrom(tsoType) || tsoType.IsAbstract)
								{
									throw new InvalidCastException("Type '" + type + "' is not a time scale object type");
								}
								// The type must have a constructor taking exactly these three
								// parameters; otherwise GetConstructor returns null and the load
								// fails at Invoke.
								ConstructorInfo constructor = tsoType.GetConstructor(
									new Type[] { typeof(TimeSeriesProperties), typeof(XmlReader), typeof(IdToObjectMap)});
								TimeScaleObject tso = (TimeScaleObject) constructor.Invoke(
									new object[] { chartContext.TimeSeriesProperties, reader, objectMap});
								// Goes through the normal add path, so the object is connected and
								// the added and changed events fire during load.
								AddTimeScaleObject(tso);
							}
						}
					}
				}

				// Stretched mode exists only from version 5; older files always load unstretched.
				if (version >= 5)
				{
					myIsStretched = XmlUtils.ReadBoolElement(reader, "IsStretched");
				}
				else
				{
					myIsStretched = false;
				}
			}
			// CommonInit has already run in the chained constructor; it drops the earlier
			// TimeDisplayChanged subscription before adding, so only one remains.
			CommonInit();
		}

		//====================================================================================
		private void CommonInit()
		{
			// Lets the scale take focus, which makes it the selected object in OnGotFocus.
			TabStop = true;
			TimeDisplay.TimeDisplayChanged -= OnTimeDisplayChanged;
			TimeDisplay.TimeDisplayChanged += OnTimeDisplayChanged;
		}

		//====================================================================================
		private void OnTimeDisplayChanged()
		{
			// A change of display zone alters label text and positions, so both caches are
			// cleared. Repainting is left to the next render.
			myCachedContext = null;
			myCachedComputedScale = null;
		}

		//====================================================================================
		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, DalleZo.Utility.Undo.ObjectPathManager pathManager)
		{
			// Elements are written in the order the XML constructor reads them for version 5:
			// RightMarginOffset, BarWidth, TimeScaleObjects, IsStretched.
			using(new XmlWriteBlock(writer, "TimeScale"))
			{
				writer.WriteAttributeString("Version", "5");
				XmlUtils.WriteIntElement(writer, "RightMarginOffset", myRightMarginOffset);

				XmlUtils.WriteIntElement(writer, "BarWidth", myBarWidthInPoints);

				using(new XmlWriteBlock(writer, "TimeScaleObjects"))
				{
					foreach(TimeScaleObject tso in myTimeScaleObjects)
					{
						using(new XmlWriteBlock(writer, "TimeScaleObjectEnvelope"))
						{					
							// The assembly-qualified name lets Type.GetType on load find types
							// from other assemblies.
							writer.WriteAttributeString("type", tso.GetType().AssemblyQualifiedName);
							tso.Save(writer, sharedObjects, pathManager);
						}
					}
				}

				XmlUtils.WriteBoolElement(writer, "IsStretched", myIsStretched);
			}
		}

		#region Accessors

		//------------------------------------------------------------------------------
		public TimeSeriesProperties TimeSeriesProperties 
		{
			get {return myTimeSeriesProperties;}
		}

		//------------------------------------------------------------------------------
		public ChartContext ChartContext
		{
			get {return myChartContext;}
		}
		//------------------------------------------------------------------------------
		public TimeScaleRenderingContext GetTimeScaleRenderingContext(Graphics g, RenderingContext context) 
		{			
			Param.Check(g != null);
			Param.Check(context != null);

			// scaleFactor is device units per inch. The screen uses DpiX; when printing, known
			// page units map to their units per inch, and other units keep DpiX.
			double scaleFactor = g.DpiX;
			if (context is PrintRenderingContext)
			{				
				switch(g.PageUnit)
				{
					case GraphicsUnit.Display: scaleFactor = 75; break;
					case GraphicsUnit.Document: scaleFactor = 300; break;
					case GraphicsUnit.Inch: scaleFactor = 1; break;
					case GraphicsUnit.Millimeter: scaleFactor = 25.4; break;
					case GraphicsUnit.Point: scaleFactor = 72; break;
				}
			}
			
			// Converts points to device units with rounding. For example, 5 points at 96 dpi gives
			// 5*96/72 = 6.67, plus 0.5 truncates to 7; in millimeters, 5*25.4/72 = 1.76 becomes 2.
			int barWidth = (int) ((myBarWidthInPoints * scaleFactor / 72) + 0.5);

			Size clientSize = context.GetClientSize(this);
			// A reused context only gets the new Graphics. Any change of reference time, bar
			// width, client size or rendering context builds a new object, which in turn makes
			// ComputeScale recompute.
			if (myCachedContext != null &&
				context == myCachedContextRenderingContext &&
				myCachedContext.ReferenceTime == ReferenceTime && 
				barWidth == myCachedContext.BarWidth &&
				clientSize == myCachedContext.ClientSize)
			{
				myCachedContext.SetGraphics(g);
				return myCachedContext;
			}

			// Recorded so the next call can tell whether the same rendering context is asking
			// again.
			myCachedContextRenderingContext = context;
			myCachedContext = new TimeScaleRenderingContext(ReferenceTime, myTimeline,
				barWidth, clientSize, context.GetDeviceCoordinateBounds(), myBarWidthSupplier,
				context, g, myIsStretched);

			return myCachedContext;             
		}

		//------------------------------------------------------------------------------
		public void SetBarWidthSupplier(BarWidthSupplier supplier)
		{
			// The supplier gives the per-bar widths used by the rendering context, so both caches
			// are cleared. No repaint is requested here.
			Param.NotNull(supplier);

			myBarWidthSupplier = supplier;
			myCachedContext = null;
			myCachedComputedScale = null;
			FireTimeScaleChanged();
		}

        //------------------------------------------------------------------------------
		public TimeFormatter TimeFormatter
		{
			get { return myTimeFormatter; }
			set 
			{ 
				// When a formatter is set, FormatTime uses it instead of the selectors' own
				// formatting.
				if (myTimeFormatter != value)
				{
					myCachedContext = null;
					myCachedComputedScale = null;
					FireTimeScaleChanged();
					myTimeFormatter = value; 
				}
			}
		}
		
		//------------------------------------------------------------------------------
		public override void OnDisposed()
		{						
			// Releases the default and composite timelines and every time zone offset with its
			// subscription. It then detaches and disposes each time scale object, and marks the
			// scale disposed only after the base class has run.
			myDefaultTimeline.DecrementRefCount();
			EventBinder.Unbind(this, typeof (TimeScale));
			myTimeline.DecrementRefCount();
			foreach(TimeZoneOffset tzo in myPriorityNodes.GetContainedObjects())
			{
				tzo.TimeZoneOffsetChanged -= OnTimeZoneOffsetChanged;
				tzo.DecrementRefCount();
			}
			myPriorityNodes.Clear();

			{
				// remove all objects && dispose
				ArrayList tempTimeScaleObjectsArray = new ArrayList(myTimeScaleObjects);
				for(int i = 0; i < tempTimeScaleObjectsArray.Count; ++i)
				{
					TimeScaleObject tso = (TimeScaleObject) tempTimeScaleObjectsArray[i];
					RemoveTimeScaleObject(tso);
					tso.Dispose();
				}
			}
			TimeDisplay.TimeDisplayChanged -= OnTimeDisplayChanged;
			base.OnDisposed();
			myAmIDisposed = true;
		}

		//------------------------------------------------------------------------------
		public bool IsPositionedOnLastBar()
		{
			// True only for offset 0; positive offsets and fixed mode (-1) return false.
			return myRightMarginOffset == 0;
		}

		//------------------------------------------------------------------------------
		public DateTime LastTime
		{
			get {return myTimeline.LastTime;}
		}

		//------------------------------------------------------------------------------
		public DateTime FirstTime
		{
			get {return myTimeline.FirstTime;}
		}

		//------------------------------------------------------------------------------
		public bool HasFirstTime
		{
			get {return myTimeline.HasFirstTime;}
		}

		//------------------------------------------------------------------------------
		public DateTime ReferenceTime
		{
			// Gives the time of the rightmost bar slot. In stretched mode with a first time, this
			// is simply the last time. With an offset of 0 or more, it is the cached last time
			// moved forward that many bars; in fixed mode, it is the stored time.
			get 
			{
				if (myIsStretched && myTimeline.HasFirstTime)
				{
					return myTimeline.LastTime;
				}
				if (myRightMarginOffset >= 0)
				{					
					// Get and cache Timeline's last time:
					if (Value.IsUndefined(myCachedLastTime))
					{
						myCachedLastTime = myTimeline.LastTime;
					}					
					if (myRightMarginOffset == 0)
					{
						return myCachedLastTime;
					}
					else
					{
						// Steps forward from the last bar, one iterator step per empty slot. For
						// example, offset 3 returns the time three steps past the cached last
						// time.
						TimeIterator iterator = 
							myTimeline.GetSmallerOrEqualTimeIterator(myCachedLastTime);
						for(int i = 0; i < myRightMarginOffset; ++i)
						{
							iterator.Increment();
						}
						return iterator.Time;
					}
				}
				else
				{
					// Fixed position data:
					return myReferenceTime;
				}
			}
			set
			{
				// Also runs when the value is unchanged but the scale is not in fixed mode, so
				// that it can switch into fixed mode.
				if (value != myReferenceTime || myRightMarginOffset >= 0)
				{
					myReferenceTime = value;
					DateTime last = myTimeline.LastTime;
					// A time at or after the last bar becomes an offset counted in iterator steps.
					// The exact last time gives 0, and a time two bars later gives 2. A time more
					// than 150 steps ahead, or any time before the last bar, switches to fixed
					// mode.
					if (myReferenceTime >= last)
					{
						myRightMarginOffset = 0;
						TimeIterator iterator = myTimeline.GetSmallerOrEqualTimeIterator(last);
						while (iterator.Time < myReferenceTime)
						{
							iterator.Increment();
							myRightMarginOffset++;
							if (myRightMarginOffset > 150)
							{
								myRightMarginOffset = -1;
								break;
							}
						}
					}
					else
					{
						myRightMarginOffset = -1;
					}
					// The caches are not cleared here; the changed ReferenceTime fails the cache
					// check in GetTimeScaleRenderingContext, which rebuilds the context.
					Invalidate();
					FireTimeScaleChanged();
				}
			}
		}

		//------------------------------------------------------------------------------
		public int RightMarginOffset
		{
			get {return myRightMarginOffset;}
			set
			{
				// Not range-checked. 0 snaps to the last bar, positive values leave empty slots,
				// and negative values make ReferenceTime return the stored fixed time.
				myRightMarginOffset = value;
				Invalidate();
				FireTimeScaleChanged();
			}
		}

		//------------------------------------------------------------------------------
		public void GoToLastTime()
		{
			RightMarginOffset = 0;
		}

		//------------------------------------------------------------------------------
		[DalleZo.Utility.Serialization.NonSerializedEventAttribute]
		public event MethodInvoker TimeScaleChanged 
		{
#pragma warning disable 0420
			add 
			{
				// Thread safe + optimized lock-free version //
				MethodInvoker initialValue, computedValue;
				// Reads the current delegate, builds the combined one, and retries if another
				// thread replaced the field between the read and the CompareExchange.
				do 
				{
					initialValue = theTimeScaleChanged;
					computedValue = (MethodInvoker)Delegate.Combine(initialValue, value);
				} while (initialValue != System.Threading.Interlocked.CompareExchange(
					ref theTimeScaleChanged, computedValue, initialValue));
			}
			remove 
			{
				// Thread safe + optimized lock-free version //
				MethodInvoker initialValue, computedValue;
				do 
				{
					initialValue = theTimeScaleChanged;
					computedValue = (MethodInvoker)Delegate.Remove(initialValue, value);
				} while (initialValue != System.Threading.Interlocked.CompareExchange(
					ref theTimeScaleChanged, computedValue, initialValue));
			}
#pragma warning restore 0420
		}

		//------------------------------------------------------------------------------
		public override void Render(Graphics g, RenderingContext context) 
		{
			// Paint order is background, then label text, then ornaments by owner z-order, then
			// the active tool's hook on top.
			ChartColors.BackgroundPainter.PaintBackground(g, this, context);
			
			TimeScaleRenderingContext drawingContext =
				GetTimeScaleRenderingContext(g, context);
			
			TimeScaleEntry[] scale = ComputeScale(g, drawingContext);
			// Forced black-and-white rendering uses black text regardless of the chart colors.
			using (Brush b = new SolidBrush(context.IsForcedBW ? Color.Black : this.ChartColors.Foreground))
			{
				for (int i = 0; i < scale.Length; ++i)
				{
					if (scale[i].ShowDateTime)
					{
						String dateTimeString = scale[i].DateTimeString;
						int xPosition = scale[i].X;
						// Center alignment shifts the text left by half its measured width so it
						// centers on X; Right draws it from X.
						float offset = myAlignment == TimeScale.TextAlign.Right ? 
							0 : g.MeasureString(dateTimeString, Font).Width / 2; 
						g.DrawString(dateTimeString, Font, b,
							xPosition - offset, 0);
					}
				}
			}
			// Ornaments whose owner is not in myTimeScaleObjects are never drawn.
			foreach (TimeScaleObject tso in myTimeScaleObjects)
			{
				foreach(OwnerAndOrnamentPair pair in myOrnaments)
				{
					if (pair.Owner == tso)
					{
						pair.Ornament.Render(this, g, context, drawingContext);
					}
				}
			}
			if (myChartContext.ActiveTool() != null)
			{
				myChartContext.ActiveTool().PaintHook(this, g, context, drawingContext);
			}
		}

		//------------------------------------------------------------------------------
		public int GetOptimalHeight(Graphics g)
		{
			Param.Check(g != null);
			// Height of one line of text in the current font, used as the axis height.
			SizeF stringSize = g.MeasureString("H", Font);
			return stringSize.ToSize().Height;
		}
		
		//------------------------------------------------------------------------------
		[ListensTo("myTimeSeriesProperties", "TimeSeriesPropertiesChangedEvent")]
		public void OnTimeSeriesPropertiesChanged(TimeSeriesProperties prop) 
		{
			// A properties change can alter the aggregation and therefore the bar times and
			// selectors, so every cache is cleared and the cached last time is reread.
			myCachedContext = null;
			myCachedLastTime = Value.UndefinedDateTime;
			myCachedComputedScale = null;
			Invalidate();
			FireTimeScaleChanged();
		}

		//------------------------------------------------------------------------------
		public void AddTimeline(Timeline p)
		{
			Param.Check(p != null);
			// The first real timeline replaces the default one. Later calls add further timelines
			// alongside it in the composite.
			if (myTimeline.Contains(myDefaultTimeline))
			{
				myTimeline.Remove(myDefaultTimeline);
			}
			myTimeline.Add(p);
			Invalidate();
			FireTimeScaleChanged();
		}

		//------------------------------------------------------------------------------
		public void RemoveTimeline(Timeline p)
		{
			// Once the last timeline is removed, the default one is put back, so the composite is
			// never left empty.
			if (myAmIDisposed) return;
			Param.Check(p != null);
			Param.Check(myTimeline.Contains(p));
			myTimeline.Remove(p);
			if (myTimeline.Count == 0)
			{
				myTimeline.Add(myDefaultTimeline);
			}
			Invalidate();
			FireTimeScaleChanged();
		}

		//------------------------------------------------------------------------------
		internal Timeline GetTimeline() 
		{
			// Exposes the composite timeline itself to callers within the assembly.
			return myTimeline;
		}

		//------------------------------------------------------------------------------
		[ListensTo("myTimeline", "TimelineIdentityChanged")]
		public void OnTimelineIdentityChanged(Timeline source) 
		{
			// A timeline with a new identity may hold different bars entirely, so every cache is
			// cleared.
			myCachedContext = null;
			myCachedLastTime = Value.UndefinedDateTime;
			myCachedComputedScale = null;			
			Invalidate();
			FireTimeScaleChanged();
		}

		//------------------------------------------------------------------------------
		[ListensTo("myTimeline", "TimelineChanged")]
		public void OnTimelineChanged(Timeline source, DateTime from, DateTime to) 
		{
			// The from and to range is not used; any change clears the whole cache.
			myCachedContext = null;
			myCachedComputedScale = null;			
			myCachedLastTime = Value.UndefinedDateTime;
			Invalidate();
			FireTimeScaleChanged();
		}

		//------------------------------------------------------------------------------
		[ListensTo("myTimeline", "LastTimeChanged")]
		public void OnLastTimeChanged(Timeline source)
		{
			// Clearing the cached last time lets ReferenceTime follow the new last bar when the
			// offset is 0 or more, so the axis moves with newly arrived data.
			myCachedContext = null;
			myCachedComputedScale = null;
			myCachedLastTime = Value.UndefinedDateTime;
			Invalidate();
			FireTimeScaleChanged();
		}

		//------------------------------------------------------------------------------
		[ListensTo("myTimeline", "FirstTimeChanged")]
		public void OnFirstTimeChanged(Timeline source)
		{
			myCachedContext = null;
			myCachedComputedScale = null;
			myCachedLastTime = Value.UndefinedDateTime;
			Invalidate();
			FireTimeScaleChanged();
		}

		//------------------------------------------------------------------------------
		internal void AddTimeZoneOffset(TimeZoneOffset tzo, VisualObjectPriority priority)
		{
			// Subscribes to offset changes; RemoveTimeZoneOffset and OnDisposed remove the
			// subscription again.
			myPriorityNodes.Add(tzo, priority);
			tzo.TimeZoneOffsetChanged += OnTimeZoneOffsetChanged;
		}

		//------------------------------------------------------------------------------
		internal void RemoveTimeZoneOffset(TimeZoneOffset tzo, VisualObjectPriority priority)
		{
			// After disposal, the offsets have already been unsubscribed and cleared, so the call
			// does nothing.
			if (myAmIDisposed) return;
			tzo.TimeZoneOffsetChanged -= OnTimeZoneOffsetChanged;
			myPriorityNodes.Remove(tzo, priority);
		}

		//------------------------------------------------------------------------------
		public void OnTimeZoneOffsetChanged(TimeZoneOffset tzo)
		{
			// Only the top-priority offset affects what is shown, so changes to other offsets are
			// ignored.
			if (tzo == myPriorityNodes.TopObject)
			{
				myCachedContext = null;
				myCachedComputedScale = null;
				Invalidate();
				FireTimeScaleChanged();
			}
		}

		//------------------------------------------------------------------------------
		public int AverageBarWidth
		{
			get {return myBarWidthInPoints;}
			set 
			{
				// The context cache is not cleared here; the new width in device units fails the
				// cache check on the next render.
				Param.Check(value >= 1);
				if (myBarWidthInPoints != value)
				{
					myBarWidthInPoints = value;
					Invalidate();
					FireTimeScaleChanged();
				}
			}
		}

		//------------------------------------------------------------------------------
		public void UpdateWithDependants() 
		{
			// Repaints the scale now, then asks each registered layer group to do the same.
			Update();

			foreach(LayerGroup group in myLayerGroups)
			{
				group.UpdateWithDependants();
			}
		}

		//------------------------------------------------------------------------------
		public void RedrawAllLayers()
		{
			// Invalidates only the layer groups; the scale itself is not invalidated.
			foreach (LayerGroup group in myLayerGroups)
			{
				group.Invalidate();
			}
		}
		
		//------------------------------------------------------------------------------
		internal void AddLayerGroup(LayerGroup g)
		{
			Param.NotNull(g);
			// Adding a group twice is rejected by the check.
			Param.Check(!myLayerGroups.Contains(g));
			
			myLayerGroups.Add(g);
		}

		//------------------------------------------------------------------------------
		internal void RemoveLayerGroup(LayerGroup g)
		{
			Param.NotNull(g);
			Param.Check(myLayerGroups.Contains(g));
			myLayerGroups.Remove(g);
		}

		//------------------------------------------------------------------------------
		private CompositeTimeline myTimeline 
		{
			// The CompositeTimeline inside the wrapper; this is the timeline that LastTime,
			// FirstTime and the selectors read.
			get {return myNonSerializedCompositeTimeline.Timeline;}
		}

		//------------------------------------------------------------------------------
		public bool IsStretched 
		{ 
			get { return myIsStretched; }
			set 
			{ 
				// Firing TimelineChanged on the composite reaches OnTimelineChanged, which clears
				// the caches, repaints and notifies listeners. In stretched mode the reference
				// time becomes the last time, and Daily data uses the month-level selectors.
				if (myIsStretched != value)
				{
					myIsStretched = value;
					myCachedContext = null;
					myTimeline.FireTimelineChanged();
				}
			}
		}

		//------------------------------------------------------------------------------
		public SelectionManager SelectionManager
		{
			get {return mySelectionManager;}
		}

		//------------------------------------------------------------------------------
		public override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			// Taking focus selects the scale, and NeedsSelectionRectangle then reports true.
			mySelectionManager.SelectedObject = this;
		}

		//------------------------------------------------------------------------------
		public override bool NeedsSelectionRectangle
		{
			get {return mySelectionManager.SelectedObject == this;}
		}

		//------------------------------------------------------------------------------
		public override bool NeedsFocusRectangle
		{
			get {return false;}
		}

		//====================================================================================
		private int GetTextSpacing(Graphics g)
		{
			// Minimum gap between labels: twice the width of "M", plus 1. For example, an "M" 8
			// units wide gives 17. ComputeScale also uses it as the margin beyond each client
			// edge.
			return (int) (g.MeasureString("M", Font).Width * 2 + 1);
		}

		#endregion

		//====================================================================================
		private class DefaultTimeline : RefCountedStatusSource, Timeline
		{
			/// <summary>
			/// Simulated timeline built from clock snapshots. Times are aligned by
			/// SimulatedTimeIterator for the current aggregation, and HasFirstTime is always true.
			/// </summary>
			private TimelineIdentityChanged theTimelineIdentityChanged;
			private TimelineChanged theTimelineChanged;
			private LastTimeChanged theLastTimeChanged;
			private FirstTimeChanged theFirstTimeChanged;
			private DateTime myTimeSnapshot;
			private DateTime myFirstTimeSnapshot;

			//------------------------------------------------------------------------------
			[NonSerialized][DalleZo.Utility.Serialization.InitFromContext("TimeSeriesProperties")]
			private TimeSeriesProperties myTimeSeriesProperties;
			//------------------------------------------------------------------------------
			public DefaultTimeline(TimeSeriesProperties timeSeriesProperties)
			{
				myTimeSeriesProperties = timeSeriesProperties;
				RecalcTimeSnapshots();
				EventBinder.Bind(this, typeof (DefaultTimeline));
			} 

			//------------------------------------------------------------------------------
			private void RecalcTimeSnapshots()
			{
				// The snapshots are fixed when created and when properties change, so LastTime and
				// FirstTime do not drift between calls. Daily data spans 360 days back; other
				// aggregations span one day.
				myTimeSnapshot = System.DateTime.Now;
				if (myTimeSeriesProperties.Aggregation == Aggregation.Daily)
				{
					myFirstTimeSnapshot = myTimeSnapshot.Subtract(System.TimeSpan.FromDays(360));
				}
				else
				{
					myFirstTimeSnapshot = myTimeSnapshot.Subtract(System.TimeSpan.FromDays(1));
				}
			}

			//------------------------------------------------------------------------------
			public DateTime LastTime
			{
				get 
				{
					return SimulatedTimeIterator.NewDefaultIteratorForAggregation(
						myTimeSnapshot, myTimeSeriesProperties.Aggregation).Time;
				}
			}

			//------------------------------------------------------------------------------
			public DateTime FirstTime
			{
				get {return SimulatedTimeIterator.NewDefaultIteratorForAggregation(
						myFirstTimeSnapshot, myTimeSeriesProperties.Aggregation).Time;}
			}

			//------------------------------------------------------------------------------
			public bool HasFirstTime 
			{
				get {return true;}
			}

			//------------------------------------------------------------------------------
			public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d)
			{
				return SimulatedTimeIterator.NewDefaultIteratorForAggregation(d, myTimeSeriesProperties.Aggregation);
			}

			//------------------------------------------------------------------------------
			public Aggregation GetAggregation()
			{
				return myTimeSeriesProperties.Aggregation;
			}

			//------------------------------------------------------------------------------
			public CanonicalSession[] GetSessions()
			{
				return SimulatedTimeIterator.GetDefaultSessions();
			}

			//------------------------------------------------------------------------------
			public object GetIdentity()
			{
				// The instance itself is its identity.
				return this;
			}

			//------------------------------------------------------------------------------
			[DalleZo.Utility.Serialization.NonSerializedEventAttribute]
			public event TimelineIdentityChanged TimelineIdentityChanged
			{
#pragma warning disable 0420
				add 
				{
					// Thread safe + optimized lock-free version //
					TimelineIdentityChanged initialValue, computedValue;
					do 
					{
						initialValue = theTimelineIdentityChanged;
						computedValue = (TimelineIdentityChanged)Delegate.Combine(initialValue, value);
					} while (initialValue != System.Threading.Interlocked.CompareExchange(
						ref theTimelineIdentityChanged, computedValue, initialValue));
				}
				remove 
				{
					// Thread safe + optimized lock-free version //
					TimelineIdentityChanged initialValue, computedValue;
					do 
					{
						initialValue = theTimelineIdentityChanged;
						computedValue = (TimelineIdentityChanged)Delegate.Remove(initialValue, value);
					} while (initialValue != System.Threading.Interlocked.CompareExchange(
						ref theTimelineIdentityChanged, computedValue, initialValue));
				}
#pragma warning restore 0420
			}

			//------------------------------------------------------------------------------
			[DalleZo.Utility.Serialization.NonSerializedEventAttribute]
			public event TimelineChanged TimelineChanged
			{
#pragma warning disable 0420
				add 
				{
					// Thread safe + optimized lock-free version //
					TimelineChanged initialValue, computedValue;
					do 
					{
						initialValue = theTimelineChanged;
						computedValue = (TimelineChanged)Delegate.Combine(initialValue, value);
					} while (initialValue != System.Threading.Interlocked.CompareExchange(
						ref theTimelineChanged, computedValue, initialValue));
				}
				remove 
				{
					// Thread safe + optimized lock-free version //
					TimelineChanged initialValue, computedValue;
					do 
					{
						initialValue = theTimelineChanged;
						computedValue = (TimelineChanged)Delegate.Remove(initialValue, value);
					} while (initialValue != System.Threading.Interlocked.CompareExchange(
						ref theTimelineChanged, computedValue, initialValue));
				}
#pragma warning restore 0420
			}

			//------------------------------------------------------------------------------
			[DalleZo.Utility.Serialization.NonSerializedEventAttribute]
			public event LastTimeChanged LastTimeChanged
			{
#pragma warning disable 0420
				add 
				{
					// Thread safe + optimized lock-free version //
					LastTimeChanged initialValue, computedValue;
					do 
					{
						initialValue = theLastTimeChanged;
						computedValue = (LastTimeChanged)Delegate.Combine(initialValue, value);
					} while (initialValue != System.Threading.Interlocked.CompareExchange(
						ref theLastTimeChanged, computedValue, initialValue));
				}
				remove 
				{
					// Thread safe + optimized lock-free version //
					LastTimeChanged initialValue, computedValue;
					do 
					{
						initialValue = theLastTimeChanged;
						computedValue = (LastTimeChanged)Delegate.Remove(initialValue, value);
					} while (initialValue != System.Threading.Interlocked.CompareExchange(
						ref theLastTimeChanged, computedValue, initialValue));
				}
#pragma warning restore 0420
			}

			//------------------------------------------------------------------------------
			[DalleZo.Utility.Serialization.NonSerializedEventAttribute]
			public event FirstTimeChanged FirstTimeChanged
			{
#pragma warning disable 0420
				add 
				{
					// Thread safe + optimized lock-free version //
					FirstTimeChanged initialValue, computedValue;
					do 
					{
						initialValue = theFirstTimeChanged;
						computedValue = (FirstTimeChanged)Delegate.Combine(initialValue, value);
					} while (initialValue != System.Threading.Interlocked.CompareExchange(
						ref theFirstTimeChanged, computedValue, initialValue));
				}
				remove 
				{
					// Thread safe + optimized lock-free version //
					FirstTimeChanged initialValue, computedValue;
					do 
					{
						initialValue = theFirstTimeChanged;
						computedValue = (FirstTimeChanged)Delegate.Remove(initialValue, value);
					} while (initialValue != System.Threading.Interlocked.CompareExchange(
						ref theFirstTimeChanged, computedValue, initialValue));
				}
#pragma warning restore 0420
			}

			//------------------------------------------------------------------------------
			protected override void dispose()
			{
				// Undoes the Bind done in the constructor.
				EventBinder.Unbind(this, typeof (DefaultTimeline));
			}

			//------------------------------------------------------------------------------
			[ListensTo("myTimeSeriesProperties", "TimeSeriesPropertiesChangedEvent")]
			public void OnTimeSeriesPropertiesChanged(TimeSeriesProperties prop)
			{
				// The snapshots are recomputed only when a listener is subscribed to the identity
				// event; otherwise the old snapshots are kept.
				if (theTimelineIdentityChanged != null) 
				{
					RecalcTimeSnapshots();
					theTimelineIdentityChanged(this);
				}
			}
		}


		#region Time scale organization

		//====================================================================================
		private interface ImportantTimeSelector
		{			
			/// <summary>
			/// One level of label selection. ShouldTimeBeDrawn receives the earlier bar first and
			/// the later bar second, and answers whether the later bar starts a new unit.
			/// GetInnerSelector returns the finer level that fills the gaps, or null at the finest
			/// level.
			/// </summary>
			bool ShouldTimeBeDrawn(DateTime prevTime, DateTime current, TimeSpan displayTimeZoneOffset);
			ImportantTimeSelector GetInnerSelector();
			string FormatTime(DateTime t, TimeSpan displayTimeZoneOffset);
			bool ShouldForceGridlines();
		}

		//====================================================================================
		private sealed class YearSelector : ImportantTimeSelector
		{
			private ImportantTimeSelector myInnerTimeSelector;

			//------------------------------------------------------------------------------
			public YearSelector(ImportantTimeSelector innerTimeSelector)
			{
				myInnerTimeSelector = innerTimeSelector;
			}

			//------------------------------------------------------------------------------
			public bool ShouldTimeBeDrawn(DateTime prevTime, DateTime current, TimeSpan displayTimeZoneOffset)
			{
				// Marks a bar whose year differs from the year of the bar before it.
				return prevTime.Year != current.Year;
			}

			//------------------------------------------------------------------------------
			public ImportantTimeSelector GetInnerSelector()
			{
				return myInnerTimeSelector;
			}

			//------------------------------------------------------------------------------
			public string FormatTime(DateTime t, TimeSpan displayTimeZoneOffset)
			{
				// Two-digit year with a leading apostrophe and zero padding. For example, a year
				// ending in 5 gives '05, and one ending in 19 gives '19.
				int year = t.Year % 100;
				if (year < 10)
				{
					return "'0" + year;	
				}
				else
				{
					return "'" + year;	
				}
			}

			//------------------------------------------------------------------------------
			public bool ShouldForceGridlines()
			{
				return true;
			}
		}

		//====================================================================================
		private sealed class MonthSelector : ImportantTimeSelector
		{
			private ImportantTimeSelector myInnerTimeSelector;
			private int myMonthModulus;
			private bool myGridlineForced;
			/// <summary>
			/// Fixed English abbreviations indexed by month minus one; they do not depend on the
			/// current culture.
			/// </summary>
			private static readonly string[] MONTH_STRINGS = 
				{"Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"};

			//------------------------------------------------------------------------------
			public MonthSelector(ImportantTimeSelector innerTimeSelector, int monthModulus, bool gridlinesForced)
			{
				myInnerTimeSelector = innerTimeSelector;
				myMonthModulus = monthModulus;
				myGridlineForced = gridlinesForced;
			}

			//------------------------------------------------------------------------------
			public bool ShouldTimeBeDrawn(DateTime prevTime, DateTime current, TimeSpan displayTimeZoneOffset)
			{
				int month = current.Month;
				// The bar must start a new month, and that month's zero-based index must be a
				// multiple of the modulus. Modulus 3 gives Jan, Apr, Jul and Oct; modulus 6 gives
				// Jan and Jul.
				return (prevTime.Year != current.Year || prevTime.Month != month) && (month - 1) % myMonthModulus == 0;
			}

			//------------------------------------------------------------------------------
			public ImportantTimeSelector GetInnerSelector()
			{
				return myInnerTimeSelector;
			}

			//------------------------------------------------------------------------------
			public string FormatTime(DateTime t, TimeSpan displayTimeZoneOffset)
			{
				return MONTH_STRINGS[t.Month - 1];
			}

			//------------------------------------------------------------------------------
			public bool ShouldForceGridlines()
			{
				return myGridlineForced;
			}
		}

		//====================================================================================
		private sealed class DaySelector : ImportantTimeSelector
		{
			private ImportantTimeSelector myInnerTimeSelector;
			private int myDayModulus;
			private bool myGridlineForced;

			//------------------------------------------------------------------------------
			public DaySelector(ImportantTimeSelector innerTimeSelector, int dayModulus, bool gridlinesForced)
			{
				myInnerTimeSelector = innerTimeSelector;
				myDayModulus = dayModulus;
				myGridlineForced = gridlinesForced;
			}

			//------------------------------------------------------------------------------
			public bool ShouldTimeBeDrawn(DateTime prevTime, DateTime current, TimeSpan displayTimeZoneOffset)
			{				
				// Only the day of the month is tested, and the earlier bar is ignored. With
				// modulus 5, days 5, 10 and so on through 30 qualify; with modulus 15, days 15 and
				// 30 qualify.
				return current.Day % myDayModulus == 0;
			}

			//------------------------------------------------------------------------------
			public ImportantTimeSelector GetInnerSelector()
			{
				return myInnerTimeSelector;
			}

			//------------------------------------------------------------------------------
			public string FormatTime(DateTime t, TimeSpan displayTimeZoneOffset)
			{
				return t.Day.ToString();
			}

			//------------------------------------------------------------------------------
			public bool ShouldForceGridlines()
			{
				return myGridlineForced;
			}
		}

		//====================================================================================
		private sealed class DayOfWeekSelector : ImportantTimeSelector
		{
			private ImportantTimeSelector myInnerSelector;
			/// <summary>
			/// Indexed by DayOfWeek, where Sunday is 0.
			/// </summary>
			private static readonly string[] DAY_NAMES = 
				{"Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat"};

			//------------------------------------------------------------------------------
			public DayOfWeekSelector(ImportantTimeSelector innerSelector)
			{
				myInnerSelector = innerSelector;
			}

			//------------------------------------------------------------------------------
			public bool ShouldTimeBeDrawn(DateTime prevTime, DateTime current, TimeSpan displayTimeZoneOffset)
			{
				// Both times are shifted into the display zone, so the date boundary falls at
				// midnight of the displayed time rather than UTC.
				prevTime = prevTime + displayTimeZoneOffset;
				current = current + displayTimeZoneOffset;
				return prevTime.Date != current.Date;
			}

			//------------------------------------------------------------------------------
			public ImportantTimeSelector GetInnerSelector()
			{
				return myInnerSelector;
			}

			//------------------------------------------------------------------------------
			public string FormatTime(DateTime t, TimeSpan displayTimeZoneOffset)
			{
				t = t + displayTimeZoneOffset;
				int day  = (int) t.DayOfWeek;
				return DAY_NAMES[day];
			}

			//------------------------------------------------------------------------------
			public bool ShouldForceGridlines()
			{
				return false;
			}
		}

		//====================================================================================
		private sealed class TickSelector : ImportantTimeSelector
		{
			private int myMinutesModule;
			private ImportantTimeSelector myInnerSelector;

			//------------------------------------------------------------------------------
			public TickSelector(int minutesMod, ImportantTimeSelector innerSelector)
			{
				myMinutesModule = minutesMod;
				myInnerSelector = innerSelector;
			}

			//------------------------------------------------------------------------------
			public bool ShouldTimeBeDrawn(DateTime prevTime, DateTime current, TimeSpan displayTimeZoneOffset)
			{				
				prevTime = prevTime + displayTimeZoneOffset;
				current = current + displayTimeZoneOffset;
				// The minute must change and be a multiple of the modulus counted from midnight.
				// With modulus 30, a tick at 09:30 following one at 09:29 qualifies, but a second
				// tick within 09:30 does not.
				bool differentMinute = (prevTime.Ticks / TimeSpan.TicksPerMinute) != 
					(current.Ticks / TimeSpan.TicksPerMinute);				
				int minuteInDay = current.Hour * 60 + current.Minute;

				return differentMinute && minuteInDay % myMinutesModule == 0;
			}

			//------------------------------------------------------------------------------
			public ImportantTimeSelector GetInnerSelector()
			{
				return myInnerSelector;
			}

			//------------------------------------------------------------------------------
			public string FormatTime(DateTime t, TimeSpan displayTimeZoneOffset)
			{
				t = t + displayTimeZoneOffset;
				int hh = t.Hour;
				int mm = t.Minute;
				if (mm < 10)
				{
					// Hours are not padded and minutes are. For example, 9 hours 5 minutes gives
					// 9:05, and 14 hours 30 minutes gives 14:30.
					return ""+hh+":0"+mm;
				}
				return ""+hh+':'+mm;
			}

			//------------------------------------------------------------------------------
			public bool ShouldForceGridlines()
			{
				return false;
			}
		}

		//====================================================================================
		private sealed class IntradayDayOfWeekSelector : ImportantTimeSelector
		{
			private ImportantTimeSelector myInnerSelector;
			private IntradayTraverser myTraverser;
			private static readonly string[] DAY_NAMES = 
				{"Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat"};

			//------------------------------------------------------------------------------
			public IntradayDayOfWeekSelector(CanonicalSession[] sessions, int minutes, 
				TimeSpan timeZoneOffset, ImportantTimeSelector innerSelector)
			{
				myTraverser = new IntradayTraverser(minutes, sessions, null, timeZoneOffset);
				myInnerSelector = innerSelector;
			}

			//------------------------------------------------------------------------------
			public bool ShouldTimeBeDrawn(DateTime prevTime, DateTime currentTime, TimeSpan displayTimeZoneOffset)
			{				
				// Only the first bar of a session qualifies, and only if it also falls on a new
				// display date.
				DateTime bos = myTraverser.GetBeginningOfSession(currentTime);
				if (bos != currentTime)
				{
					// Not interested:
					return false;
				}
				prevTime = prevTime + displayTimeZoneOffset;
				currentTime = currentTime + displayTimeZoneOffset;
				
				return prevTime.Date != currentTime.Date;
			}

			//------------------------------------------------------------------------------
			public ImportantTimeSelector GetInnerSelector()
			{
				return myInnerSelector;
			}

			//------------------------------------------------------------------------------
			public string FormatTime(DateTime t, TimeSpan displayTimeZoneOffset)
			{
				t = t + displayTimeZoneOffset;
				int day  = (int) t.DayOfWeek;
				return DAY_NAMES[day];
			}

			//------------------------------------------------------------------------------
			public bool ShouldForceGridlines()
			{
				return false;
			}
		}

		//====================================================================================
		private sealed class IntradaySelector : ImportantTimeSelector
		{
			private ImportantTimeSelector myInnerSelector;
			private IntradayTraverser myTraverser;
			private int myModuo;

			//------------------------------------------------------------------------------
			public IntradaySelector(CanonicalSession[] sessions, int minutes, 
				TimeSpan timeZoneOffset, int moduo)
			{
				myTraverser = new IntradayTraverser(minutes, sessions, null, timeZoneOffset);
				myModuo = moduo;
			}

			//------------------------------------------------------------------------------
			public void SetInnerSelector(ImportantTimeSelector selector)
			{
				// Set after construction because the chain is built from the coarsest level down
				// in SetNextIntradaySelector.
				myInnerSelector = selector;
			}

			//------------------------------------------------------------------------------
			public bool ShouldTimeBeDrawn(DateTime prevTime, DateTime current, TimeSpan displayTimeZoneOffset)
			{				
				// Counts minutes from the current bar's session start for both bars and compares
				// their buckets of size moduo. Take moduo 30 and a session starting at 9:30: a
				// previous bar at 9:55 (25) and current at 10:00 (30) give 1 > 0, so true. A
				// previous bar from an earlier session has negative minutes, so the session's
				// first bar also qualifies.
				DateTime sessionStart = myTraverser.GetBeginningOfSession(current);
				TimeSpan minutesSinceStart = current - sessionStart;
				TimeSpan minutesSincePreviousStart = prevTime - sessionStart;
				int minuteCurrent = (int) minutesSinceStart.TotalMinutes;
				int minutePreviousCurrent = (int) minutesSincePreviousStart.TotalMinutes;
				return minuteCurrent / myModuo > minutePreviousCurrent / myModuo;
			}

			//------------------------------------------------------------------------------
			public ImportantTimeSelector GetInnerSelector()
			{
				return myInnerSelector;
			}

			//------------------------------------------------------------------------------
			public string FormatTime(DateTime t, TimeSpan displayTimeZoneOffset)
			{
				t = t + displayTimeZoneOffset;
				int hh = t.Hour;
				int mm = t.Minute;
				if (mm < 10)
				{
					return ""+hh+":0"+mm;
				}
				return ""+hh+':'+mm;
			}

			//------------------------------------------------------------------------------
			public bool ShouldForceGridlines()
			{
				return false;
			}

			//------------------------------------------------------------------------------
			public int Moduo
			{
				get {return myModuo;}
			}
		}

		//------------------------------------------------------------------------------
		private void SetNextIntradaySelector(int moduo, ref IntradaySelector sel, ref IntradaySelector lastSel,
			int minutes, CanonicalSession[] sessions, TimeSpan timeZoneOffset)
		{
			// Adds a level only if moduo is a multiple of the bar length and divides the previous
			// level's moduo; sel keeps the head of the chain. With 15-minute bars, 60, 30 and 15
			// qualify, while 20, 10 and 5 do not, giving the chain 60→30→15.
			if (moduo % minutes == 0 && (lastSel == null || (lastSel.Moduo % moduo) == 0))
			{
				IntradaySelector tempSel = new IntradaySelector(sessions, minutes, timeZoneOffset, moduo);			
				if (lastSel != null)
				{
					lastSel.SetInnerSelector(tempSel);
					lastSel = tempSel;
				}
				else
				{
					lastSel = sel = tempSel;
				}					
			}
		}

		//------------------------------------------------------------------------------
		internal TimeSpan GetTimeZoneOffset(DateTime t)
		{
			// Exchange display uses the top-priority offset, local display uses the machine's zone
			// at t, and UTC or any other setting uses zero.
			switch(TimeDisplay.DefaultTimeDisplayZone)
			{
				case ETimeDisplayZone.DisplayInExchange:
					return GetHighestPriorityTimeZoneOffset(t);
				case ETimeDisplayZone.DisplayInLocal:
					return System.TimeZone.CurrentTimeZone.GetUtcOffset(t);
				case ETimeDisplayZone.DisplayInUtc:
					return new TimeSpan(0);
			}
			return new TimeSpan(0);
		}
		//------------------------------------------------------------------------------
		public TimeSpan GetHighestPriorityTimeZoneOffset(DateTime t)
		{
			// The UTC offset added in the constructor keeps at least one entry here until
			// disposal.
			TimeZoneOffset tzo = (TimeZoneOffset) (myPriorityNodes.TopObject);
			return tzo.GetOffsetFromUTC(t);
		}

		//------------------------------------------------------------------------------
		private ImportantTimeSelector GetImportantTimeSelector()
		{			
			// Builds the selector chain for the current aggregation, from coarse to fine. Tick
			// data goes from day of week down to 60, 30, 10, 5 and 1 minutes. Monthly and longer
			// aggregations use years only. Weekly or stretched daily data uses years, then months
			// by 6, 3 and 1; daily data adds days by 15, 5 and 1. Other aggregation types get
			// null.
			Aggregation aggregation = myTimeSeriesProperties.Aggregation;
			AggregationType aggregationType = aggregation.AggregationType;
			if (aggregationType == AggregationType.Tick || 
				aggregationType == AggregationType.BidsAsksAndTrades || 
				aggregationType == AggregationType.TickBar)
			{
				return new DayOfWeekSelector(
					new TickSelector(60, new TickSelector(30, 
					new TickSelector(10, new TickSelector(5, new TickSelector(1, null))))));
			}
			else if (aggregationType == AggregationType.Intraday)
			{
				int timeInterval = aggregation.IntradayMinutes;
				// The offset is taken once, at the current time, and applied to every bar.
				TimeSpan timeZoneOffset = GetHighestPriorityTimeZoneOffset(System.DateTime.Now);
				CanonicalSession[] sessions = myTimeline.GetSessions();
				// Timelines without session data fall back to the default trading sessions.
				if (sessions == null) 
				{ 
					sessions = CanonicalSession.DEFAULT_TRADING_SESSIONS; 
				}
				IntradaySelector sel=null, lastSel=null;
				SetNextIntradaySelector(60, ref sel, ref lastSel, timeInterval, sessions, timeZoneOffset);
				SetNextIntradaySelector(30, ref sel, ref lastSel, timeInterval, sessions, timeZoneOffset);
				SetNextIntradaySelector(20, ref sel, ref lastSel, timeInterval, sessions, timeZoneOffset);
				SetNextIntradaySelector(15, ref sel, ref lastSel, timeInterval, sessions, timeZoneOffset);
				SetNextIntradaySelector(10, ref sel, ref lastSel, timeInterval, sessions, timeZoneOffset);
				SetNextIntradaySelector(5, ref sel, ref lastSel, timeInterval, sessions, timeZoneOffset);
				// Runs when no standard step fits the bar length. For 7-minute bars, 7 doubles to
				// 896, the largest doubling below 1440. Halving then builds
				// 896→448→224→112→56→28→14→7, and each level divides the one above it.
				if (sel == null)
				{
					// We're in the case of a 3 or 7 minute interval:
					int startInterval = timeInterval;
					while (startInterval * 2 < 24*60)
					{
						startInterval *= 2;
					}
					for(int i = startInterval; i >= timeInterval; i = i / 2)
					{
						SetNextIntradaySelector(i, ref sel, ref lastSel, timeInterval, 
							sessions, timeZoneOffset);
					}
				}
				return new IntradayDayOfWeekSelector(sessions, timeInterval, timeZoneOffset, sel);
			}
			else if (aggregationType == AggregationType.Monthly ||
				aggregationType == AggregationType.Quarterly ||
				aggregationType == AggregationType.Semiannually ||
				aggregationType == AggregationType.Annually)
			{
				return new YearSelector(null);
			}
			else if (aggregationType == AggregationType.Weekly ||
				(aggregationType == AggregationType.Daily && myIsStretched && myTimeline.HasFirstTime))
			{
				return new YearSelector(new MonthSelector(new MonthSelector(new MonthSelector(
					null, 1, true), 3, true), 6, true));
			}
			else if (aggregationType == AggregationType.Daily)
			{
				return new YearSelector(new MonthSelector(new MonthSelector(new MonthSelector(
					new DaySelector(new DaySelector(new DaySelector(null, 
					1, false), 5, false), 15, false), 1, true), 3, true), 6, true));
			}
			return null;
		}

		//------------------------------------------------------------------------------
		public TimeScaleEntry[] ComputeScale(Graphics g, TimeScaleRenderingContext context)
		{
			// The cache is reused only for the same context object. A new context from
			// GetTimeScaleRenderingContext therefore forces a fresh computation, and a client
			// width below 1 returns an empty array without caching.
			if (myCachedComputedScale == null || // not computed OR 
				context != myContextForCachedComputedScale) // context changed
			{
				ImportantTimeSelector importance = GetImportantTimeSelector();
				int clientWidth = context.ClientSize.Width;
				if (clientWidth < 1)
				{
					return new TimeScaleEntry[0];
				}
				int textSpacing = GetTextSpacing(g);

				ArrayList entries = new ArrayList();
				if (myIsStretched && myTimeline.HasFirstTime)
				{
					// Stretched mode places bars by DateTimeToX between the first and last times.
					// Otherwise bars are laid out leftward from the right edge, starting at
					// ReferenceTime.
					ComputeScaleStretched(g, context.DateTimeToX(myTimeline.FirstTime),
						context.DateTimeToX(myTimeline.LastTime), -textSpacing, 
						clientWidth + textSpacing, myTimeline.GetSmallerOrEqualTimeIterator(
						myTimeline.LastTime), importance, context, entries);
				}
				else
				{
					// Margins of -textSpacing and width+textSpacing turn the fit test into "the
					// label lies within 0..clientWidth".
					ComputeScale(g, 0, clientWidth, -textSpacing, clientWidth+textSpacing, 
						myTimeline.GetSmallerOrEqualTimeIterator(ReferenceTime), importance, 
						context, entries);
				}
				
				myCachedComputedScale = (TimeScaleEntry[]) entries.ToArray(typeof(TimeScaleEntry));
				myContextForCachedComputedScale = context;
			}
			return myCachedComputedScale;
		}

		//------------------------------------------------------------------------------
		public TextAlign TextAlignment
		{
			get {return myAlignment;}
			set 
			{
				if (myAlignment != value)
				{
					myAlignment = value;
					myCachedContext = null;
					myCachedComputedScale = null;
					FireTimeScaleChanged();
				}
			}			
		}

		//------------------------------------------------------------------------------
		private string FormatTime(ImportantTimeSelector importance, DateTime t, 
			TimeSpan utcOffset)
		{
			// A custom formatter, when set, overrides every selector level.
			if (myTimeFormatter != null) 
			{
				return myTimeFormatter(t, utcOffset);
			}
			return importance.FormatTime(t, utcOffset);
		}

		//------------------------------------------------------------------------------
		private void ComputeScaleStretched(Graphics g, int from, int to, int leftMost, int rightMost, 
			TimeIterator it,ImportantTimeSelector importance, TimeScaleRenderingContext context, ArrayList results)
		{
			// Same right-to-left placement as ComputeScale, except that each bar's x comes from
			// DateTimeToX instead of subtracting bar widths.
			if (from >= to)
			{
				return;
			}
			int textSpacing = GetTextSpacing(g);
			int prevTextX = to, currentTextX = prevTextX;
			TimeIterator innerIterator = null;
			ImportantTimeSelector innerSelector = importance.GetInnerSelector();
			if (innerSelector != null)
			{
				innerIterator = it.MakeCopy();
			}
			// One offset, taken at the iterator's starting time, is used for the whole range.
			TimeSpan utcOffset = GetTimeZoneOffset(it.Time);

			// Walks backward one bar at a time: prevT is the later bar, which would own the label,
			// and t is the bar before it.
			do
			{
				DateTime prevT = it.Time;
				it.Decrement();
				DateTime t = it.Time;
				int barWidth = context.GetBarWidth(prevT);

				prevTextX = context.DateTimeToX(t);
				if (importance.ShouldTimeBeDrawn(t, prevT, utcOffset))
				{
					int currentLabelCenter = myAlignment == TextAlign.Right ? prevTextX : prevTextX + DrawingTweaks.GetUsefulBarWidth(barWidth) / 2;
					
					String timeString = FormatTime(importance, prevT, utcOffset);
					int textWidth = g.MeasureString(timeString, Font).ToSize().Width;
					int leftTrim = myAlignment == TextAlign.Right ? 0 : textWidth / 2;
					int rightTrim = myAlignment == TextAlign.Right ? textWidth : textWidth / 2;

					// A label is placed only if it keeps textSpacing clear of both bounds. Because
					// rightMost then shrinks to the left side of each placed label, labels placed
					// right to left cannot overlap.
					if (leftMost + textSpacing <= currentLabelCenter - leftTrim && 
						currentLabelCenter + rightTrim <= rightMost - textSpacing)
					{
						results.Add(new TimeScaleEntry(FormatTime(
							importance, prevT, utcOffset), currentLabelCenter, true));
						if (innerIterator != null)
						{
							// Fills the gap between this label and the one placed before it, to
							// its right, with the finer selector, keeping the finer labels clear
							// of this label's right side.
							ComputeScaleStretched(g, prevTextX, currentTextX, currentLabelCenter + (textWidth/2), 
								rightMost, innerIterator, innerSelector, context, results);
						}						
						currentTextX = context.DateTimeToX(prevT);
						rightMost = currentLabelCenter - (textWidth/2);
					}
					else if (importance.ShouldForceGridlines())
					{
						results.Add(new TimeScaleEntry(FormatTime(
							importance, prevT, utcOffset), currentLabelCenter, false));
					}
				}
			} while (prevTextX > from);

			// Steps back one bar. Callers pass the same inner iterator to every gap, so the next
			// gap to the left resumes from here.
			it.Increment();

			// Fills the final gap, from the range's left end up to the leftmost label placed at
			// this level.
			if (innerIterator != null)
			{
				ComputeScaleStretched(g, from, currentTextX, leftMost, rightMost, 
					innerIterator, innerSelector, context, results);
			}
		}

		//------------------------------------------------------------------------------
		private void ComputeScale(Graphics g, int from, int to, int leftMost, int rightMost, 
			TimeIterator it,ImportantTimeSelector importance, TimeScaleRenderingContext context, ArrayList results)
		{
			// Lays out bars leftward from x = to, each as wide as GetBarWidth reports, until the
			// range's left end is passed. Labels are placed at this level, and the gaps between
			// them are handed to the inner selector.
			if (from >= to)
			{
				return;
			}
			int textSpacing = GetTextSpacing(g);			
			int prevTextX = to, currentTextX = prevTextX;
			TimeIterator innerIterator = null;
			ImportantTimeSelector innerSelector = importance.GetInnerSelector();
			if (innerSelector != null)
			{
				innerIterator = it.MakeCopy();
			}
			TimeSpan utcOffset = GetTimeZoneOffset(it.Time);

			do
			{
				DateTime prevT = it.Time;
				it.Decrement();
				DateTime t = it.Time;
				int barWidth = context.GetBarWidth(prevT);
				// prevTextX becomes the left edge of prevT's bar. For example, with to = 400 and a
				// bar width of 7, it is 393.
				prevTextX -= barWidth;

				if (importance.ShouldTimeBeDrawn(t, prevT, utcOffset))
				{
					// Center alignment uses the middle of the usable part of the bar; Right
					// alignment uses the bar's left edge.
					int currentLabelCenter = myAlignment == TextAlign.Right ? prevTextX : prevTextX + DrawingTweaks.GetUsefulBarWidth(barWidth) / 2;
					
					String timeString = FormatTime(importance, prevT, 
						utcOffset);
					int textWidth = g.MeasureString(timeString, Font).ToSize().Width;
					int leftTrim = myAlignment == TextAlign.Right ? 0 : textWidth / 2;
					int rightTrim = myAlignment == TextAlign.Right ? textWidth : textWidth / 2;

					if (leftMost + textSpacing <= currentLabelCenter - leftTrim && 
						currentLabelCenter + rightTrim <= rightMost - textSpacing)
					{
						results.Add(new TimeScaleEntry(FormatTime(
							importance, prevT, utcOffset), currentLabelCenter, true));
						if (innerIterator != null)
						{
							ComputeScale(g, prevTextX, currentTextX, currentLabelCenter + (textWidth/2), 
								rightMost, innerIterator, innerSelector, context, results);
						}						
						// The next gap to the left ends at this bar's right edge.
						currentTextX = prevTextX + barWidth;
						rightMost = currentLabelCenter - (textWidth/2);
					}
					else if (importance.ShouldForceGridlines())
					{
						results.Add(new TimeScaleEntry(FormatTime(
							importance, prevT, utcOffset), currentLabelCenter, false));
					}
				}
			} while (prevTextX > from);

			// Steps back one bar, so a shared inner iterator resumes at the left end of this range
			// for the next gap.
			it.Increment();

			if (innerIterator != null)
			{
				ComputeScale(g, from, currentTextX, leftMost, rightMost, innerIterator, 
					innerSelector, context, results);
			}
		}
		#endregion


		#region Timescale Object Management

		//------------------------------------------------------------------------------
		public void AddOrnament(TimeScaleOrnament ornament, TimeScaleObject owner)
		{
			// Ignored after disposal. An ornament already present with any owner is rejected.
			if (myAmIDisposed) return;
			Param.NotNull(ornament, owner);
			foreach(OwnerAndOrnamentPair pair in myOrnaments)
			{
				Param.Check(pair.Ornament != ornament);
			}
			Param.Check(!myOrnaments.Contains(ornament));
			myOrnaments.Add(new OwnerAndOrnamentPair(ornament, owner));
			Invalidate();
		}

		//------------------------------------------------------------------------------
		public void RemoveOrnament(TimeScaleOrnament ornament, TimeScaleObject owner)
		{
			if (myAmIDisposed) return;
			Param.NotNull(ornament, owner);
			
			// Both the ornament and its owner must match. Only the first match is removed, and a
			// missing pair fails the check below.
			for(int i = 0; i < myOrnaments.Count; ++i)
			{
				OwnerAndOrnamentPair pair = (OwnerAndOrnamentPair) myOrnaments[i];
				if (pair.Ornament == ornament && pair.Owner == owner)
				{
					myOrnaments.RemoveAt(i);
					Invalidate();
					return;
				}
			}
			Param.Check(false, "Matching time scale ornament not found");
		}

		//------------------------------------------------------------------------------
		[DalleZo.Utility.Serialization.NonSerializedEventAttribute]
		public event TimeScaleObjectsChanged TimeScaleObjectAdded
		{
#pragma warning disable 0420
			add 
			{
				// Thread safe + optimized lock-free version //
				TimeScaleObjectsChanged initialValue, computedValue;
				do 
				{
					initialValue = myTimeScaleObjectAdded;
					computedValue = (TimeScaleObjectsChanged)Delegate.Combine(initialValue, value);
				} while (initialValue != System.Threading.Interlocked.CompareExchange(
					ref myTimeScaleObjectAdded, computedValue, initialValue));
			}
			remove 
			{
				// Thread safe + optimized lock-free version //
				TimeScaleObjectsChanged initialValue, computedValue;
				do 
				{
					initialValue = myTimeScaleObjectAdded;
					computedValue = (TimeScaleObjectsChanged)Delegate.Remove(initialValue, value);
				} while (initialValue != System.Threading.Interlocked.CompareExchange(
					ref myTimeScaleObjectAdded, computedValue, initialValue));
			}
#pragma warning restore 0420
		}

		//------------------------------------------------------------------------------
		[DalleZo.Utility.Serialization.NonSerializedEventAttribute]
		public event TimeScaleObjectsChanged TimeScaleObjectRemoved
		{
#pragma warning disable 0420
			add 
			{
				// Thread safe + optimized lock-free version //
				TimeScaleObjectsChanged initialValue, computedValue;
				do 
				{
					initialValue = myTimeScaleObjectRemoved;
					computedValue = (TimeScaleObjectsChanged)Delegate.Combine(initialValue, value);
				} while (initialValue != System.Threading.Interlocked.CompareExchange(
					ref myTimeScaleObjectRemoved, computedValue, initialValue));
			}
			remove 
			{
				// Thread safe + optimized lock-free version //
				TimeScaleObjectsChanged initialValue, computedValue;
				do 
				{
					initialValue = myTimeScaleObjectRemoved;
					computedValue = (TimeScaleObjectsChanged)Delegate.Remove(initialValue, value);
				} while (initialValue != System.Threading.Interlocked.CompareExchange(
					ref myTimeScaleObjectRemoved, computedValue, initialValue));
			}
#pragma warning restore 0420
		}

		//------------------------------------------------------------------------------
		public void AddTimeScaleObject(TimeScaleObject timeScaleObject)
		{
			// Appending puts the new object on top of the z-order.
			InsertTimeScaleObject(timeScaleObject, myTimeScaleObjects.Count);
		}

		//------------------------------------------------------------------------------
		public void InsertTimeScaleObject(TimeScaleObject timeScaleObject, int index) 
		{
			// Duplicates are rejected, and the index must lie within 0..Count. The object is
			// connected after insertion, then the added event and TimeScaleChanged fire in that
			// order.
			Param.Check(!myTimeScaleObjects.Contains(timeScaleObject));
			
			myTimeScaleObjects.Insert(index, timeScaleObject);
			timeScaleObject.OnConnected(this);

			if (myTimeScaleObjectAdded != null)
			{
				myTimeScaleObjectAdded(this, timeScaleObject);
			}

			FireTimeScaleChanged();			
		}

		//------------------------------------------------------------------------------
		public void RemoveTimeScaleObject(TimeScaleObject timeScaleObject) 
		{			
			Param.NotNull(timeScaleObject);
			Param.Check(myTimeScaleObjects.Contains(timeScaleObject)); 

			// The selection is cleared first, so the selection manager is not left holding a
			// removed object. OnDisconnected runs before the object leaves the list.
			if (SelectionManager != null && SelectionManager.SelectedObject == timeScaleObject)
			{
				SelectionManager.SelectedObject = null;
			}
			timeScaleObject.OnDisconnected();
			myTimeScaleObjects.Remove(timeScaleObject);

			if (myTimeScaleObjectRemoved != null)
			{
				myTimeScaleObjectRemoved(this, timeScaleObject);
			}

			FireTimeScaleChanged();			
		}

		//------------------------------------------------------------------------------
		public void BringToTop(TimeScaleObject obj)
		{
			Param.Check(myTimeScaleObjects.Contains(obj));

			// Moving the object to the end of the list makes it the topmost. Every layer group in
			// the chart context is then told its data changed.
			myTimeScaleObjects.Remove(obj);
			myTimeScaleObjects.Add(obj);

			foreach(LayerGroup group in ChartContext.LayerGroups)
			{
				group.OnDataChanged();
			}

			Invalidate();
		}

		//------------------------------------------------------------------------------
		public int GetObjectZOrderHeight(TimeScaleObject obj)
		{
			Param.NotNull(obj);
			Param.Check(myTimeScaleObjects.Contains(obj));

			// The height is the object's index in the list, where 0 is the bottom.
			return myTimeScaleObjects.IndexOf(obj);
		}
		
		//------------------------------------------------------------------------------
		public void SetObjectZOrderHeight(TimeScaleObject obj, int height)
		{
			Param.NotNull(obj);
			Param.Check(myTimeScaleObjects.Contains(obj));
			Param.Check(height >= 0);

			// The height is an index in the list after removal. With three objects, moving the
			// first to height 2 puts it at the end; any height above the remaining count makes
			// Insert throw.
			myTimeScaleObjects.Remove(obj);
			myTimeScaleObjects.Insert(height, obj);

			foreach(LayerGroup group in ChartContext.LayerGroups)
			{
				group.OnDataChanged();
			}

			Invalidate();
		}
		
		//------------------------------------------------------------------------------
		public IList TimeScaleObjects
		{
			get 
			{
				// The live list is returned; changes made through it skip the connect calls and
				// events of the methods above.
				return myTimeScaleObjects;
			}
		}

		#endregion

		//------------------------------------------------------------------------------
		public void GetDomSubObjects(DomObjectCollection collection)
		{
			// Objects are listed under names numbered by their z-order index.
			for(int i = 0; i < myTimeScaleObjects.Count; ++i)
			{
				TimeScaleObject tso = (TimeScaleObject) myTimeScaleObjects[i];
				collection.Add("Time Scale Object #" + i, tso);
			}
		}

		//------------------------------------------------------------------------------
		private class NonSerializedCompositeTimeline : ISerializable
		{
			//------------------------------------------------------------------------------
			private readonly CompositeTimeline myTimeline;

			//------------------------------------------------------------------------------
			public NonSerializedCompositeTimeline()
			{
				myTimeline = new CompositeTimeline();
			}

			//------------------------------------------------------------------------------
			public NonSerializedCompositeTimeline(SerializationInfo info, StreamingContext context)
			{
				myTimeline = new CompositeTimeline();
			}

			//------------------------------------------------------------------------------
			public virtual void GetObjectData(SerializationInfo info, StreamingContext context) 
			{
				// Actually nothing to do here . . .				
			}
			
			//------------------------------------------------------------------------------
			public CompositeTimeline Timeline
			{
				get {return myTimeline;}
			}
		}
	}
}
