/*
 * Chart tool that places text annotations. A left click creates a TextObject on the top layer,
 * sizes it from a short sample string measured in the layer group's font, and selects its text.
 * Escape either removes an annotation still marked as drawing or switches the chart back to the
 * selection tool. A right click cancels and then forwards a mouse move at the cursor's position to
 * whichever tool is current.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche.KitSupport;


namespace DalleZo.Avalanche.Charts.Annotations
{
    [Serializable]
    public class TextTool : AnnotationTool
    {
        /// <summary>
        /// Static, so setting CreatorType on any TextTool changes it for every instance.
        /// </summary>
        private static Type myCreatorType;

        public TextTool(Chart chart) : base(chart) {}
		
		#region ChartTool Members

		public override void OnKeyPress(LayerGroup layerGroup, KeyPressEventArgs key)
		{
			// Character code 27 is Escape. It is always marked handled, whichever branch runs.
			if (key.KeyChar == 27) 
			{
				key.Handled = true;
				if (myTextObject != null && myTextObject.StillDrawing)
				{
					layerGroup.OnDataChanged();
					layerGroup.TopLayer.RemoveLayerObject(myTextObject);
					myTextObject = null;
				}
				else
				{
					Chart.ChartTool = new SelectionTool(Chart.SelectionManager, Chart);
					Point pt = Chart.Host.PointToClient(Cursor.Position);
					// A synthetic move with no buttons lets the new tool react to the cursor's
					// current position without waiting for real movement.
					Chart.ChartTool.OnMouseMove(layerGroup, new MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y, 0));
				}
			}
		}

		public override ManipulableObject GetManipulatedObject() { return myTextObject; }
		
		#endregion

		private TextObject myTextObject;
        public override void OnClick(LayerGroup layerGroup, MouseEventArgs args) 
		{
			if ((args.Button & MouseButtons.Left) != 0)
			{
                // A previous object is only dropped from this field; it remains on its layer.
                if (myTextObject != null)
                {
                    myTextObject = null;
                }

				myTextObject = new TextObject();

				SizeF textSize = SizeF.Empty;
				using (Graphics gr = layerGroup.Host.CreateGraphics())
				{
					textSize = gr.MeasureString("AAA", layerGroup.Font);                  
				}

				//adding object to layer
				layerGroup.TopLayer.AddLayerObject(myTextObject);

				//editting object
				myTextObject.SetStartPosition(new Point(args.X, args.Y));
				// Example: a measured size of 25.3 by 13.6 rounds to 26 by 14 after adding 0.5.
				// The end point is then 36 pixels right of and 29 pixels below the click.
				myTextObject.SetEndPosition(new Point(args.X + (int)Math.Round(textSize.Width + 0.5f, 0) + 10, 
					args.Y + (int)Math.Round(textSize.Height + 0.5f, 0) + 15));
				// Uses the same rounded sample width, so the editor never shrinks below the
				// measured three characters.
				myTextObject.Editor.MinWidth = (int)Math.Round(textSize.Width + 0.5f, 0);
				myTextObject.Editor.UndoRedo = true;
				myTextObject.SetStartSelection();
				layerGroup.OnDataChanged();
			}
			else
			{
                if ((args.Button & MouseButtons.Right) != 0)
                {
                    Cancel();

                    Point pt = Chart.Host.PointToClient(Cursor.Position);
                    // The tool current after Cancel receives a move at the cursor's position so it
                    // updates its state immediately.
                    Chart.ChartTool.OnMouseMove
                        (layerGroup, new MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y, 0));
                }
                else
                    base.OnClick(layerGroup, args);
			}
		}

        public override Type CreatorType
        {
            get
            {
                return myCreatorType;
            }
            set
            {
                myCreatorType = value;
            }
        }
    }
}
