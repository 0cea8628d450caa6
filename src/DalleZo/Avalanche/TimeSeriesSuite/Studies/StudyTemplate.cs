/*
 * Defines a study template (its name strings, code, input fields, plot definitions and formatting)
 * and renders it as a label such as "MA (14, Close)" built from the fields' default values.
 * StudyTemplate2 through StudyTemplate5 each add one layer (level lines, displacement, bands, an
 * explicit-inputs flag). Each SetTo copies its own layer and hands the rest to the base overload,
 * ending in StudyTemplate2's call to SetTo(StudyTemplate).
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
    [Serializable]
    public class StudyTemplate
    {
        /// <summary>
        /// Being readonly, it is not copied by any SetTo.
        /// </summary>
        public readonly int Version = 1;

        #region serialized fields

        public StudyPlacement StudyPlacement;
        public Guid Guid;
        
        #endregion

        public StudyTemplate()
        {
        }

        /// <summary>
        /// Builds the label from LongName plus the default of each int, double and enum field; a
        /// data-source field is shown by looking up its property Name in inputNames and appending
        /// that value. Example: LongName "MA", an IntProperty defaulting to 14 and a data-source
        /// field mapped to "Close" give "MA (14, Close)".
        /// </summary>
        public string ToString(System.Collections.IDictionary inputNames)
        {
            var desc = new StringBuilder();

            desc.Append(this.LongName);

            bool firstArg = true;

            foreach (StudyTemplateField field in this.Fields)
            {
                // Fields whose default is null add nothing, and field kinds other than these four
                // are skipped.
                if (field.Value is IntProperty)
                {
                    IntProperty ip = field.Value as IntProperty;

                    if (ip.DefaultValue != null)
                    {
                        AppendParam(desc, ref firstArg, ip.DefaultValue.Value.ToString());
                    }
                }
                else
                    if (field.Value is DoubleProperty)
                    {
                        DoubleProperty dp = field.Value as DoubleProperty;

                        if (dp.DefaultValue != null)
                        {
                            // double.ToString uses the current culture, so 2.5 prints as "2,5"
                            // where a comma is the decimal separator.
                            AppendParam(desc, ref firstArg, dp.DefaultValue.Value.ToString());
                        }
                    }
                    else
                        if (field.Value is DataSourceAndFieldsProperty)
                        {
                            DataSourceAndFieldsProperty dp = field.Value as DataSourceAndFieldsProperty;

                            // The value is cast to string, so dictionary values stored under these
                            // names must be strings.
                            AppendParam(desc, ref firstArg, (string)inputNames[dp.Name]);
                        }
                        else
                            if (field.Value is EnumProperty)
                            {
                                EnumProperty ep = field.Value as EnumProperty;

                                if (ep.DefaultValue != null)
                                {
                                    AppendParam(desc, ref firstArg, ep.DefaultValue.Value);
                                }
                            }
            }

            // firstArg is still true only when nothing was appended; then no parentheses are added
            // and the label is just LongName.
            if (!firstArg)
            {
                desc.Append(')');
            }

            return desc.ToString();

        }

        /// <summary>
        /// Same walk as the dictionary overload, except that a data-source field shows the text of
        /// its own DefaultValue instead of a looked-up input name.
        /// </summary>
        public override string ToString()
        {
            var desc = new StringBuilder();

            desc.Append(this.LongName);

            bool firstArg = true;

            foreach (StudyTemplateField field in this.Fields)
            {
                if (field.Value is IntProperty)
                {
                    IntProperty ip = field.Value as IntProperty;

                    if (ip.DefaultValue != null)
                    {
                        AppendParam(desc, ref firstArg, ip.DefaultValue.Value.ToString());
                    }
                }
                else
                    if (field.Value is DoubleProperty)
                    {
                        DoubleProperty dp = field.Value as DoubleProperty;

                        if (dp.DefaultValue != null)
                        {
                            AppendParam(desc, ref firstArg, dp.DefaultValue.Value.ToString());
                        }
                    }
                    else
                        if (field.Value is DataSourceAndFieldsProperty)
                        {
                            DataSourceAndFieldsProperty dp = field.Value as DataSourceAndFieldsProperty;

                            if (dp.DefaultValue.ToString() != null)
                            {
                                AppendParam(desc, ref firstArg, dp.DefaultValue.ToString());
                            }
                        }
                        else
                            if (field.Value is EnumProperty)
                            {
                                EnumProperty ep = field.Value as EnumProperty;

                                if (ep.DefaultValue != null)
                                {
                                    AppendParam(desc, ref firstArg, ep.DefaultValue.Value);
                                }
                            }
            }

            if (!firstArg)
            {
                desc.Append(')');
            }

            return desc.ToString();

        }

        /// <summary>
        /// Opens " (" before the first parameter and puts ", " before each later one; callers add
        /// the closing parenthesis after the walk, so all calls during one walk must share the
        /// caller's single flag.
        /// </summary>
        private static void AppendParam(StringBuilder desc, ref bool firstArg, string s)
        {
            if (firstArg)
            {
                desc.Append(" (");
                firstArg = false;
            }
            else
            {
                desc.Append(", ");
            }

            desc.Append(s);
        }

        #region Serialized Fields

        /// <summary>
        /// Order matters, because StudyTemplateCollection.ApplyConfigurationData copies field
        /// values by position.
        /// </summary>
        public StudyTemplateFields Fields = new StudyTemplateFields();
        public String StudyCode = "";
        public PlotDefinitionCollection Plots = new PlotDefinitionCollection();
        /// <summary>
        /// Defaults to two decimal places.
        /// </summary>
        public FormattingSpecification FormattingSpecification = new FormattingSpecification(2);
        public string ShortName = "";
        public string LongName = "";

        #endregion
    }

    [Serializable]
    public class StudyTemplate2 : StudyTemplate
    {
        /// <summary>
        /// Assigns references, so afterwards this template shares the Plots collection with other
        /// and changes through one show in the other; FormattingSpecification, being a struct, is
        /// copied.
        /// </summary>
        public void SetTo(StudyTemplate other)
        {
            this.Fields = other.Fields;
            this.StudyCode = other.StudyCode;
            this.Plots = other.Plots;
            this.FormattingSpecification = other.FormattingSpecification;
            this.ShortName = other.ShortName;
            this.LongName = other.LongName;
            this.StudyPlacement = other.StudyPlacement;             
            this.Guid = other.Guid;
        }

        public void SetTo(StudyTemplate2 other)
        {
            // The cast selects SetTo(StudyTemplate); passing other uncast would bind to this same
            // overload and recurse without end.
            this.SetTo((StudyTemplate)other);
            // Shares the other template's level-line collection rather than copying it.
            this.LevelLines = other.LevelLines;
        }

        public LevelLineCollection LevelLines = new LevelLineCollection();
    }

    [Serializable]
    public class StudyTemplate3 : StudyTemplate2
    {
        public string Displacement;

        public void SetTo(StudyTemplate3 other)
        {
            // Binds to StudyTemplate2.SetTo(StudyTemplate2), which copies the level lines and the
            // base layer.
            base.SetTo(other);
            this.Displacement = other.Displacement;
        }
    }

    [Serializable]
    public class StudyTemplate4 : StudyTemplate3
    {
        public void SetTo(StudyTemplate4 other)
        {
            base.SetTo(other);
            // Shares the other template's band collection rather than copying it.
            this.Bands = other.Bands;
        }

        public BandCollection Bands = new BandCollection();
    }

    [Serializable]
    public class StudyTemplate5 : StudyTemplate4
    {
        public bool ExplicitInputsAllowed;

        public void SetTo(StudyTemplate5 other)
        {
            // Runs the chain through layers 4, 3 and 2 and then the base fields, before copying
            // this layer's flag.
            base.SetTo(other);
            this.ExplicitInputsAllowed = other.ExplicitInputsAllowed;
        }
    }
}
