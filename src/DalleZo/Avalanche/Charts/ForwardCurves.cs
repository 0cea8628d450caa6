/*
 * Builds chart expressions for forward curves and for spreads between two forward curves, one
 * expression per chosen date, and saves and reloads the settings as XML. Each settings class fills
 * the inherited expression list from its fields in BuildExpressions, and every constructor calls
 * it last. Remove parses a generated expression back to its date, so the date array stays in step
 * with the expressions. The spread class reuses the unit codes of the single-curve class, and both
 * classes use the same outer XML element with version 4 as the written format. The EOX helpers
 * check roots that end in "-EOX" and split them into a partial root and a term code.
 */
#region Using directives

using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.Text;


using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Utility;

using DalleZo.Windows.Forms;
using DalleZo.Windows.Forms.Utility;

using System.ComponentModel;

#endregion

namespace DalleZo.Avalanche.Charts 
{
    /// <summary>
    /// Settings for one forward curve per chosen date, taken from an explicit symbol list, a root
    /// with months, or an Eox root.
    /// </summary>
    [Serializable]
    public class ForwardCurvesGenerationSettings : GenerationSettingsBase
    {
        /// <summary>
        /// Only one of the three sources is in use at a time: a non-empty Symbols array, then a
        /// non-empty Root, then a non-empty EoxRoot. The unused ones are set to "" or an empty
        /// array, never null.
        /// </summary>
        public readonly string Root;
        public readonly string EoxRoot;
        /// <summary>
        /// Zero means no count is written into the expression, so the curve takes every contract
        /// the months allow.
        /// </summary>
        public readonly int NumContracts;
        public readonly string Months;
        public readonly string[] Symbols;

        /// <summary>
        /// One entry per generated expression, in the same order. Remove replaces the array instead
        /// of editing it in place.
        /// </summary>
        private AtDate[] myAtDates;



        /// <summary>
        /// Root-based form. BuildExpressions reads every field, so it must run after all of them
        /// are assigned.
        /// </summary>
        public ForwardCurvesGenerationSettings(string root, int numContracts, string months, AtDate[] atDates)
        {
            Root = root;
            EoxRoot = "";
            NumContracts = numContracts;
            Months = months;
            // An empty array rather than null, because BuildExpressions and Save read
            // Symbols.Length to choose the form.
            Symbols = new string[0];

            myAtDates = atDates;

            BuildExpressions();
        }

        /// <summary>
        /// Eox form. It has no months, so the expression gets two slashes with nothing between
        /// them, for example ={'X'//6}.
        /// </summary>
        public ForwardCurvesGenerationSettings(string eoxRoot, int numContracts, AtDate[] atDates)
        {
            Root = "";
            EoxRoot = eoxRoot;
            NumContracts = numContracts;
            Months = "";
            Symbols = new string[0];

            myAtDates = atDates;

            BuildExpressions();
        }

        /// <summary>
        /// Explicit list form. Root and EoxRoot are set to "" so the symbol branch is the only one
        /// that produces text.
        /// </summary>
        public ForwardCurvesGenerationSettings(string[] symbols, AtDate[] atDates)
        {
            Symbols = symbols;
            Root = "";
            EoxRoot = "";
            NumContracts = 0;
            Months = "";

            myAtDates = atDates;

            BuildExpressions();
        }

        public ForwardCurvesGenerationSettings(ForwardCurvesGenerationSettings other)
        {
            // The scalar fields are copied as they are. The symbol array is copied element by
            // element, so the two objects never share it.
            Root = other.Root;
            EoxRoot = other.EoxRoot;
            NumContracts = other.NumContracts;
            Months = other.Months;
            Symbols = new string[other.Symbols.Length];
            Array.Copy(other.Symbols, Symbols, other.Symbols.Length);

            // The date array is shared with the source object, not copied. Remove replaces the
            // array rather than changing it in place, so the source is unaffected.
            myAtDates = other.AtDates;

            BuildExpressions();
        }

        public override GenerationSettings Copy()
        {
            // Goes through the copy constructor, so the copy rebuilds its own expressions instead
            // of sharing the expression list.
            return new ForwardCurvesGenerationSettings(this);
        }

