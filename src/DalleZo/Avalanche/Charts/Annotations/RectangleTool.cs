/*
 * Defines a chart tool that creates RectangleObject annotations from two control points, giving
 * the base creation tool a static factory method and the action description Rectangle.
 */
namespace DalleZo.Avalanche.Charts.Annotations
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    using DalleZo.Utility.Undo;

    [Serializable]
    public class RectangleTool : ObjectWithTwoControlPointsCreationTool
    {
        /// <summary>
        /// Static, so a value set through CreatorType on any instance is shared by every
        /// RectangleTool.
        /// </summary>
        private static Type myCreatorType;

        public RectangleTool(Chart c)
            : base(c, new LayerObjectWithTwoControlPointsFactory(CreateObject))
        {
            myActionDescription = "Rectangle";
        }

        private static LayerObjectWithTwoControlPoints CreateObject()
        {
            return new RectangleObject();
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
