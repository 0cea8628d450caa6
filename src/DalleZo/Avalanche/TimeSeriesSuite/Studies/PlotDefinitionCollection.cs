/*
 * Typed list of PlotDefinition objects on MyCollectionBase, with a copying constructor that
 * duplicates each entry as its own runtime type, plus adding and lookup by position or name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using DalleZo.Utility;
using System.Drawing.Drawing2D;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
    [Serializable]
    [XmlInclude(typeof(LineLikePlotDefinition))]
    public class PlotDefinitionCollection : MyCollectionBase
    {
        public PlotDefinitionCollection()
        {
        }

        public PlotDefinitionCollection(PlotDefinitionCollection other)
        {
            foreach (PlotDefinition def in other)
            {
                // Activator calls the constructor of the entry's runtime type that takes one
                // argument the entry fits, so subclasses keep their type; a type without such a
                // constructor throws MissingMethodException.
                this.Add((PlotDefinition)Activator.CreateInstance(def.GetType(), def));
            }
        }

        public PlotDefinitionCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public void Add(PlotDefinition f)
        {
            this.List.Add(f);
        }

        public PlotDefinition this[int index]
        {
            get
            {
                return (PlotDefinition)this.List[index];
            }
        }

        /// <summary>
        /// Case-sensitive exact match; returns the first hit or null.
        /// </summary>
        public PlotDefinition this[string name]
        {
            get
            {
                foreach (PlotDefinition plotDef in this.List)
                {
                    if (plotDef.Name == name)
                    {
                        return plotDef;
                    }
                }

                return null;
            }
        }
    }
}