        public ForwardCurvesGenerationSettings(XmlReader reader)
            : base(reader)
        {
            using (XmlReadBlock outerBlock = new XmlReadBlock(reader, "ForwardCurveGenerationSettings"))
            {
                // int.Parse throws on a Version attribute that is not a number, before the range
                // check runs.
                int version = int.Parse(outerBlock.GetAttribute("Version"));
                Param.Check(version == 1 || version == 2 || version == 3 || version == 4);

                // Versions 1 and 2 have no Type attribute and are always root based. EoxRoot
                // exists only from version 4 on, and relative dates only from version 2 on.
                bool staticSymbols = (version >= 3 ? outerBlock.GetAttribute("Type") == "Static" : false);
                // In the static form the root, months and count are not present in the file, so
                // they are set to empty or zero here.
                if (staticSymbols)
                {
                    // The count comes first and sizes the array. Exactly that many Symbol blocks
                    // must follow.
                    int numSymbols = XmlUtils.ReadIntElement(reader, "NumSymbols");
                    Symbols = new string[numSymbols];
                    for (int i = 0; i < numSymbols; i++)
                    {
                        using (XmlReadBlock innerBlock = new XmlReadBlock(reader, "Symbol"))
                        {
                            Symbols[i] = innerBlock.GetAttribute("Name");
                        }
                    }
                    Root = "";
                    EoxRoot = "";
                    NumContracts = 0;
                    Months = "";
                }
                else
                {
                    // Versions 1 and 2 have no Type attribute and land here, reading the root,
                    // months and count like a dynamic version 3 file.
                    Root = outerBlock.GetAttribute("Root");
                    EoxRoot = version >= 4 ? outerBlock.GetAttribute("EoxRoot") : "";
                    Months = outerBlock.GetAttribute("Months");
                    // NumContracts is a child element, read after the attributes of the outer
                    // block.
                    NumContracts = XmlUtils.ReadIntElement(reader, "NumContracts");
                    Symbols = new string[0];
                }

                // The dates follow the source fields in every version, which is the same order
                // Save writes them.
                int numDates = XmlUtils.ReadIntElement(reader, "NumDates");
                myAtDates = new AtDate[numDates];
                // Version 1 stores only absolute dates, with no Relative flag in front of each
                // one.
                if (version == 1)
                {
                    for (int i = 0; i < numDates; i++)
                    {
                        myAtDates[i] = new AbsoluteAtDate(XmlUtils.ReadDateTimeElement(reader, "AtDate"));
                        // After a round trip through the XML, MaxValue may come back with lost
                        // ticks, so it no longer equals MaxValue even though it prints the same.
                        // Comparing the text restores the exact value, so that BuildExpressions
                        // and Remove still treat it as having no date.
                        if (((AbsoluteAtDate)myAtDates[i]).DateTime.ToString() == System.DateTime.MaxValue.ToString())
                            myAtDates[i] = new AbsoluteAtDate(System.DateTime.MaxValue);
                    }
                }
                else
                {   
                    // From version 2 on, each date starts with a Relative flag that chooses
                    // between a unit and offset pair and an absolute date.
                    for (int i = 0; i < numDates; i++)
                    {
                        bool relative = XmlUtils.ReadBoolElement(reader, "Relative");
                        if (relative)
                        {
                            // Unit is stored as 0, 1 or 2 and turned back into 'D', 'W' or 'M'.
                            char unit = DecodeUnit(XmlUtils.ReadIntElement(reader, "Unit"));
                            int offset = XmlUtils.ReadIntElement(reader, "Offset");
                            myAtDates[i] = new RelativeAtDate(unit, offset);
                        }
                        else
                        {
                            // Same MaxValue text check as in the version 1 branch, for absolute
                            // dates in newer files.
                            myAtDates[i] = new AbsoluteAtDate(XmlUtils.ReadDateTimeElement(reader, "AtDate"));
                            if (((AbsoluteAtDate)myAtDates[i]).DateTime.ToString() == System.DateTime.MaxValue.ToString())
                                myAtDates[i] = new AbsoluteAtDate(System.DateTime.MaxValue);
                        }
                    }
                }
            }

            BuildExpressions();
        }

        /// <summary>
        /// Always writes version 4. The reader still accepts versions 1 to 4, so older files load
        /// and are saved back as version 4.
        /// </summary>
        public override void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
        {
            using (XmlWriteBlock outerBlock = new XmlWriteBlock(writer, "ForwardCurveGenerationSettings"))
            {
                writer.WriteAttributeString("Version", "4");
                // A non-empty Symbols array means the static form, in which root, months and count
                // are not written. On reload they come back empty or zero.
                writer.WriteAttributeString("Type", Symbols.Length > 0 ? "Static" : "Dynamic");

                if (Symbols.Length > 0)
                {
                    // The symbol count is written before the symbols because the reader uses it to
                    // size the array.
                    XmlUtils.WriteIntElement(writer, "NumSymbols", Symbols.Length);
                    for (int i = 0; i < Symbols.Length; i++)
                    {
                        using (XmlWriteBlock innerBlock = new XmlWriteBlock(writer, "Symbol"))
                        {
                            writer.WriteAttributeString("Name", Symbols[i]);
                        }
                    }
                }
                else
                {
                    writer.WriteAttributeString("Root", Root);
                    // EoxRoot is written in every dynamic save, but the reader takes it only from
                    // version 4 files.
                    writer.WriteAttributeString("EoxRoot", EoxRoot);
                    writer.WriteAttributeString("Months", Months);
                    XmlUtils.WriteIntElement(writer, "NumContracts", NumContracts);
                }

                // Each date writes its Relative flag first, then either Unit and Offset or AtDate,
                // matching the version 2 and later reader.
                XmlUtils.WriteIntElement(writer, "NumDates", myAtDates.Length);
                for (int i = 0; i < myAtDates.Length; i++)
                {
                    XmlUtils.WriteBoolElement(writer, "Relative", myAtDates[i].IsRelative);
                    if (myAtDates[i].IsRelative)
                    {
                        RelativeAtDate ratd = (RelativeAtDate)myAtDates[i];
                        // EncodeUnit accepts only 'D', 'W' and 'M'. The same codes are read back
                        // by DecodeUnit.
                        XmlUtils.WriteIntElement(writer, "Unit", EncodeUnit(ratd.Unit));
                        XmlUtils.WriteIntElement(writer, "Offset", ratd.Offset);
                    }
                    else
                    {
                        XmlUtils.WriteDateTimeElement(writer, "AtDate", myAtDates[i].DateTime);
                    }
                }
            }
        }
        
        /// <summary>
        /// The numeric codes are stored in saved files. DecodeUnit must stay its exact inverse, and
        /// any other unit fails the check.
        /// </summary>
        internal static int EncodeUnit(char unit)
        {
            // 'D', 'W' and 'M' map to 0, 1 and 2. The value after the failed check is returned
            // only if the check lets control continue.
            switch (unit)
            {
                case 'D': return 0;
                case 'W': return 1;
                case 'M': return 2;
                default: Param.Check(false); return -1;
            }
        }

