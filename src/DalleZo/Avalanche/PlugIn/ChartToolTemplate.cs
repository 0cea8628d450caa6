/*
 * Abstract templates from which chart tools are built: each supplies a name, an image and a
 * NewTool factory for a chart, and annotation templates also report the object type they create.
 */
using System;
using DalleZo.Avalanche.Charts;

namespace DalleZo.Avalanche.PlugIn
{
    public abstract class ChartToolTemplate : IDisposable
    {
        public abstract string Name { get; }
        public abstract ChartTool NewTool(Chart chart);
        public abstract System.Drawing.Image Image {get;}
        public virtual void Dispose()
        {
        }
    }

    public abstract class StretchedChartCompatibleChartToolTemplate : ChartToolTemplate
    {
    }

    public abstract class AnnotationToolTemplate : StretchedChartCompatibleChartToolTemplate
    {
        public abstract System.Type GetObjectType();

        public virtual string GetCommonName() {
            return Name;
        }

        /// <summary>
        /// True when the type from GetObjectType is DataPointInfoProvider or derives from or
        /// implements it.
        /// </summary>
        public bool IsDataInfoProvider() {
            Type objType = GetObjectType();
            return typeof(DataPointInfoProvider).IsAssignableFrom(objType);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class PersistentTemplateFieldAttribute : System.Attribute
    {
    }
}
