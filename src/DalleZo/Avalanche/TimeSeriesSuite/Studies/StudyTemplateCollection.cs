/*
 * Keeps StudyTemplate5 instances, finds them by Guid, and moves per-template settings in and out
 * as arrays keyed by Guid. Each Get method takes one aspect per template (field values, plot
 * definitions, level lines or bands). The matching Apply method looks up each entry's template by
 * Guid and copies values onto the existing objects, pairing fields by position and pairing plots,
 * level lines and bands by name ignoring case. Entries whose Guid matches no template are ignored,
 * and objects in a template that have no matching entry stay as they are.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
    [Serializable]
    public class StudyTemplateCollection : MyCollectionBase 
    {
        public StudyTemplateCollection()
        {
        }

        public StudyTemplateCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public void Add(StudyTemplate5 t)
        {
            List.Add(t);
        }

        public StudyTemplate5 this[int index]
        {
            get
            {
                return (StudyTemplate5)List[index];
            }
        }

        /// <summary>
        /// A linear scan returns the first template with that Guid, or null; when Guids are
        /// duplicated, the later templates are never found.
        /// </summary>
        public StudyTemplate5 this[Guid guid]
        {
            get
            {
                foreach (StudyTemplate5 t in List)
                {
                    if (t.Guid == guid)
                    {
                        return t;
                    }
                }

                return null;
            }
        }

        public bool ContainsGuid(Guid guid)
        {
            return this[guid] != null;
        }

        public void SortByName()
        {
            // Sorts the underlying list in place, so the positions used by the int indexer change
            // afterwards.
            InnerList.Sort(new ToStringComparer());
        }

        public Array ToArray(Type elementType)
        {
            return InnerList.ToArray(elementType);
        }

        public void Remove(StudyTemplate5 t)
        {
            List.Remove(t);
        }

        #region Configuration Export & Import

        /// <summary>
        /// Templates with an empty Guid are left out; ApplyConfigurationData skips such entries
        /// anyway, so they could not be matched.
        /// </summary>
        public StudyConfigurationData[] GetConfigurationData()
        {
            var result = new ArrayList();

            foreach (StudyTemplate5 template in List)
            {
                if (!template.Guid.Equals(Guid.Empty))
                {
                    result.Add(new StudyConfigurationData(template.Guid, template.Fields));
                }
            }

            return (StudyConfigurationData[])result.ToArray(typeof(StudyConfigurationData));
        }

        public void ApplyConfigurationData(StudyConfigurationData[] configurationData)
        {
            foreach (StudyConfigurationData configuration in configurationData)
            {
                if (!configuration.Guid.Equals(Guid.Empty))
                {
                    StudyTemplate5 template = this[configuration.Guid];

                    if (template != null)
                    {
                        // Fields are paired by position up to the shorter list: with 3 saved
                        // fields and 2 in the template, only indexes 0 and 1 are applied and the
                        // third is ignored.
                        for (int i = 0; i < configuration.Fields.Count && i < template.Fields.Count; i++ )
                        {
                            // Each template field takes its value from the saved field through
                            // InitFrom; the template's Fields list itself is not replaced here.
                            template.Fields[i].Value.InitFrom(configuration.Fields[i].Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike GetConfigurationData, this export and the level-line and band exports include
        /// templates whose Guid is empty.
        /// </summary>
        public StudyPlotDefinitionsConfigurationData[] GetPlotDefinitionsConfigurationData()
        {
            var result = new ArrayList();

            // Iterates as StudyTemplate, since only Guid and Plots are needed.
            foreach (StudyTemplate template in List)
            {
                result.Add(new StudyPlotDefinitionsConfigurationData(template.Guid, template.Plots));
            }

            return (StudyPlotDefinitionsConfigurationData[])result.ToArray(typeof(StudyPlotDefinitionsConfigurationData));
        }

        public StudyLevelLinesConfigurationData[] GetLevelLineDefinitionsConfigurationData()
        {
            var result = new ArrayList();

            foreach (StudyTemplate5 template in List)
            {
                result.Add(new StudyLevelLinesConfigurationData(template.Guid, template.LevelLines));
            }

            return (StudyLevelLinesConfigurationData[])result.ToArray(typeof(StudyLevelLinesConfigurationData));
        }

        public StudyBandsConfigurationData[] GetBandsConfigurationData()
        {
            var result = new ArrayList();

            foreach (StudyTemplate5 template in List)
            {
                result.Add(new StudyBandsConfigurationData(template.Guid, template.Bands));
            }

            return (StudyBandsConfigurationData[])result.ToArray(typeof(StudyBandsConfigurationData));
        }

        /// <summary>
        /// There is no empty-Guid check, so an entry with Guid.Empty reaches the first template
        /// whose Guid is empty, if there is one.
        /// </summary>
        public void ApplyPlotDefinitionsConfigurationData(StudyPlotDefinitionsConfigurationData[] plotDefinitionsConfigurationData)
        {
            foreach (StudyPlotDefinitionsConfigurationData plotDefinitionsConfiguration in plotDefinitionsConfigurationData)
            {
                StudyTemplate5 template = this[plotDefinitionsConfiguration.Guid];

                if (template != null)
                {
                    foreach (PlotDefinition toBeApplied in template.Plots)
                    {
                        foreach (PlotDefinition configurationToBeApplied in plotDefinitionsConfiguration.PlotDefinitions)
                        {
                            // Names are compared after invariant upper-casing, so "Signal" matches
                            // "SIGNAL".
                            if (configurationToBeApplied.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == toBeApplied.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                            {
                                toBeApplied.Color = configurationToBeApplied.Color;
                                toBeApplied.PlotType = configurationToBeApplied.PlotType;

                                // Pen dash style and width are copied only when both sides are
                                // line-like; otherwise only Color and PlotType change.
                                if (configurationToBeApplied is LineLikePlotDefinition && toBeApplied is LineLikePlotDefinition)
                                {
                                    LineLikePlotDefinition config = (LineLikePlotDefinition)configurationToBeApplied;
                                    LineLikePlotDefinition tobe = (LineLikePlotDefinition)toBeApplied;

                                    tobe.PenDashStyle = config.PenDashStyle;
                                    tobe.PenWidth = config.PenWidth;
                                }

                                // Stops at the first matching entry, so if two saved plots share a
                                // name ignoring case, the earlier one wins.
                                break;
                            }
                        }
                    }
                }
            }
        }

        public void ApplyLevelLineDefinitionsConfigurationData(StudyLevelLinesConfigurationData[] levelLineConfigurationData)
        {
            foreach (StudyLevelLinesConfigurationData levelLineConfiguration in levelLineConfigurationData)
            {
                StudyTemplate5 template = this[levelLineConfiguration.Guid];

                if (template != null)
                {
                    // Each line keeps its Name; Color, Value, DashStyle and Width come from the
                    // first saved line with the same name ignoring case.
                    foreach (LevelLine toBeApplied in template.LevelLines)
                    {
                        foreach (LevelLine configurationToBeApplied in levelLineConfiguration.LevelLineDefinitions)
                        {
                            if (configurationToBeApplied.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == toBeApplied.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                            {
                                toBeApplied.Color = configurationToBeApplied.Color;
                                toBeApplied.Value = configurationToBeApplied.Value;
                                toBeApplied.DashStyle = configurationToBeApplied.DashStyle;
                                toBeApplied.Width = configurationToBeApplied.Width;
                                break;
                            }
                        }
                    }
                }
            }
        }

        public void ApplyBandsConfigurationData(StudyBandsConfigurationData[] bandsConfigurationData)
        {
            foreach (StudyBandsConfigurationData bandsConfiguration in bandsConfigurationData)
            {
                StudyTemplate5 template = this[bandsConfiguration.Guid];

                if (template != null)
                {
                    // Only Color is copied onto matching bands.
                    foreach (Band toBeApplied in template.Bands)
                    {
                        foreach (Band configurationToBeApplied in bandsConfiguration.Bands)
                        {
                            // There is no break here, so every saved band with the same name is
                            // applied in turn and the last one's color remains.
                            if (configurationToBeApplied.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == toBeApplied.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                            {
                                toBeApplied.Color = configurationToBeApplied.Color;
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