        internal static char DecodeUnit(int unit)
        {
            // The inverse of EncodeUnit: 0, 1 and 2 give 'D', 'W' and 'M'.
            switch (unit)
            {
                case 0: return 'D';
                case 1: return 'W';
                case 2: return 'M';
                default: Param.Check(false); return 'X';
            }
        }

        /// <summary>
        /// Only forward curve layer objects can come from these settings, so any other layer object
        /// gives false without a lookup.
        /// </summary>
        public override bool IsGenerated(LayerObject layerObject)
        {
            if (layerObject is ForwardCurveLayerObject)
            {
                ForwardCurveLayerObject fcObj = (ForwardCurveLayerObject)layerObject;
                // Generated expressions begin with "="; the short name is compared without it.
                return IsGenerated("=" + fcObj.GetShortName());
            }
            else
                return false;
        }

        public override void Remove(LayerObject layerObject)
        {
            // Both checks must pass before the cast. The cast depends on the type check, since
            // IsGenerated already returns false for any other type.
            Param.Check(IsGenerated(layerObject));
            Param.Check(layerObject is ForwardCurveLayerObject);
            ForwardCurveLayerObject fcObj = (ForwardCurveLayerObject)layerObject;
            // Adds back the "=" that IsGenerated also adds, so the text matches the stored
            // expression.
            Remove("=" + fcObj.GetShortName());
        }

        public override void Remove(string expression)
        {
            Param.Check(IsGenerated(expression));
            // The expression is removed first. The matching date is then removed from myAtDates,
            // so the dates and expressions keep the same count.
            base.Remove(expression);

            //retrieve atd
            AtDate atd =  new AbsoluteAtDate(System.DateTime.MaxValue);
            // Reverses BuildExpressions by reading the text between the parentheses after "}". An
            // expression ending in "}" keeps the MaxValue date, which BuildExpressions writes
            // without a DAILY suffix. A "/" marks an absolute year/month/day, and anything else is
            // handed to RelativeAtDate.Parse. The parse must match the format built below, or the
            // Contains check fails.
            int index = expression.IndexOf("}");
            // The date is parsed only when some text follows the "}". An expression with no "}",
            // or one ending in "}", keeps the MaxValue date set above.
            if(index != - 1 && index != expression.Length-1)
            {
                // With ={'CL'/FGH/12}:DAILY(2020/3/5) this step gives ":DAILY(2020/3/5)", the next
                // one "2020/3/5)", and the one after that "2020/3/5".
                string s = expression.Substring(index+1);
                s = s.Substring(s.IndexOf("(")+1);
                s = s.Substring(0, s.IndexOf(")"));
                if(s.IndexOf("/") != -1) 
                {
                    // pos is the second "/". For "2020/3/5" the first slash is at 4 and pos is 6,
                    // giving year "2020", month "3" and day "5".
                    int pos = s.IndexOf("/",s.IndexOf("/")+1);
                    string year = s.Substring(0,s.IndexOf("/"));
                    string month = s.Substring(s.IndexOf("/")+1, pos-s.IndexOf("/")-1);
                    string day = s.Substring(pos+1);
                    // Only year, month and day are rebuilt, so a stored date matches here only if
                    // its time part is zero.
                    atd = new AbsoluteAtDate(new DateTime(int.Parse(year),int.Parse(month),int.Parse(day)));
                }
                else
                {
                    atd = RelativeAtDate.Parse(s);
                }
            }
            
            //remove atd from myAtDates
            ArrayList ats = new ArrayList(myAtDates);
            // ArrayList.Contains and Remove use Equals, so the parsed date must compare equal to
            // the stored one. Remove drops only the first match, so a date listed twice keeps one
            // copy.
            Param.Check(ats.Contains(atd));
            ats.Remove(atd);
            // A new array is built, so any other settings object that shares the old array through
            // the copy constructor keeps its dates.
            myAtDates = (AtDate[])ats.ToArray(typeof(AtDate));

        }

