using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// A drawn object of a chart that can be hit, selected and painted.
	/// </summary>
	public interface IVisualObject
	{
		bool HitTest(Point pos);
		bool Visible { get; set; }
	}
}
