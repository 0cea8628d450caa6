/*
 * Creation tool that passes the two-point creation base a factory making FibonacciFanObject
 * instances flagged as still drawing, with "Fibonacci Fan" as the action description.
 */
using System;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// Creation tool for Fibonacci fan objects.
	/// </summary>
	[Serializable]
    public class FibonacciFan : ObjectWithTwoControlPointsCreationTool
	{
        /// <summary>
        /// Static, so the CreatorType property reads and writes one value shared by every
        /// FibonacciFan tool.
        /// </summary>
        private static Type myCreatorType;

        public FibonacciFan(Chart c)
            : base(c, new LayerObjectWithTwoControlPointsFactory(CreateObject))
		{
            myActionDescription = "Fibonacci Fan";
		}

        /// <summary>
        /// Marks each new object as still being drawn before the tool places it.
        /// </summary>
        private static LayerObjectWithTwoControlPoints CreateObject()
        {
            FibonacciFanObject retVal = new FibonacciFanObject();
            retVal.StillDrawing = true;

            return retVal;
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