        /// <summary>
        /// Builds one expression per date, in myAtDates order. The symbol, root and Eox forms are
        /// tried in that order, and when all are empty the braces stay empty. A root with months
        /// "FGH" and 12 contracts gives ={'CL'/FGH/12}:DAILY(2020/3/5). NumContracts of zero leaves
        /// the count empty.
        /// </summary>
        private void BuildExpressions()
        {
            // Clears the inherited expression list first, so every rebuild starts from nothing and
            // the list stays parallel to myAtDates.
            myExpressions.Clear();
            // An empty date array gives no expressions, and Name stays singular.
            for (int i = 0; i < myAtDates.Length; i++)
            {
                AtDate atd = myAtDates[i];
                StringBuilder sb = new StringBuilder();
                sb.Append("={");

                if (Symbols.Length > 0)
                {
                    // Each symbol is quoted up to its first ":", and the rest is appended after
                    // the closing quote. For example, {"A:1","B"} gives ={'A':1,'B'}.
                    for (int j = 0; j < Symbols.Length; j++)
                    {
                        sb.Append("'");
                        string name = Symbols[j];
                        string Extra = "";
                        int index = name.IndexOf(":");
                        if (index != -1)
                        {
                            Extra = name.Substring(index);
                            name = name.Substring(0, index);
                        }
                        sb.Append(name);
                        sb.Append("'");
                        if (Extra.Length>0)
                        {
                            sb.Append(Extra);
                        }
                        if(j < Symbols.Length-1)
                            sb.Append(",");
                    }
                }
                else if(!Root.Equals(""))
                {
                    sb.Append("'");
                    sb.Append(Root);
                    sb.Append("'");
                    sb.Append("/");
                    sb.Append(Months);
                    sb.Append("/");
                    // A zero count leaves the text after the second "/" empty, for example
                    // ={'CL'/FGH/}.
                    if(NumContracts != 0)
                        sb.Append(NumContracts.ToString());
                }
                else if(!EoxRoot.Equals(""))
                {
                    sb.Append("'");
                    sb.Append(EoxRoot);
                    sb.Append("'");
                    sb.Append("/");
                    sb.Append("/");
                    if(NumContracts != 0)
                        sb.Append(NumContracts.ToString());
                }
                // The closing brace is written even when every source is empty, giving ={}.
                sb.Append("}");

                // DateTime.MaxValue means no date and gets no DAILY suffix. Remove relies on this
                // to map a bare expression back to MaxValue.
                if (atd.IsAbsolute)
                {
                    DateTime dt = atd.DateTime;
                    if(!dt.Equals(System.DateTime.MaxValue)) {
                        sb.Append(":");
                        sb.Append("DAILY(");
                        sb.Append(dt.Year);
                        sb.Append("/");
                        sb.Append(dt.Month);
                        sb.Append("/");
                        sb.Append(dt.Day);
                        sb.Append(")");
                    }
                }
                else
                {   //ALWAYS Relative
                    sb.Append(":");
                    sb.Append("DAILY(");
                    sb.Append(atd.ToString());
                    sb.Append(")");
                }
                myExpressions.Add(sb.ToString());
            }
        }

        /// <summary>
        /// The name is derived from the current expression count, so it changes after Remove.
        /// </summary>
        public override string Name
        {
            get
            {
                // Becomes plural when more than one expression, meaning more than one date, is
                // generated.
                return "Forward Curve" + (myExpressions.Count > 1 ? "s" : "");
            }
        }



        public override string Description
        {
            get { return Name; }
        }

        /// <summary>
        /// Returns the stored array itself, not a copy. The copy constructor relies on this to
        /// share the dates.
        /// </summary>
        public AtDate[] AtDates
        {
            get { return myAtDates; }
        }
    }



    /// <summary>
    /// Settings for the spread between two forward curves at each chosen date: the first curve
    /// minus the second, each optionally scaled by its multiplier.
    /// </summary>
    [Serializable]
    public class ForwardCurvesSpreadGenerationSettings : GenerationSettingsBase
    {
        /// <summary>
        /// The fields ending in 1 describe the first curve and those ending in 2 the second. Months
        /// and NumContracts apply to both.
        /// </summary>
        public readonly string Root1;
        public readonly string Root2;
        public readonly string EoxRoot1;
        public readonly string EoxRoot2;
        public readonly int NumContracts;
        public readonly string Months;
        public readonly string[] Symbols1;
        public readonly string[] Symbols2;
        /// <summary>
        /// Zero means no alignment suffix. Any other value is appended as ":n" after each quoted
        /// root, and after each symbol that has no suffix of its own.
        /// </summary>
        public readonly int Alignment;
        /// <summary>
        /// When true, the multipliers are left out of the expression but are still saved and
        /// loaded.
        /// </summary>
        public readonly bool DefaultMultipliers;
        public readonly double Multiplier1;
        public readonly double Multiplier2;

        private AtDate[] myAtDates;



        /// <summary>
        /// Root-based spread. The symbol arrays are set to empty arrays before BuildExpressions,
        /// which reads Symbols1.Length.
        /// </summary>
        public ForwardCurvesSpreadGenerationSettings(string root1, string root2, int numContracts, string months, AtDate[] atDates, int alignment, bool defaultMultipliers, double multiplier1, double multiplier2)
        {
            Root1 = root1;
            Root2 = root2;
            EoxRoot1 = "";
            EoxRoot2 = "";
            NumContracts = numContracts;
            Months = months;

            myAtDates = atDates;

            Alignment = alignment;
            DefaultMultipliers = defaultMultipliers;
            Multiplier1 = multiplier1;
            Multiplier2 = multiplier2;

            Symbols1 = new string[0];
            Symbols2 = new string[0];

            BuildExpressions();
        }

        /// <summary>
        /// Eox spread. Months is set to "", so BuildForRoot writes nothing between the two slashes.
        /// </summary>
        public ForwardCurvesSpreadGenerationSettings(string eoxRoot1, string eoxRoot2, int numContracts, AtDate[] atDates, int alignment, bool defaultMultipliers, double multiplier1, double multiplier2)
        {
            EoxRoot1 = eoxRoot1;
            EoxRoot2 = eoxRoot2;
            Root1 = "";
            Root2 = "";
            NumContracts = numContracts;
            Months = "";

            myAtDates = atDates;

            Alignment = alignment;
            DefaultMultipliers = defaultMultipliers;
            Multiplier1 = multiplier1;
            Multiplier2 = multiplier2;

            Symbols1 = new string[0];
            Symbols2 = new string[0];

            BuildExpressions();
        }

