/*
 * Holds a chart's display settings (colors, fonts, grid pen, background painter, object toggles
 * and option values), raises Changed when a setter alters one, and converts them to and from a
 * versioned "ChartColors" XML element. The XML constructor reads child elements in a fixed
 * sequence, using the stored version to skip elements that only older formats wrote and to fill
 * defaults for elements those formats lacked. Save always writes the newest version with every
 * element in the same sequence, so a new setting must be added to both methods at matching
 * positions. Subscriber lists are swapped lock-free with compare-exchange, and FireChanged invokes
 * them from the setters. Dispose frees the two fonts and the grid pen that the instance creates
 * and owns.
 */
namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Implements IDisposable because each instance creates its own GDI+ Font and Pen objects,
	/// which Font, DataViewFont and SetGridPen replace and Dispose frees.
	/// </summary>
	public class ChartColors : System.IDisposable, DalleZo.Avalanche.Utility.Saveable
	{
	// Fields

		public const int DefaultSelectionRectanglesWidth = 3;
		public const int MinimalSelectionRectanglesWidth = 1;

		/// <summary>
		/// Each constant is the format version in which an element was added or changed, and the
		/// XML constructor tests the stored version against it. Some share a value: 6 covers both
		/// the one-off bool and crosshairs, and 14 covers both line width and the additional plot
		/// settings.
		/// </summary>
		const int DataViewFontVersion = 2;
		const int HeadersVersion = 3;
		const int GridLinesVersion = 4;
		const int SelectionRectanglesWidthVersion = 5;
		const int OptionalAlternateTradingPeriodsVersion = 6;
		const int CrosshairsColorVersion = 6;
		const int AlternateTradingPeriodsVersion = 7;
		const int BarOverridesVersion = 8;
		const int AnnotationObjectTogglesVersion = 10;
		const int AutoAssignAlternateColorsVersion = 11;
		const int PlotLineColorsOnlyVersion = 12;
		const int PlotStyleConstantDeltaVersion = 13;
		const int LineWidthVersion = 14;
		const int PlotStyleAdditionalSettingsVersion = 14;
		const int UserEnteredObjectOrnamentTogglesVersion = 16;
		const int UserEnteredObjectOrnamentTypeVersion = 17;
		const int DefaultAddOptionVersion = 18;
		const int ShowingTabsVersion = 19;
		/// <summary>
		/// Highest version the reader accepts and the one Save stamps; raise it whenever Save gains
		/// an element, and guard the new read with it.
		/// </summary>
		const int LastKnownVersion = 19;

		/// <summary>
		/// Delegate list behind the Changed event, replaced by the event accessors and invoked by
		/// FireChanged.
		/// </summary>
		DalleZo.Utility.VoidFunction me;
		/// <summary>
		/// The parameterless constructor leaves this at the enum's zero value, while the XML
		/// constructor always assigns it.
		/// </summary>
		private DefaultAddOption myDefaultAddOption;

		public System.Drawing.Color Background
		{
			get
			{
				return myBackgroundColor;
			}
			set
			{
				// System.Drawing.Color equality also compares name and known-color state, so
				// setting an ARGB-built white over Color.White still counts as a change and fires.
				if (myBackgroundColor != value)
				{
					myBackgroundColor = value;
					FireChanged();
				}
			}
		}

		/// <summary>
		/// These initializers are the defaults for a new instance; the XML constructor keeps some
		/// of them when an older file lacks the element, for example grid-lines index 3 before
		/// version 4 and empty toggles before version 10.
		/// </summary>
		System.Drawing.Color myBackgroundColor = System.Drawing.Color.White;
		System.Drawing.Color myForegroundColor = System.Drawing.Color.Black;
		BackgroundPainter myBackgroundPainter = new ColorBackgroundPainter();
		/// <summary>
		/// Static helper because a field initializer cannot call an instance method.
		/// </summary>
		System.Drawing.Pen myGridPen = CreateDefaultPen();
		System.Drawing.Color mySelectedObjectHighlight = System.Drawing.Color.FromArgb(193, 210, 238);
		System.Drawing.Color mySelectedPanelHighlight = System.Drawing.Color.FromArgb(140, 162, 223);
		System.Drawing.Color myComponentDividerColor = System.Drawing.Color.DarkGray;
		/// <summary>
		/// Eighteen colors handed out in order. They are paired by index with
		/// myAutoAssignAlternateColors, so both arrays must stay the same length.
		/// </summary>
		System.Drawing.Color[] myAutoAssignColors = new System.Drawing.Color[] {
			System.Drawing.Color.Black,
			System.Drawing.Color.DarkBlue,
			System.Drawing.Color.DarkRed,
			System.Drawing.Color.DarkGreen,
			System.Drawing.Color.DarkMagenta,
			System.Drawing.Color.DarkSlateBlue,
			System.Drawing.Color.DarkViolet,
			System.Drawing.Color.DarkTurquoise,
			System.Drawing.Color.DarkOliveGreen,
			System.Drawing.Color.DarkOrchid,
			System.Drawing.Color.DarkOrange,
			System.Drawing.Color.DarkCyan,
			System.Drawing.Color.DarkGoldenrod,
			System.Drawing.Color.DarkGray,
			System.Drawing.Color.DarkKhaki,
			System.Drawing.Color.DarkSalmon,
			System.Drawing.Color.DarkSeaGreen,
			System.Drawing.Color.DarkSlateGray
		};
		System.Drawing.Color[] myAutoAssignAlternateColors = new System.Drawing.Color[] {
			System.Drawing.Color.Black,
			System.Drawing.Color.DarkBlue,
			System.Drawing.Color.DarkRed,
			System.Drawing.Color.DarkGreen,
			System.Drawing.Color.DarkMagenta,
			System.Drawing.Color.DarkSlateBlue,
			System.Drawing.Color.DarkViolet,
			System.Drawing.Color.DarkTurquoise,
			System.Drawing.Color.DarkOliveGreen,
			System.Drawing.Color.DarkOrchid,
			System.Drawing.Color.DarkOrange,
			System.Drawing.Color.DarkCyan,
			System.Drawing.Color.DarkGoldenrod,
			System.Drawing.Color.DarkGray,
			System.Drawing.Color.DarkKhaki,
			System.Drawing.Color.DarkSalmon,
			System.Drawing.Color.DarkSeaGreen,
			System.Drawing.Color.DarkSlateGray
		};

		System.Drawing.Font myFont = new System.Drawing.Font("Tahoma", 8.25f);
		System.Drawing.Font myDataViewFont = new System.Drawing.Font("Tahoma", 8.25f);
		bool myShowingHeaders = true;
		bool myShowingTabs = true;
		/// <summary>
		/// Index into DrawGridLinesOptions, which the DrawGridLinesOptions property maps to and
		/// from an option object.
		/// </summary>
		int myDrawGridLinesOptionsIndex = 3;
		System.Drawing.Color myAlternateTradingPeriodsColor = System.Drawing.Color.GhostWhite;
		System.Drawing.Color myCrosshairsColor = System.Drawing.Color.Black;
		int mySelectionRectanglesWidth = DefaultSelectionRectanglesWidth;
		ObjectTypeToggles myAnnotationObjectTypeToggles = new ObjectTypeToggles();

		OrnamentType myUserEnteredObjectOrnamentType = OrnamentType.Value;
		OrnamentType myNonUserEnteredObjectOrnamentType = OrnamentType.Value;
	// Methods

		public ChartColors()
		{
			// Goes through the setter, but Changed has no subscribers yet, so only the field is
			// set.
			ShowingTabs = true;
		}
		
		/// <summary>
		/// The reader must be positioned on a ChartColors element, and the calls below read its
		/// children one after another, so their order has to match Save exactly.
		/// </summary>
		public ChartColors(System.Xml.XmlReader reader, DalleZo.Avalanche.Utility.IdToObjectMap sharedObjects)
		{
			using (DalleZo.Utility.XmlReadBlock block = new DalleZo.Utility.XmlReadBlock(reader, "ChartColors"))
			{
				int version = int.Parse(block.GetAttribute("Version"));
				// Rejects versions below 1 or above LastKnownVersion, such as a file written in a
				// newer format 20.
				DalleZo.Utility.Param.Check(1 <= version && version <= LastKnownVersion);
				myBackgroundColor = DalleZo.Utility.XmlUtils.ReadColorElement(reader, "BackgroundColor");
				myForegroundColor = DalleZo.Utility.XmlUtils.ReadColorElement(reader, "ForegroundColor");

				using (DalleZo.Utility.XmlReadBlock backgroundPainterBlock = new DalleZo.Utility.XmlReadBlock(reader, "BackgroundPainter"))
				{
					string type = backgroundPainterBlock.GetAttribute("type");
					// Save stores the painter's assembly-qualified type name. The type must derive
					// from BackgroundPainter and have an (XmlReader, IdToObjectMap) constructor,
					// which reads the painter's own content from the same reader.
					System.Type classType = System.Type.GetType(type);
					DalleZo.Utility.Param.Check(classType != null && typeof(BackgroundPainter).IsAssignableFrom(classType));
					System.Reflection.ConstructorInfo constructorInformation = classType.GetConstructor(new System.Type[] { typeof(System.Xml.XmlReader), typeof(DalleZo.Avalanche.Utility.IdToObjectMap) });
					myBackgroundPainter = (BackgroundPainter) constructorInformation.Invoke(new object[] { reader, sharedObjects });
				}

				myGridPen = DalleZo.Utility.XmlUtils.ReadPenElement(reader, "Pen");
				// Files before version 4 have no GridLines element, so the initializer value 3
				// remains.
				if (version >= GridLinesVersion)
					myDrawGridLinesOptionsIndex = DalleZo.Utility.XmlUtils.ReadIntElement(reader, "GridLines");
				mySelectedObjectHighlight = DalleZo.Utility.XmlUtils.ReadColorElement(reader, "SelectedObjectHighlightColor");
				mySelectedPanelHighlight = DalleZo.Utility.XmlUtils.ReadColorElement(reader, "SelectedPaneHighlightColor");
				myComponentDividerColor = DalleZo.Utility.XmlUtils.ReadColorElement(reader, "ComponentDividerColor");
				using (DalleZo.Utility.XmlReadBlock autoAssignColors = new DalleZo.Utility.XmlReadBlock(reader, "AutoAssignColors"))
				{
					System.Collections.ArrayList colors = new System.Collections.ArrayList();
					// Collects consecutive Color children until a differently named node appears;
					// an empty block yields a zero-length array.
					while (reader.Name == "Color")
					{
						System.Drawing.Color autoAssignColor = DalleZo.Utility.XmlUtils.ReadColorElement(reader, "Color");
						colors.Add(autoAssignColor);
					}
					myAutoAssignColors = (System.Drawing.Color[]) colors.ToArray(typeof(System.Drawing.Color));
				}

				myFont = DalleZo.Utility.XmlUtils.ReadFontElement(reader, "Font");
				// Before version 2 the element is read only if it happens to be present; otherwise
				// the data-view font is a regular-style copy of the main font.
				if (version >= DataViewFontVersion || reader.IsStartElement("DataViewFont"))
					myDataViewFont = DalleZo.Utility.XmlUtils.ReadFontElement(reader, "DataViewFont");
				else
					myDataViewFont = new System.Drawing.Font(myFont, System.Drawing.FontStyle.Regular);

				if (version >= HeadersVersion)
					myShowingHeaders = DalleZo.Utility.XmlUtils.ReadBoolElement(reader, "ShowingHeaders");
				else
					myShowingHeaders = true;

				if (version >= SelectionRectanglesWidthVersion)
					mySelectionRectanglesWidth = DalleZo.Utility.XmlUtils.ReadIntElement(reader, "SelectionRectanglesWidth");
				else
					mySelectionRectanglesWidth = DefaultSelectionRectanglesWidth;

				// Only version 6 wrote this bool. It is read and discarded so the following
				// elements line up.
				if (version == OptionalAlternateTradingPeriodsVersion)
					DalleZo.Utility.XmlUtils.ReadBoolElement(reader, "ColorAlternateTradingPeriods");

				// Older files had no crosshairs color, so the foreground color stands in.
				if (version >= CrosshairsColorVersion)
					myCrosshairsColor = DalleZo.Utility.XmlUtils.ReadColorElement(reader, "CrosshairsColor");
				else
					myCrosshairsColor = myForegroundColor;

				// Older files had no separate color, so alternate periods take the background
				// color.
				if (version >= AlternateTradingPeriodsVersion)
					myAlternateTradingPeriodsColor = DalleZo.Utility.XmlUtils.ReadColorElement(reader, "AlternateTradingPeriodsColor");
				else
					myAlternateTradingPeriodsColor = myBackgroundColor;

				// Only version 8 wrote these three elements, and all are read and dropped.
				if (version == BarOverridesVersion)
				{
					DalleZo.Utility.XmlUtils.ReadColorElement(reader, "LastBarUpColor");
					DalleZo.Utility.XmlUtils.ReadColorElement(reader, "LastBarDownColor");
					DalleZo.Utility.XmlUtils.ReadBoolElement(reader, "ColorLastBarUpDown");
				}

				if (version >= AnnotationObjectTogglesVersion)
					myAnnotationObjectTypeToggles = DalleZo.Avalanche.Charts.ObjectTypeToggles.Read(reader);

				if (version >= AutoAssignAlternateColorsVersion)
				{
					using (DalleZo.Utility.XmlReadBlock autoAssignAlternateColors = new DalleZo.Utility.XmlReadBlock(reader, "AutoAssignAlternateColors"))
					{
						System.Collections.ArrayList colors = new System.Collections.ArrayList();
						while (reader.Name == "Color")
						{
							System.Drawing.Color autoAssignColor = DalleZo.Utility.XmlUtils.ReadColorElement(reader, "Color");
							colors.Add(autoAssignColor);
						}
						myAutoAssignAlternateColors = (System.Drawing.Color[]) colors.ToArray(typeof(System.Drawing.Color));
					}
				}
				else
				{
					// Before version 11 the alternate palette is an element-by-element copy of the
					// main one, a separate array with equal content, so index pairing still holds.
					myAutoAssignAlternateColors = new System.Drawing.Color[myAutoAssignColors.Length];
					for (int index = 0; index < myAutoAssignColors.Length; index++)
						myAutoAssignAlternateColors[index] = myAutoAssignColors[index];
				}
				// Versions 12 and 13 wrote these four plot elements, which are read and discarded.
				if (PlotLineColorsOnlyVersion <= version && version < LineWidthVersion)
				{
					DalleZo.Utility.XmlUtils.ReadFloatElement(reader, "PlotLineWidth");
					DalleZo.Utility.XmlUtils.ReadIntElement(reader, "HighAndLowBasedPlotStyleTraditional");
					DalleZo.Utility.XmlUtils.ReadColorElement(reader, "MarketConditionsPlotStyleUpColor");
					DalleZo.Utility.XmlUtils.ReadColorElement(reader, "MarketConditionsPlotStyleDnColor");
				}
				// The range 13 to below 14 covers version 13 only, whose NumberOfBars value is
				// discarded.
				if (PlotStyleConstantDeltaVersion <= version && version < PlotStyleAdditionalSettingsVersion)
					DalleZo.Utility.XmlUtils.ReadIntElement(reader, "NumberOfBars");
				// Only version 14 wrote these settings; the returned object is not kept.
				if (PlotStyleAdditionalSettingsVersion == version)
					PlotStyleAdditionalSettings.Read(reader);

				// Version 16 stored bools: true maps to Value and false to NonNull. From 17 the
				// enum is stored as an int, and versions below 16 default both to Value.
				if (version == UserEnteredObjectOrnamentTogglesVersion)
				{
					UserEnteredObjectOrnamentType = DalleZo.Utility.XmlUtils.ReadBoolElement(reader, "ShowUserEnteredObjectOrnaments") ? OrnamentType.Value : OrnamentType.NonNull;
					NonUserEnteredObjectOrnamentType = DalleZo.Utility.XmlUtils.ReadBoolElement(reader, "ShowNonUserEnteredObjectOrnaments") ? OrnamentType.Value : OrnamentType.NonNull;
				}
				else if (version >= UserEnteredObjectOrnamentTypeVersion)
				{
					UserEnteredObjectOrnamentType = (OrnamentType) DalleZo.Utility.XmlUtils.ReadIntElement(reader, "UserEnteredObjectOrnamentType");
					NonUserEnteredObjectOrnamentType = (OrnamentType) DalleZo.Utility.XmlUtils.ReadIntElement(reader, "NonUserEnteredObjectOrnamentType");
				}
				else
				{
					UserEnteredObjectOrnamentType = OrnamentType.Value;
					NonUserEnteredObjectOrnamentType = OrnamentType.Value;
				}

				// Files before version 18 default to adding a new pane.
				if (version >= DefaultAddOptionVersion)
				{
					DefaultAddOption = (DefaultAddOption) DalleZo.Utility.XmlUtils.ReadIntElement(reader, "DefaultAddOption");
				}
				else
				{
					DefaultAddOption = DalleZo.Avalanche.Charts.DefaultAddOption.addNewPane;
				}

				if (version >= ShowingTabsVersion)
					myShowingTabs = DalleZo.Utility.XmlUtils.ReadBoolElement(reader, "ShowingTabs");
				else
					myShowingTabs = true;
			}
		}

		/// <summary>
		/// Writes every element unconditionally under LastKnownVersion. Painter and toggles
		/// serialize themselves, and only they receive sharedObjects and pathManager.
		/// </summary>
		public void Save(System.Xml.XmlWriter writer, DalleZo.Avalanche.Utility.ObjectToIdMap sharedObjects, DalleZo.Utility.Undo.ObjectPathManager pathManager)
		{
			using (DalleZo.Utility.XmlWriteBlock block = new DalleZo.Utility.XmlWriteBlock(writer, "ChartColors"))
			{
				writer.WriteAttributeString("Version", LastKnownVersion.ToString());
				DalleZo.Utility.XmlUtils.WriteColorElement(writer, "BackgroundColor", myBackgroundColor);
				DalleZo.Utility.XmlUtils.WriteColorElement(writer, "ForegroundColor", myForegroundColor);
				using (DalleZo.Utility.XmlWriteBlock backgroundPainterBlock = new DalleZo.Utility.XmlWriteBlock(writer, "BackgroundPainter"))
				{
					// The assembly-qualified name lets Type.GetType in the XML constructor resolve
					// the painter class.
					writer.WriteAttributeString("type", myBackgroundPainter.GetType().AssemblyQualifiedName);
					myBackgroundPainter.Save(writer, sharedObjects, pathManager);
				}

				DalleZo.Utility.XmlUtils.WritePenElement(writer, "Pen", myGridPen);
				DalleZo.Utility.XmlUtils.WriteIntElement(writer, "GridLines", myDrawGridLinesOptionsIndex);
				DalleZo.Utility.XmlUtils.WriteColorElement(writer, "SelectedObjectHighlightColor", mySelectedObjectHighlight);
				DalleZo.Utility.XmlUtils.WriteColorElement(writer, "SelectedPaneHighlightColor", mySelectedPanelHighlight);
				DalleZo.Utility.XmlUtils.WriteColorElement(writer, "ComponentDividerColor", myComponentDividerColor);
				using (DalleZo.Utility.XmlWriteBlock autoAssignColors = new DalleZo.Utility.XmlWriteBlock(writer, "AutoAssignColors"))
				{
					foreach (System.Drawing.Color autoAssignColor in myAutoAssignColors)
						DalleZo.Utility.XmlUtils.WriteColorElement(writer, "Color", autoAssignColor);
				}

				DalleZo.Utility.XmlUtils.WriteFontElement(writer, "Font", myFont);
				DalleZo.Utility.XmlUtils.WriteFontElement(writer, "DataViewFont", myDataViewFont);
				DalleZo.Utility.XmlUtils.WriteBoolElement(writer, "ShowingHeaders", myShowingHeaders);
				DalleZo.Utility.XmlUtils.WriteIntElement(writer, "SelectionRectanglesWidth", mySelectionRectanglesWidth);
				DalleZo.Utility.XmlUtils.WriteColorElement(writer, "CrosshairsColor", myCrosshairsColor);
				DalleZo.Utility.XmlUtils.WriteColorElement(writer, "AlternateTradingPeriodsColor", myAlternateTradingPeriodsColor);

				myAnnotationObjectTypeToggles.Save(writer, sharedObjects, pathManager);
				using (DalleZo.Utility.XmlWriteBlock autoAssignAlternateColors  = new DalleZo.Utility.XmlWriteBlock(writer, "AutoAssignAlternateColors"))
				{
					foreach (System.Drawing.Color autoAssignColor in myAutoAssignAlternateColors)
						DalleZo.Utility.XmlUtils.WriteColorElement(writer, "Color", autoAssignColor);
				}
				// Enums are written as ints, and the reader casts them back for versions 17 and
				// up.
				DalleZo.Utility.XmlUtils.WriteIntElement(writer, "UserEnteredObjectOrnamentType", (int) UserEnteredObjectOrnamentType);
				DalleZo.Utility.XmlUtils.WriteIntElement(writer, "NonUserEnteredObjectOrnamentType", (int) NonUserEnteredObjectOrnamentType);
				DalleZo.Utility.XmlUtils.WriteIntElement(writer, "DefaultAddOption", (int) this.DefaultAddOption);
				DalleZo.Utility.XmlUtils.WriteBoolElement(writer, "ShowingTabs", myShowingTabs);
			}
		}

		public System.Drawing.Color Foreground
		{
			get
			{
				return myForegroundColor;
			}
			set
			{
				if (myForegroundColor != value)
				{
					myForegroundColor = value;
					FireChanged();
				}
			}
		}

		public BackgroundPainter BackgroundPainter
		{
			get
			{
				return myBackgroundPainter;
			}
			set
			{
				// The change test uses the current painter's own Equals, so what counts as equal
				// depends on the painter class.
				if (!myBackgroundPainter.Equals(value))
				{
					myBackgroundPainter = value;
					FireChanged();
				}
			}
		}

		/// <summary>
		/// Read-only; callers should fetch it again after SetGridPen, because that call disposes
		/// the previous pen.
		/// </summary>
		public System.Drawing.Pen GridPen
		{
			get
			{
				return myGridPen;
			}
		}

		/// <summary>
		/// Replaces the pen with a 1-pixel pen of the given color and dash style. Unlike the
		/// property setters, it does not raise Changed.
		/// </summary>
		public void SetGridPen(System.Drawing.Color gridColor, System.Drawing.Drawing2D.DashStyle gridStyle)
		{
			if (myGridPen != null)
				myGridPen.Dispose();
			myGridPen = new System.Drawing.Pen(gridColor, 1);
			myGridPen.DashStyle = gridStyle;
		}

		static System.Drawing.Pen CreateDefaultPen()
		{
			return new System.Drawing.Pen(System.Drawing.Color.LightGray) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot };
		}

		public System.Drawing.Color SelectedObjectHighlight
		{
			get
			{
				return mySelectedObjectHighlight;
			}
			set
			{
				if (mySelectedObjectHighlight != value)
				{
					mySelectedObjectHighlight = value;
					FireChanged();
				}
			}
		}

		public System.Drawing.Color SelectedPanelHighlight
		{
			get
			{
				return mySelectedPanelHighlight;
			}
			set
			{
				if (mySelectedPanelHighlight != value)
				{
					mySelectedPanelHighlight = value;
					FireChanged();
				}
			}
		}

		public System.Drawing.Color ComponentDividerColor
		{
			get
			{
				return myComponentDividerColor;
			}
			set
			{
				if (myComponentDividerColor != value)
				{
					myComponentDividerColor = value;
					FireChanged();
				}
			}
		}

		/// <summary>
		/// Walks the auto-assign colors in order and returns the first one whose ARGB matches no
		/// used color, paired with the alternate at the same index. For example, with used {Black,
		/// DarkBlue} and default palettes the result is {DarkRed, DarkRed}. If every color is taken
		/// or the palette is empty, it returns {Red, Navy}. ARGB comparison makes named and
		/// ARGB-built colors of equal value count as the same.
		/// </summary>
		public System.Drawing.Color[] GetGoodColorWithAlternate(System.Drawing.Color[] usedColors)
		{
			for (int index = 0; index < myAutoAssignColors.Length; index++)
			{
				System.Drawing.Color col = myAutoAssignColors[index];
				bool found = true;
				foreach (System.Drawing.Color used in usedColors)
				{
					if (col.ToArgb() == used.ToArgb())
					{
						found = false;
						break;
					}
				}
				if (found)
					return new System.Drawing.Color[]
					{
						col,
						myAutoAssignAlternateColors[index]
					};
			}
			return new System.Drawing.Color[]
			{
				System.Drawing.Color.Red,
				System.Drawing.Color.Navy
			};
		}

		/// <summary>
		/// Stores the caller's array reference as is and does not raise Changed. Keep the length
		/// equal to AutoAssignAlternateColors, or GetGoodColorWithAlternate can index past its end.
		/// </summary>
		public System.Drawing.Color[] AutoAssignColors
		{
			get
			{
				return myAutoAssignColors;
			}
			set
			{
				myAutoAssignColors = value;
			}
		}

		public System.Drawing.Color[] AutoAssignAlternateColors
		{
			get
			{
				return myAutoAssignAlternateColors;
			}
			set
			{
				myAutoAssignAlternateColors = value;
			}
		}

		/// <summary>
		/// Both accessors use optimistic retry: build a new list from the snapshot, and install it
		/// only if me still equals that snapshot. Otherwise retry with the value CompareExchange
		/// returned, so concurrent subscriptions are not lost.
		/// </summary>
		[DalleZo.Utility.Serialization.NonSerializedEventAttribute()]
		public event DalleZo.Utility.VoidFunction Changed
		{
			add
			{
				DalleZo.Utility.VoidFunction invocationList = me;
				DalleZo.Utility.VoidFunction compareList;
				do
				{
					compareList = invocationList;
					DalleZo.Utility.VoidFunction newList = (DalleZo.Utility.VoidFunction) System.Delegate.Combine(compareList, value);
					invocationList = System.Threading.Interlocked.CompareExchange<DalleZo.Utility.VoidFunction>(ref me, newList, compareList);
				}
				while (invocationList != compareList);
			}
			remove
			{
				DalleZo.Utility.VoidFunction invocationList = me;
				DalleZo.Utility.VoidFunction compareList;
				do
				{
					compareList = invocationList;
					DalleZo.Utility.VoidFunction newList = (DalleZo.Utility.VoidFunction) System.Delegate.Remove(compareList, value);
					invocationList = System.Threading.Interlocked.CompareExchange<DalleZo.Utility.VoidFunction>(ref me, newList, compareList);
				}
				while (invocationList != compareList);
			}
		}

		/// <summary>
		/// Disposes the current font and stores a new Font built from the value's name, size and
		/// style, so the caller keeps ownership of the passed font. Changed fires even if nothing
		/// differs.
		/// </summary>
		public System.Drawing.Font Font
		{
			get
			{
				return myFont;
			}
			set
			{
				if (myFont != null)
					myFont.Dispose();
				myFont = new System.Drawing.Font(value.Name, value.Size, value.Style);
				FireChanged();
			}
		}

		public System.Drawing.Font DataViewFont
		{
			get
			{
				return myDataViewFont;
			}
			set
			{
				if (myDataViewFont != null)
					myDataViewFont.Dispose();
				myDataViewFont = new System.Drawing.Font(value.Name, value.Size, value.Style);
				FireChanged();
			}
		}

		/// <summary>
		/// Raises Changed on every assignment, including an unchanged value; ShowingTabs,
		/// DrawGridLinesOptionsIndex and SelectionRectanglesWidth behave the same way.
		/// </summary>
		public bool ShowingHeaders
		{
			get
			{
				return myShowingHeaders;
			}
			set
			{
				myShowingHeaders = value;
				FireChanged();
			}
		}

		public bool ShowingTabs
		{
			get
			{
				return myShowingTabs;
			}
			set
			{
				myShowingTabs = value;
				FireChanged();
			}
		}

		public int DrawGridLinesOptionsIndex
		{
			get
			{
				return myDrawGridLinesOptionsIndex;
			}
			set
			{
				myDrawGridLinesOptionsIndex = value;
				FireChanged();
			}
		}

		public System.Drawing.Color AlternateTradingPeriodsColor
		{
			get
			{
				return myAlternateTradingPeriodsColor;
			}
			set
			{
				if (value != myAlternateTradingPeriodsColor)
				{
					myAlternateTradingPeriodsColor = value;
					FireChanged();
				}
			}
		}

		/// <summary>
		/// Compares ARGB values, so unlike Background this ignores color names, and an equal-valued
		/// named color does not fire.
		/// </summary>
		public System.Drawing.Color CrosshairsColor
		{
			get
			{
				return myCrosshairsColor;
			}
			set
			{
				if (value.ToArgb() != myCrosshairsColor.ToArgb())
				{
					myCrosshairsColor = value;
					FireChanged();
				}
			}
		}

		/// <summary>
		/// Translates between option objects and the stored index. The setter goes through
		/// DrawGridLinesOptionsIndex, which raises Changed.
		/// </summary>
		public DrawGridLinesOptions DrawGridLinesOptions
		{
			get
			{
				return DalleZo.Avalanche.Charts.DrawGridLinesOptions.Get(myDrawGridLinesOptionsIndex);
			}
			set
			{
				DrawGridLinesOptionsIndex = DalleZo.Avalanche.Charts.DrawGridLinesOptions.IndexOf(value);
			}
		}

		public int SelectionRectanglesWidth
		{
			get
			{
				return mySelectionRectanglesWidth;
			}
			set
			{
				mySelectionRectanglesWidth = value;
				FireChanged();
			}
		}

		/// <summary>
		/// Returned by reference, so edits made through it raise no Changed;
		/// SetAnnotationObjectToggles replaces the object and does raise it.
		/// </summary>
		public ObjectTypeToggles AnnotationObjectTypeToggles
		{
			get
			{
				return myAnnotationObjectTypeToggles;
			}
		}

		public void SetAnnotationObjectToggles(ObjectTypeToggles annotationObjectTypeToggles)
		{
			myAnnotationObjectTypeToggles = annotationObjectTypeToggles;
			FireChanged();
		}

		public OrnamentType UserEnteredObjectOrnamentType
		{
			get
			{
				return myUserEnteredObjectOrnamentType;
			}
			set
			{
				if (myUserEnteredObjectOrnamentType != value)
				{
					myUserEnteredObjectOrnamentType = value;
					FireChanged();
				}
			}
		}

		public OrnamentType NonUserEnteredObjectOrnamentType
		{
			get
			{
				return myNonUserEnteredObjectOrnamentType;
			}
			set
			{
				if (myNonUserEnteredObjectOrnamentType != value)
				{
					myNonUserEnteredObjectOrnamentType = value;
					FireChanged();
				}
			}
		}

		public DefaultAddOption DefaultAddOption
		{
			get
			{
				return myDefaultAddOption;
			}
			set
			{
				if (myDefaultAddOption != value)
				{
					myDefaultAddOption = value;
					FireChanged();
				}
			}
		}

		/// <summary>
		/// Calls every subscriber synchronously on the setter's thread and does nothing when there
		/// are none.
		/// </summary>
		void FireChanged()
		{
			if (me != null)
				me();
		}

		/// <summary>
		/// Frees only the objects this class creates; the background painter and toggles are not
		/// disposed here.
		/// </summary>
		public void Dispose()
		{
			myFont.Dispose();
			myDataViewFont.Dispose();
			myGridPen.Dispose();
		}
	}
}
