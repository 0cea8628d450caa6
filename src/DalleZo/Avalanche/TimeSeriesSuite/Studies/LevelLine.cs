/*
 * Describes a named level line with a value, color, width and dash style, and controls its own
 * binary serialization so that payloads holding only the name, value and color still load.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
    [Serializable]
    public class LevelLine : ISerializable 
    {
        public string Name;
        public double Value;
        public Color Color = Color.Transparent;
        public float Width;
        public DashStyle DashStyle;

        public LevelLine() {}

        /// <summary>
        /// The formatter calls this when deserializing; Name, Value and Color must be present, or
        /// the Get calls throw.
        /// </summary>
        public LevelLine(SerializationInfo info, StreamingContext context)
        {
            this.Name = info.GetString("Name");
            this.Value = info.GetDouble("Value");
            this.Color = (Color)info.GetValue("Color", typeof(Color));

            // GetObjectData always writes five entries; a payload with three or fewer lacks Width
            // and DashStyle, which then default to 0 and Solid.
            if (info.MemberCount > 3)
            {
                this.Width = info.GetSingle("Width");
                this.DashStyle = (DashStyle)info.GetValue("DashStyle", typeof(DashStyle));
            }
            else
            {
                this.Width = 0.0f;
                this.DashStyle = DashStyle.Solid;
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", this.Name);
            info.AddValue("Value", this.Value);
            info.AddValue("Color", this.Color);
            info.AddValue("Width", this.Width);
            info.AddValue("DashStyle", this.DashStyle);
        }
    }
}