        /// <summary>
        /// Explicit lists for both curves. The form is chosen by Symbols1 alone, so Symbols2 is
        /// used only when Symbols1 is non-empty.
        /// </summary>
        public ForwardCurvesSpreadGenerationSettings(string[] symbols1, string[] symbols2, AtDate[] atDates, int alignment, bool defaultMultipliers, double multiplier1, double multiplier2)
        {
            Symbols1 = symbols1;
            Symbols2 = symbols2;
            Root1 = "";
            Root2 = "";
            EoxRoot1 = "";
            EoxRoot2 = "";
            NumContracts = 0;
            Months = "";

            myAtDates = atDates;

            Alignment = alignment;
            DefaultMultipliers = defaultMultipliers;
            Multiplier1 = multiplier1;
            Multiplier2 = multiplier2;

            BuildExpressions();
        }

        public ForwardCurvesSpreadGenerationSettings(ForwardCurvesSpreadGenerationSettings other)
        {
            Root1 = other.Root1;
            Root2 = other.Root2;
            EoxRoot1 = other.EoxRoot1;
            EoxRoot2 = other.EoxRoot2;
            NumContracts = other.NumContracts;
            Months = other.Months;
            Symbols1 = new string[other.Symbols1.Length];
            Array.Copy(other.Symbols1, Symbols1, other.Symbols1.Length);
            Symbols2 = new string[other.Symbols2.Length];
            Array.Copy(other.Symbols2, Symbols2, other.Symbols2.Length);

            // The date array is shared with the source object, as in the single-curve copy
            // constructor, and Remove replaces it instead of changing it.
            myAtDates = other.AtDates;

            Alignment = other.Alignment;
            DefaultMultipliers = other.DefaultMultipliers;
            Multiplier1 = other.Multiplier1;
            Multiplier2 = other.Multiplier2;

            BuildExpressions();
        }

        public override GenerationSettings Copy()
        {
            return new ForwardCurvesSpreadGenerationSettings(this);
        }

        public ForwardCurvesSpreadGenerationSettings(XmlReader reader)
            : base(reader)
        {
            // Uses the same outer element name as the single-curve settings. The class that reads
            // the block decides how its contents are understood.
            using (XmlReadBlock outerBlock = new XmlReadBlock(reader, "ForwardCurveGenerationSettings"))
            {
                int version = int.Parse(outerBlock.GetAttribute("Version"));
                Param.Check(version == 1 || version == 2 || version == 3 || version == 4);

                // Only version 3 and later files carry a Type attribute. Older files are read as
                // root based.
                bool staticSymbols = (version >= 3 ? outerBlock.GetAttribute("Type") == "Static" : false);
                if (staticSymbols)
                {
                    int numSymbols = XmlUtils.ReadIntElement(reader, "NumSymbols");
                    Symbols1 = new string[numSymbols];
                    for (int i = 0; i < numSymbols; i++)
                    {
                        using (XmlReadBlock innerBlock = new XmlReadBlock(reader, "Symbol"))
                        {
                            Symbols1[i] = innerBlock.GetAttribute("Name");
                        }
                    }

                    // Reads two NumSymbols blocks in a row, in the order Save writes them.
                    // Symbols1 comes first, and the order must stay in step.
                    int numSymbols2 = XmlUtils.ReadIntElement(reader, "NumSymbols");
                    Symbols2 = new string[numSymbols2];
                    for (int i = 0; i < numSymbols2; i++)
                    {
                        using (XmlReadBlock innerBlock = new XmlReadBlock(reader, "Symbol"))
                        {
                            Symbols2[i] = innerBlock.GetAttribute("Name");
                        }
                    }
                    Root1 = "";
                    Root2 = "";
                    EoxRoot1 = "";
                    EoxRoot2 = "";
                    NumContracts = 0;
                    Months = "";
                }
                else
                {
                    // Versions 1 to 3 have no Eox roots, so those fields are set to "" and the
                    // spread falls back to Root1 and Root2.
                    Root1 = outerBlock.GetAttribute("Root1");
                    Root2 = outerBlock.GetAttribute("Root2");
                    EoxRoot1 = version >= 4 ? outerBlock.GetAttribute("EoxRoot1") : "";
                    EoxRoot2 = version >= 4 ? outerBlock.GetAttribute("EoxRoot2") : "";
                    Months = outerBlock.GetAttribute("Months");
                    NumContracts = XmlUtils.ReadIntElement(reader, "NumContracts");
                    Symbols1 = new string[0];
                    Symbols2 = new string[0];
                }

                // The dates are read the same way as in the single-curve reader, with the same
                // MaxValue text check and unit codes.
                int numDates = XmlUtils.ReadIntElement(reader, "NumDates");
                myAtDates = new AtDate[numDates];
                if (version == 1)
                {
                    for (int i = 0; i < numDates; i++)
                    {
                        myAtDates[i] = new AbsoluteAtDate(XmlUtils.ReadDateTimeElement(reader, "AtDate"));
                        if (((AbsoluteAtDate)myAtDates[i]).DateTime.ToString() == System.DateTime.MaxValue.ToString())
                            myAtDates[i] = new AbsoluteAtDate(System.DateTime.MaxValue);
                    }
                }
                else
                {
                    for (int i = 0; i < numDates; i++)
                    {
                        bool relative = XmlUtils.ReadBoolElement(reader, "Relative");
                        if (relative)
                        {
                            // The unit codes are shared with ForwardCurvesGenerationSettings, so
                            // both kinds of settings file use the same numbers.
                            char unit = ForwardCurvesGenerationSettings.DecodeUnit(XmlUtils.ReadIntElement(reader, "Unit"));
                            int offset = XmlUtils.ReadIntElement(reader, "Offset");
                            myAtDates[i] = new RelativeAtDate(unit, offset);
                        }
                        else
                        {
                            myAtDates[i] = new AbsoluteAtDate(XmlUtils.ReadDateTimeElement(reader, "AtDate"));
                            if (((AbsoluteAtDate)myAtDates[i]).DateTime.ToString() == System.DateTime.MaxValue.ToString())
                                myAtDates[i] = new AbsoluteAtDate(System.DateTime.MaxValue);
                        }
                    }
                }
                // The spread fields come after the dates in every version, matching the order Save
                // writes them.
                Alignment = XmlUtils.ReadIntElement(reader, "Alignment");
                DefaultMultipliers = XmlUtils.ReadBoolElement(reader, "DefaultMultipliers");
                Multiplier1 = XmlUtils.ReadDoubleElement(reader, "Multiplier1");
                Multiplier2 = XmlUtils.ReadDoubleElement(reader, "Multiplier2");
            }
            BuildExpressions();
        }

