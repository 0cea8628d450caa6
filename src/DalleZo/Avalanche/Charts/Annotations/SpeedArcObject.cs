using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// Annotation that displays the Speed Resistance Arcs based off of the two control points that
	/// can be manipulated by the user. The object is derived from FibonacciArcObject.
	/// 
	/// 
	/// Speed Resistance Arcs - Speed resistance arcs are based on the same principle as speed resistance fans. The arcs
	/// are plotted like a section of a circle. The center of the circle is the first reaction point, defined by the user.
	/// The primary difference between the fans and the arcs is
	/// that with the arcs, trading occurs along the arcs, identifying potential support and resistance levels.
	/// 
	/// 1. A control line is drawn by the user, from reaction point 1 (Origin) to reaction point 2.
	/// 
	/// 
	/// 2. Speed arcs are then drawn at one third, two thirds and the full distance of the control line.
	/// 
	/// Calculating Speed Resistance Arcs:
	/// Click / Drag to set the first reaction point, release to set the origin.
	/// Click / Drag to set the second reaction point, release to set the arcs.
	/// </summary>
	[Serializable]
	public class SpeedArcObject : FibonacciArcObject
	{
		/// <summary>
		/// Defaults shared by every speed arc. The undo action, ApplyDefault and the Save, Load and
		/// Reset settings methods all read or write them.
		/// </summary>
		internal static bool			ourSpeedDisplayControlLine = false;
		internal static System.Drawing.Color		ourSpeedControlLineColor = Color.Green;

		/// <summary>
		/// Initializes a new instance of the <see cref="SpeedArcObject"/> class.
		/// </summary>
		public SpeedArcObject()
		{
		}// ---	end of Constructor	---

		#region Constructors

		/// <summary>
		/// Creates a Copy of An Existing SpeedArcObject.
		/// </summary>
		/// <param name="other">The other Object to Copy.</param>
		public SpeedArcObject(SpeedArcObject other)
		{
			// copy control points
			ControlPoints	points	= other;
			// New anchor points are built so the copy does not share point state with the source,
			// and moving one does not move the other.
			myControlPoints[0]		= new AnchorPoint(points.GetPoint(0));
			myControlPoints[1]		= new AnchorPoint(points.GetPoint(1));
			// create lines
			CreateLines();
			// set properties
			ControlLine.Color			= other.ControlLine.Color;
			ControlLine.Width			= other.ControlLine.Width;
			// Only the three arc colors are copied. Percents come from CreateLines, which always
			// sets 33.3333, 66.6666 and 100.
			for (int counter=0; counter<3; counter++)
			{
				ArcItem	line				= other.GetArc(counter);
				myArcs[counter].Color		= line.Color;
			}
			ShowControlLine					= other.ShowControlLine;
		}// ---	end of Constructor	---

		/// <summary>
		/// Creates a SpeedArcObject From the XmlReader.
		/// </summary>
		/// <param name="renderingContext">The Rendering Context.</param>
		/// <param name="kit">The Kit.</param>
		/// <param name="timeSeriesProperties">The Time Series Properties .</param>
		/// <param name="reader">The Reader.</param>
		/// <param name="sharedObjects">The Shared Objects.</param>
		/// <exception cref="InvalidOperationException">Something is wrong with the reader or file.</exception>
		public SpeedArcObject(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties, XmlReader reader, IdToObjectMap sharedObjects)
		{
			// Element order must match Save exactly: version attribute, two anchor points,
			// ControlLine (Color, Width, Visible), then one Arc per slot.
			using(XmlReadBlock block = new XmlReadBlock(reader, "SpeedResistanceArc"))
			{
				// Only version 1 is accepted. Any other value fails the check, so a format change
				// needs a new version plus a reader branch.
				Param.Check(block.GetAttribute("Version") == "1");
				// control points
				myControlPoints[0] = new AnchorPoint(reader, true);
				myControlPoints[1] = new AnchorPoint(reader, true);
				// Control Line properties
				using(XmlReadBlock lblock = new XmlReadBlock(reader, "ControlLine"))
				{
					// The control line is built here rather than through CreateLines, so the line
					// width and visibility must be read from the file.
					myControlLine				= new LineItem(this, XmlUtils.ReadColorElement(reader, "Color"), this);
					myControlLine.Width			= XmlUtils.ReadIntElement(reader, "Width");
					ShowControlLine				= XmlUtils.ReadBoolElement(reader, "Visible");
				}
				//Arcs
				using (XmlReadBlock lblock = new XmlReadBlock(reader, "Arcs"))
				{
					for (int counter = 0; counter < myArcs.Length; counter++)
					{
						using (XmlReadBlock cblock = new XmlReadBlock(reader, "Arc"))
						{
							// Percents are read from the file, not forced to the speed thirds. A
							// saved file can therefore carry different arc distances.
							myPercentRates[counter] = XmlUtils.ReadDoubleElement(reader, "Percent");
							myArcs[counter] = new ArcItem(this, XmlUtils.ReadColorElement(reader, "Color"),
								new myVisualObjectDataSource(counter, 0, 1, myPercentRates[counter]));
						}
					}
				}
			}
		}// ---	end of Constructor	---
		#endregion
		#region Save

		/// <summary>
		/// Saves the SpeedArc to Xml.
		/// </summary>
		/// <param name="writer">The Writer.</param>
		/// <param name="sharedObjects">The Shared Objects.</param>
		/// <param name="pathManager">The Path Manager.</param>
		public override void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
		{
			using(XmlWriteBlock block = new XmlWriteBlock(writer, "SpeedResistanceArc"))
			{
				// The version written here must match the value that the XML constructor checks.
				writer.WriteAttributeString("Version", "1");
				// Control Point
				myControlPoints[0].Save(writer, sharedObjects);
				myControlPoints[1].Save(writer, sharedObjects);
				//control line data
				using(XmlWriteBlock lblock = new XmlWriteBlock(writer, "ControlLine"))
				{
					XmlUtils.WriteColorElement(writer, "Color", ControlLine.Color);
					XmlUtils.WriteIntElement(writer, "Width", ControlLine.Width);
					XmlUtils.WriteBoolElement(writer, "Visible", ShowControlLine);
				}
				//arcs data
				using (XmlWriteBlock lblock = new XmlWriteBlock(writer, "Arcs"))
				{
					// Writes one Arc element per entry in myArcs. The reader loops over the same
					// length, so the array size must match between save and load.
					for (int counter = 0; counter < myArcs.Length; counter++)
					{
						using (XmlWriteBlock cblock = new XmlWriteBlock(writer, "Arc"))
						{
							XmlUtils.WriteDoubleElement(writer, "Percent", Percents[counter] );
							XmlUtils.WriteColorElement(writer, "Color", myArcs[counter].Color);
						}
					}
				}
			}
		}// ---	end of Save	---

		#endregion
		#region GetShortName

		/// <summary>
		/// Gets the Short Name of the Object.
		/// </summary>
		/// <returns></returns>
		public override string GetShortName()
		{
			return "Speed Arc";
		}// ---	end of GetShortName	---

		/// <summary>
		/// Gets the Long Name of the Object.
		/// </summary>
		/// <returns></returns>
		public string GetLongName()
		{
			return GetShortName();
		}// ---	end of GetLongName	---

		/// <summary>
		/// Gets a Value Indicating whether this instance has First Time.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has first time; otherwise, <c>false</c>.
		/// </value>
		public bool HasFirstTime
		{
			get
			{
				return false;
			}
		}// ---	end of HasFirstTime	---

		#endregion
		#region ShowPropertiesDialog

		/// <summary>
		/// Shows Properties dialog for a Speed Arc
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="argument">The Argument.</param>
		/// <returns></returns>
		public override ObjectWithAPropertiesDialogResult ShowPropertiesDialog(IWin32Window parent, ObjectWithAPropertiesDialogArgument argument)
		{
			// Edits are applied by the dialog itself, so a null result is always returned.
			using(SpeedArcPropDlg dlg = new SpeedArcPropDlg(this))
			{
				dlg.ShowDialog(parent);
			}
			return null;
		}// ---	end of ShowPropertiesDialog	---

		#endregion
		#region Copy

		/// <summary>
		/// Makes a Copy of the Object.
		/// </summary>
		/// <returns></returns>
		public override WithControlPoints  Copy()
		{
			SpeedArcObject newObject = new SpeedArcObject(this);
			// The copy is added to the layer before its position is set, because positioning needs
			// Layer to convert between chart and screen coordinates.
			Layer.AddLayerObject(newObject);
			// set the new objects position 
			using(Graphics g = Layer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = Layer.GetLayerRenderingContext(g, Layer.LayerGroup.Host.RenderingContext);
				// Each anchor is converted to screen pixels and back through SetStartPosition and
				// SetEndPosition. Y is cut to an int, so the copy's value can differ slightly from
				// the source.
				Point startPos = new Point(context.DateTimeToX(myControlPoints[0].GetDateTime()), (int)context.ValueToY(myControlPoints[0].GetValue()));
				Point endPos = new Point(context.DateTimeToX(myControlPoints[1].GetDateTime()), (int)context.ValueToY(myControlPoints[1].GetValue()));
				newObject.SetStartPosition(startPos);
				newObject.SetEndPosition(endPos);
			}
			return newObject.GetSelectedObject();
		}// ---	end of Copy	---

		#endregion
		#region CreateLines

		/// <summary>
		/// Creation of the Lines
		/// </summary>
		protected override void CreateLines()
		{
			//Speed Arcs have arcs constructed at 33.3333%, 66.6666% and 100% of the distance (not related to the current properties)
			double[] speedPercents = new double[] {33.3333, 66.6666, 100.0000};
			// Percents must be set before base.CreateLines, which presumably builds the arcs from
			// the current percents.
			for (int counter = 0; counter < speedPercents.Length; counter++)
			{
				SetPercent(speedPercents[counter], counter);
			}
			base.CreateLines();
		}// ---	end of CreateLines	---

		#endregion

		//Changed default properties - Serializable PropertyAction
		#region Changes to default properties

		/// <summary>
		/// Returns an instance of needed undo action.
		/// </summary>
		/// <param name="showControlLine">if set to <c>true</c> [show control line].</param>
		/// <param name="lineColor">Color of the line.</param>
		/// <param name="percents">Global percentage parameters (not used for speed arcs).</param>
		/// <returns></returns>
		public override UserAction GetApplyGlobalAction(bool showControlLine, Color lineColor , double[] percents)
		{
			// The percents argument is ignored, because speed arcs always use fixed thirds.
			return new DefaultSpeedArcPropertyAction(showControlLine, lineColor);
		}// ---	end of GetApplyGlobalAction	---

		/// <summary>
		/// Applys the defaults.
		/// </summary>
		public override void ApplyDefault()
		{
			// Only control-line visibility and color have defaults. Arc colors are left unchanged.
			ShowControlLine			= ourSpeedDisplayControlLine;
			ControlLine.Color		= ourSpeedControlLineColor;
		}// ---	end of ApplyDefault	---
		#endregion
		#region Save And Load

		/// <summary>
		/// Save the Default properties for SpeedArc to a Formatter
		/// </summary>
		/// <param name="formatter">Formatter that does the Save</param>
		/// <param name="stream">Stream that Formatter uses to save</param>
		private static void SaveSettings(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
		{
			// The order written here must match the order LoadSettings reads: display flag first,
			// then color.
			HierarchicalWriteAdapter adapter = new HierarchicalWriteAdapter(formatter, stream);
			adapter.Serialize(ourSpeedDisplayControlLine, "SpeedDisplayControlLine");
			adapter.Serialize(ourSpeedControlLineColor, "SpeedLineColor");
			adapter.Flush();
		}// ---	end of SaveSettings	---

		/// <summary>
		/// Load the Default properties for SpeedArc from a Formatter
		/// </summary>
		/// <param name="formatter">Formatter that does the Load</param>
		/// <param name="stream">Stream that Formatter uses to save</param>
		private static void LoadSettings(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
		{
			HierarchicalReadAdapter adapter		= new HierarchicalReadAdapter(formatter, stream);
			// Reads in the same order SaveSettings wrote. A missing entry or wrong type throws
			// during the cast.
			ourSpeedDisplayControlLine					= (bool)adapter.Deserialize();
			ourSpeedControlLineColor					= (Color)adapter.Deserialize();
		}// ---	end of LoadSettings	---

		/// <summary>
		/// Reset all properties to Factory Defaults
		/// </summary>
		private static void ResetSettings()
		{
			// These values must match the field initializers so that a reset restores the startup
			// state.
			ourSpeedDisplayControlLine		= false;
			ourSpeedControlLineColor		= Color.Green;
		}// ---	end of ResetSettings	---
		#endregion
	}// ---	end of SpeedArcObject	---
}
