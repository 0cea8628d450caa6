/*
 * Header cell that draws a layer's common name in the layer group's font and sizes itself to that
 * text plus a DPI-scaled horizontal margin. Sizing, painting, clicking and the context menu first
 * check that the layer still has a group; a detached layer's cell measures zero and draws nothing.
 * The cell is highlighted while the group's selection points at this layer, and clicking makes
 * that selection.
 */
using System.Drawing;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Charts {
	/// <summary>
	/// Header cell showing the common name of a <see cref="Layer"/>.
	/// </summary>
	public class HeaderCellWithAssociatedGenerationSettings : HeaderCell {
		/// <summary>
		/// Margin in 1/96-inch units, scaled by DpiX/96: at 144 DPI each side gets 1.5 pixels.
		/// </summary>
		private const float myXMargin=1;
		private const float myYMargin=0.5f;
		private readonly Layer myLayer;

		public HeaderCellWithAssociatedGenerationSettings(ComponentHost host, Layer layer)
			: base(host) {
			myLayer=layer;
		}

		public Layer Layer {
			get { return (myLayer); }
		}

		private bool IsMyLayerFocused() {
			LayerGroup layerGroup=myLayer.LayerGroup;
			if (layerGroup==null) {
				return (false);
			}
			// Highlighted when the selected value scale's first layer is this one, or the selected
			// group holds exactly this one layer.
			object focusedObject=layerGroup.SelectionManager.SelectedObject;
			//      focused object                          visual object maps
			return (focusedObject is ValueScale && ((ValueScale)focusedObject).Layers[0]==myLayer)
				|| (focusedObject is LayerGroup && ((LayerGroup)focusedObject).Layers.Count==1 && ((LayerGroup)focusedObject).Layers[0]==myLayer);
		}

		private ChartColors ChartColors {
			get {
				LayerGroup layerGroup=myLayer.LayerGroup;
				// Callers check the group before reaching this.
				Param.NotNull(layerGroup);
				return (layerGroup.ChartColors);
			}
		}

		public override Size GetPreferredSize(Graphics g,RenderingContext c) {
			LayerGroup layerGroup=myLayer.LayerGroup;
			if (layerGroup==null) {
				// A layer detached from its group takes no space and Render draws nothing.
				return (new Size(0,0));
			}
			SizeF textSize=g.MeasureString(myLayer.GetCommonName(),layerGroup.Font);
			// Both side margins are added, then ToSize truncates: text 50.6 wide at 96 DPI gives
			// 52.6, then 52.
			return (new SizeF(textSize.Width+(g.DpiX*myXMargin*2)/96,textSize.Height).ToSize());
		}

		public override void Render(Graphics g, RenderingContext context) {
			Size clientSize=context.GetClientSize(this);

			if (myLayer.LayerGroup==null) {
				return;
			}
			ChartColors.BackgroundPainter.PaintBackground(g,this,context);

			if (IsMyLayerFocused()) {
				// Alpha 200 of 255 lets the painted background show faintly through the highlight.
				using (Brush b=new SolidBrush(Color.FromArgb(200,ChartColors.SelectedObjectHighlight))) {
					g.FillRectangle(b,0,0,clientSize.Width,clientSize.Height);
				}
			}

			float lM=(g.DpiX*myXMargin)/96;
			float tM=0;

			using (Brush foreground=new SolidBrush(context.IsForcedBW ? Color.Black : ChartColors.Foreground)) {
				g.DrawString(myLayer.GetCommonName(), myLayer.LayerGroup.Font, foreground,lM,tM);
			}
		}

		public override void OnClick(MouseEventArgs args) {
			base.OnClick(args);
			if (myLayer.LayerGroup!=null) {
				myLayer.LayerGroup.Focus();
				// Clicking selects the layer's value scale, which IsMyLayerFocused then reports as
				// this cell's highlight.
				myLayer.LayerGroup.SelectionManager.SelectedObject=myLayer.ValueScale;
			}
		}

		public override void OnContextMenu(MouseEventArgs args) {
			if (myLayer.LayerGroup!=null) {
				myLayer.LayerGroup.OnContextMenu(args,this);
			}
		}

		/// <summary>
		/// Unlike the other handlers, this needs only a value scale, not a group.
		/// </summary>
		public override void OnDoubleClick(MouseEventArgs args) {
			if (myLayer.ValueScale!=null) {
				myLayer.ValueScale.OnValueScaleGenerationModificationRequested();
			}
		}
	}
}