        public override void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
        {
            using (XmlWriteBlock outerBlock = new XmlWriteBlock(writer, "ForwardCurveGenerationSettings"))
            {
                // Writes version 4 with the same Type rule as the single-curve Save, decided by
                // Symbols1 alone.
                writer.WriteAttributeString("Version", "4");
                writer.WriteAttributeString("Type", Symbols1.Length > 0 ? "Static" : "Dynamic");

                if (Symbols1.Length > 0)
                {
                    XmlUtils.WriteIntElement(writer, "NumSymbols", Symbols1.Length);
                    for (int i = 0; i < Symbols1.Length; i++)
                    {
                        using (XmlWriteBlock innerBlock = new XmlWriteBlock(writer, "Symbol"))
                        {
                            writer.WriteAttributeString("Name", Symbols1[i]);
                        }
                    }

                    // The second list follows the first under the same NumSymbols element name.
                    // The reader tells them apart only by their order.
                    XmlUtils.WriteIntElement(writer, "NumSymbols", Symbols2.Length);
                    for (int i = 0; i < Symbols2.Length; i++)
                    {
                        using (XmlWriteBlock innerBlock = new XmlWriteBlock(writer, "Symbol"))
                        {
                            writer.WriteAttributeString("Name", Symbols2[i]);
                        }
                    }
                }
                else
                {
                    writer.WriteAttributeString("Root1", Root1);
                    writer.WriteAttributeString("Root2", Root2);
                    writer.WriteAttributeString("EoxRoot1", EoxRoot1);
                    writer.WriteAttributeString("EoxRoot2", EoxRoot2);
                    writer.WriteAttributeString("Months", Months);
                    XmlUtils.WriteIntElement(writer, "NumContracts", NumContracts);
                }

                XmlUtils.WriteIntElement(writer, "NumDates", myAtDates.Length);
                for (int i = 0; i < myAtDates.Length; i++)
                {
                    XmlUtils.WriteBoolElement(writer, "Relative", myAtDates[i].IsRelative);
                    if (myAtDates[i].IsRelative)
                    {
                        RelativeAtDate ratd = (RelativeAtDate)myAtDates[i];
                        XmlUtils.WriteIntElement(writer, "Unit", ForwardCurvesGenerationSettings.EncodeUnit(ratd.Unit));
                        XmlUtils.WriteIntElement(writer, "Offset", ratd.Offset);
                    }
                    else
                    {
                        XmlUtils.WriteDateTimeElement(writer, "AtDate", myAtDates[i].DateTime);
                    }
                }
                // These four elements come after the dates, which is where the reader expects
                // them.
                XmlUtils.WriteIntElement(writer, "Alignment", Alignment);
                XmlUtils.WriteBoolElement(writer, "DefaultMultipliers", DefaultMultipliers);
                XmlUtils.WriteDoubleElement(writer, "Multiplier1", Multiplier1);
                XmlUtils.WriteDoubleElement(writer, "Multiplier2", Multiplier2);
            }
        }

        /// <summary>
        /// Recognises only chart data source layer objects. Any other type gives false.
        /// </summary>
        public override bool IsGenerated(LayerObject layerObject)
        {
            if (layerObject is ChartDataSourceLayerObject)
            {
                ChartDataSourceLayerObject cdsObj = (ChartDataSourceLayerObject)layerObject;
                return IsGenerated("=" + cdsObj.GetShortName());
            }
            else
                return false;
        }

        public override void Remove(LayerObject layerObject)
        {
            Param.Check(IsGenerated(layerObject));
            Param.Check(layerObject is ChartDataSourceLayerObject);
            ChartDataSourceLayerObject cdsObj = (ChartDataSourceLayerObject)layerObject;
            Remove("=" + cdsObj.GetShortName());
        }

