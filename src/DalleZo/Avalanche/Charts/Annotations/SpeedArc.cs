/*
 * Creation tool that hands its base a factory producing SpeedArcObject instances already marked as
 * still drawing, and keeps its creator type in a static field shared by all SpeedArc tools.
 */
using System;

namespace DalleZo.Avalanche.Charts.Annotations
{
    [Serializable]
    public class SpeedArc : ObjectWithTwoControlPointsCreationTool
    {
        public SpeedArc(Chart c)
            :
            base(c, new LayerObjectWithTwoControlPointsFactory(CreateObject))
        {
            myActionDescription = "Speed Arc";
        }

        /// <summary>
        /// Each object comes out with StillDrawing set to true.
        /// </summary>
        private static LayerObjectWithTwoControlPoints CreateObject()
        {
            SpeedArcObject ara = new SpeedArcObject();
            ara.StillDrawing = true;
            return ara;
        }

        public override Type CreatorType
        {
            get { return myCreatorType; }
            set { myCreatorType = value; }
        }

        #region DATA
        /// <summary>
        /// Static, so a value set through CreatorType on any instance applies to every SpeedArc.
        /// </summary>
        private static Type myCreatorType;
        #endregion
    }
}