        public override void Remove(string expression)
        {
            Param.Check(IsGenerated(expression));
            // As in the single-curve Remove, the expression goes first and then its date, so the
            // counts stay equal.
            base.Remove(expression);

            //retrieve atd
            AtDate atd = new AbsoluteAtDate(System.DateTime.MaxValue);
            // With ={'CL'/Z/}-{'HO'/Z/} the character after the first "}" is "-", so the date
            // stays MaxValue and the string is not parsed.
            int index = expression.IndexOf("}");
            // The "-" check covers a first operand with no date suffix: the text after the first
            // "}" is then the spread operator, so the date stays MaxValue. When the first operand
            // has a date, the date is read from the first operand only, which BuildExpressions
            // always gives the same date as the second.
            if (index != -1 && index != expression.Length - 1 && expression.Substring(index + 1, 1) != "-")
            {
                string s = expression.Substring(index + 1);
                s = s.Substring(s.IndexOf("(") + 1);
                s = s.Substring(0, s.IndexOf(")"));
                if (s.IndexOf("/") != -1)
                {
                    // Same year/month/day split as the single-curve Remove. For "2020/3/5" the
                    // result is 2020, 3 and 5.
                    int pos = s.IndexOf("/", s.IndexOf("/") + 1);
                    string year = s.Substring(0, s.IndexOf("/"));
                    string month = s.Substring(s.IndexOf("/") + 1, pos - s.IndexOf("/") - 1);
                    string day = s.Substring(pos + 1);
                    atd = new AbsoluteAtDate(new DateTime(int.Parse(year), int.Parse(month), int.Parse(day)));
                }
                else
                {
                    atd = RelativeAtDate.Parse(s);
                }
            }

            //remove atd from myAtDates
            ArrayList ats = new ArrayList(myAtDates);
            // The parsed date must equal one in myAtDates under Equals, or the check fails after
            // the expression has already been removed.
            Param.Check(ats.Contains(atd));
            ats.Remove(atd);
            myAtDates = (AtDate[])ats.ToArray(typeof(AtDate));

        }

        /// <summary>
        /// Writes the date suffix for one operand. The MaxValue date gives no suffix, and any other
        /// date gives ":DAILY(...)".
        /// </summary>
        private void BuildForAtDate(AtDate atd, StringBuilder sb)
        {
            if (atd.IsAbsolute)
            {
                DateTime dt = atd.DateTime;
                if (!dt.Equals(System.DateTime.MaxValue))
                {
                    sb.Append(":");
                    sb.Append("DAILY(");
                    sb.Append(dt.Year);
                    sb.Append("/");
                    sb.Append(dt.Month);
                    sb.Append("/");
                    sb.Append(dt.Day);
                    sb.Append(")");
                }
            }
            else
            {   //ALWAYS Relative
                sb.Append(":");
                sb.Append("DAILY(");
                sb.Append(atd.ToString());
                sb.Append(")");
            }
        }

        /// <summary>
        /// A symbol's own ":" suffix takes priority over Alignment. With Alignment 2, {"A","B:1"}
        /// gives {'A':2,'B':1}.
        /// </summary>
        private void BuildForSymbols(string[] symbols, AtDate atd, StringBuilder sb)
        {
            sb.Append("{");
            for (int j = 0; j < symbols.Length; j++)
            {
                sb.Append("'");
                string name = symbols[j];
                string Extra = "";
                int index = name.IndexOf(":");
                if (index != -1)
                {
                    Extra = name.Substring(index);
                    name = name.Substring(0, index);
                }
                sb.Append(name);
                sb.Append("'");
                if (Extra.Length > 0)
                {
                    sb.Append(Extra);
                }
                else if (Alignment != 0)
                {
                    sb.Append(":");
                    sb.Append(Alignment);
                }
                // Commas go between the symbols only, never after the last one.
                if (j < symbols.Length - 1)
                    sb.Append(",");
            }
            sb.Append("}");
            // The date suffix follows the closing brace, so each operand carries its own copy of
            // the same date.
            BuildForAtDate(atd, sb);
        }

        /// <summary>
        /// Alignment comes right after the quoted root and before the months, matching the
        /// per-symbol suffix form.
        /// </summary>
        private void BuildForRoot(string root, AtDate atd, StringBuilder sb)
        {
            // With root "CL", Alignment 1, months "Z" and 3 contracts, this writes {'CL':1/Z/3},
            // followed by the date suffix.
            sb.Append("{");
            sb.Append("'");
            sb.Append(root);
            sb.Append("'");
            if (Alignment != 0)
            {
                sb.Append(":");
                sb.Append(Alignment);
            }
            sb.Append("/");
            sb.Append(Months);
            sb.Append("/");
            // A zero count leaves the text after the last slash empty, as in the single-curve
            // expressions.
            if (NumContracts != 0)
                sb.Append(NumContracts.ToString());
            sb.Append("}");
            BuildForAtDate(atd, sb);
        }

        /// <summary>
        /// Builds one expression per date in the form =[m1*]left-[m2*]right. With multipliers 1 and
        /// 2, roots CL and HO, months "Z", 3 contracts and 2020/3/5 it gives
        /// =1*{'CL'/Z/3}:DAILY(2020/3/5)-2*{'HO'/Z/3}:DAILY(2020/3/5). Unlike the single-curve
        /// class, the Eox root is checked before the plain root, and an empty plain root still
        /// produces {''/...}.
        /// </summary>
        private void BuildExpressions()
        {
            myExpressions.Clear();
            for (int i = 0; i < myAtDates.Length; i++)
            {
                AtDate atd = myAtDates[i];
                StringBuilder sb = new StringBuilder();
                sb.Append("=");
                // Multipliers are written only when not using defaults. A double's ToString uses
                // the current culture, so the decimal separator in the expression follows it.
                if (!DefaultMultipliers)
                {
                    sb.Append(Multiplier1);
                    sb.Append("*");
                }
                if (Symbols1.Length > 0)
                {
                    BuildForSymbols(Symbols1, atd, sb);
                }
                else if (!EoxRoot1.Equals(""))
                {
                    BuildForRoot(EoxRoot1, atd, sb);
                }
                else
                {
                    BuildForRoot(Root1, atd, sb);
                }
                // The operator between the two operands. The spread Remove looks for it to tell
                // that the first operand has no date.
                sb.Append("-");
                if (!DefaultMultipliers)
                {
                    sb.Append(Multiplier2);
                    sb.Append("*");
                }
                // Tests Symbols1, not Symbols2, so both sides are always built the same way, as
                // symbol lists or as roots. This matches Save, which stores Symbols2 only when
                // Symbols1 is non-empty.
                if (Symbols1.Length > 0)
                {
                    BuildForSymbols(Symbols2, atd, sb);
                }
                else if (!EoxRoot2.Equals(""))
                {
                    BuildForRoot(EoxRoot2, atd, sb);
                }
                else
                {
                    BuildForRoot(Root2, atd, sb);
                }
                myExpressions.Add(sb.ToString());
            }
        }

        /// <summary>
        /// Plural when more than one date, and so more than one spread expression, is generated.
        /// </summary>
        public override string Name
        {
            get
            {
                return "Forward Curve Spread" + (myExpressions.Count > 1 ? "s" : "");
            }
        }



        public override string Description
        {
            get { return Name; }
        }

        /// <summary>
        /// Returns the stored array, which the copy constructor shares.
        /// </summary>
        public AtDate[] AtDates
        {
            get { return myAtDates; }
        }

    }

    /// EOX Utilities 
    public class EOX
    {
        // doesn't handle quoted strings in general
        private static string withoutQuotes(string s)
        {
            // A string that starts with a quote is taken to be quoted at both ends, so its first
            // and last characters are dropped. Otherwise the string is wrapped in quotes and then
            // unwrapped, so it comes back unchanged. For example, "'CLM-EOX'" gives "CLM-EOX".
            string quotedS = s.StartsWith("'") ? s : "'" + s + "'";
            return quotedS.Substring(1, quotedS.Length - 2);
        }

        /// <summary>
        /// The input is upper-cased before the quotes are stripped, so the lookup is
        /// case-insensitive.
        /// </summary>
        public static string GetRoot(string root)
        {
            // Drops the last four characters, which IsEox requires to be "-EOX"; with "'CLM-EOX'"
            // this gives "CLM". A string shorter than four characters throws.
            string parameter = withoutQuotes(root.ToUpper());
            // Does not check the suffix itself. Callers are expected to pass only roots that IsEox
            // accepts.
            return parameter.Substring(0, parameter.Length - 4);
        }

        /// <summary>
        /// Splits the root into the part before the term code. A three-character root keeps two
        /// characters ("CLM" gives "CL"), and four- and five-character roots keep three. The last
        /// two branches return the same thing because a five-character root ends in a two-character
        /// quarter code.
        /// </summary>
        public static string GetPartialRoot(string fullRoot)
        {
            string root = GetRoot(fullRoot);

            // A three-character root has a one-character term code, so the first two characters
            // form the partial root.
            if (root.Length == 3)
            {
                return root.Substring(0, 2);
            }
            else if (root.Length == 4)
            {
                return root.Substring(0, 3);
            }
            else
            {
                return root.Substring(0, 3);
            }
        }

        /// <summary>
        /// Mirror of GetPartialRoot. It returns the last character of a three- or four-character
        /// root, and characters 4 and 5 of a longer root ("ABCQ2" gives "Q2"). A root shorter than
        /// three characters throws.
        /// </summary>
        public static string GetTermCode(string fullRoot)
        {
            // Every branch works on the root without "-EOX", in upper case.
            string root = GetRoot(fullRoot);

            if (root.Length == 3)
            {
                char c = root.ToCharArray()[2];
                return c.ToString();
            }
            else if (root.Length == 4)
            {
                char c = root.ToCharArray()[3];
                return c.ToString();
            }
            else
            {
                // Five-character roots end in a quarter code such as "Q2", so both characters are
                // returned.
                char c = root.ToCharArray()[3];
                char d = root.ToCharArray()[4];
                return c.ToString() + d.ToString();
            }
        }

        /// <summary>
        /// Accepts only "-EOX" roots whose term code matches the root length. Three characters must
        /// end in M, C, W or S. Four characters may also end in X. Five characters must end in Q
        /// followed by 1 to 4. Any other length is rejected, so GetRoot, GetPartialRoot and
        /// GetTermCode are only meaningful on input this accepts.
        /// </summary>
        public static bool IsEox(string root)
        {
            // Upper-casing first means "clm-eox" is accepted the same way as "CLM-EOX".
            string parameter = withoutQuotes(root.ToUpper());
            if (!parameter.EndsWith("-EOX")) return false;

            // The part before "-EOX". Its length chooses the branch, so "CLM-EOX" is checked as
            // the three-character root "CLM".
            string fullRoot = parameter.Substring(0, parameter.Length - 4);

            if (fullRoot.Length == 3)
            {
                char s = fullRoot.ToCharArray()[2];
                return s == 'M' || s == 'C' || s == 'W' || s == 'S';
            }
            else if (fullRoot.Length == 4)
            {
                char s = fullRoot.ToCharArray()[3];
                // Four-character roots accept the same codes as three-character ones, plus 'X'.
                // For example, "ABCX" passes and "ABC3" does not.
                return s == 'M' || s == 'C' || s == 'W' || s == 'S' || s == 'X';
            }
            else if (fullRoot.Length == 5)
            {
                // For five characters only the last two are checked. "ABCQ4" passes, while "ABCQ5"
                // and "ABCM1" fail.
                char x = fullRoot.ToCharArray()[3];
                char y = fullRoot.ToCharArray()[4];
                return x == 'Q' && (y >= '1' && y <= '4');
            }
            else
            {
                // Roots of other lengths are rejected, so the Substring and index calls in
                // GetPartialRoot and GetTermCode stay in range for input this accepts.
                return false;
            }
        }
    }

}
