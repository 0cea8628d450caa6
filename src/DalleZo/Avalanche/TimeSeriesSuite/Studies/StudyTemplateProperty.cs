/*
 * Defines the editable parameters of a study template: a named property per kind (enum, integer,
 * double, data source with fields, single field), each holding a default value and, for the
 * numeric kinds, a minimum and maximum. InitFrom copies these settings from another property of
 * the same kind unless that source is marked ReadOnly. DataSourceAndFieldsProperty repeats this
 * for each of its fields by position. Implicit conversions let the four wrapped kinds be passed
 * wherever a StudyTemplateField is expected.
 */
using System;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DalleZo.Avalanche.Charts;
using DalleZo.Serialization.CleanXml;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
	[Serializable]
	public abstract class StudyTemplateProperty
	{
		public string Name;
		/// <summary>
		/// NonSerialized keeps ReadOnly out of binary serialization, so a binary round trip
		/// restores it as false.
		/// </summary>
		[CleanXmlSerializable, NonSerialized]
		public bool ReadOnly;
		public abstract void InitFrom(StudyTemplateProperty other);
	}

	[Serializable]
	public class EnumProperty : StudyTemplateProperty
	{
		public EnumValue DefaultValue;

		public static implicit operator StudyTemplateField(EnumProperty p)
		{
			return new StudyTemplateField(p);
		}

		public override void InitFrom(StudyTemplateProperty other)
		{
			// The check is on the source: a ReadOnly source is skipped and this property keeps its
			// values, and a source of another type throws InvalidCastException. Default values are
			// copied by reference, so both properties then share one value object; each InitFrom
			// below works the same way.
			if (!other.ReadOnly)
			{
				EnumProperty e = (EnumProperty) other;
				DefaultValue = e.DefaultValue;
			}
		}
	}

	[Serializable]
	public class EnumValue : StudyTemplatePropertyValue
	{
		public string Name;
		public string Value;

		public EnumValue()
		{ }

		public EnumValue(string enumName, string enumValue)
		{
			Name = enumName;
			Value = enumValue;
		}

		public override string ToString()
		{
			return Value.ToUpper(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Name must match exactly while Value ignores case, so ("Mode", "sma") equals ("Mode",
		/// "SMA"); GetHashCode upper-cases Value the same way so equal values hash alike.
		/// </summary>
		public override bool Equals(object obj)
		{
			EnumValue other = obj as EnumValue;
			if (other == null)
				return false;
			return ((Name == other.Name) &&
				(Value.ToUpper(CultureInfo.InvariantCulture) == other.Value.ToUpper(CultureInfo.InvariantCulture)));
		}

		public override int GetHashCode()
		{
			return Name.GetHashCode() + Value.ToUpper(CultureInfo.InvariantCulture).GetHashCode();
		}
	}

	[Serializable]
	public class IntProperty : StudyTemplateProperty
	{
		public IntValue DefaultValue;
		/// <summary>
		/// OptionalField lets binary streams written without this member still load, leaving it
		/// false.
		/// </summary>
		[OptionalField]
		public bool NonEnterable;
		/// <summary>
		/// Limits default to the full int range, so a property is unbounded until they are set or
		/// copied by InitFrom.
		/// </summary>
		public int MinimumValue = int.MinValue;
		public int MaximumValue = int.MaxValue;
		public static implicit operator StudyTemplateField(IntProperty p)
		{
			return new StudyTemplateField(p);
		}

		public override void InitFrom(StudyTemplateProperty other)
		{
			if (!other.ReadOnly)
			{
				IntProperty ip = (IntProperty) other;
				DefaultValue = ip.DefaultValue;
				MinimumValue = ip.MinimumValue;
				MaximumValue = ip.MaximumValue;
				NonEnterable = ip.NonEnterable;
			}
		}
	}

	[Serializable]
	public class IntValue : StudyTemplatePropertyValue
	{
		public int Value;
		
		public IntValue()
		{ }
		
		public IntValue(int val)
		{
			this.Value = val;
		}
	}

	[Serializable]
	public class DoubleValue : StudyTemplatePropertyValue
	{
		public double Value;

		public DoubleValue()
		{ }
		
		public DoubleValue(double val)
		{
			this.Value = val;
		}
	}

	[Serializable]
	public class DoubleProperty : StudyTemplateProperty
	{
		public DoubleValue DefaultValue;
		public double MinimumValue = double.MinValue;
		public double MaximumValue = double.MaxValue;

		public static implicit operator StudyTemplateField(DoubleProperty p)
		{
			return new StudyTemplateField(p);
		}

		public override void InitFrom(StudyTemplateProperty other)
		{
			if (!other.ReadOnly)
			{
				DoubleProperty dp = (DoubleProperty) other;
				DefaultValue = dp.DefaultValue;
				MinimumValue = dp.MinimumValue;
				MaximumValue = dp.MaximumValue;
			}
		}

	}

	[Serializable]
	public class DataSourceAndFieldsProperty : StudyTemplateProperty
	{
		public SymbolName DefaultValue;
		public FieldsCollection Fields = new FieldsCollection();

		public static implicit operator StudyTemplateField(DataSourceAndFieldsProperty p)
		{
			return new StudyTemplateField(p);
		}

		public override void InitFrom(StudyTemplateProperty other)
		{
			if (!other.ReadOnly)
			{
				DataSourceAndFieldsProperty dfp = (DataSourceAndFieldsProperty) other;
				DefaultValue = dfp.DefaultValue;
				// Fields are paired by index over this collection's count: extra source fields are
				// ignored, a shorter source list throws on the missing index, and each pair
				// applies its own ReadOnly check.
				for (int fi = 0; fi < Fields.Count; fi++)
					Fields[fi].InitFrom(dfp.Fields[fi]);
			}
		}
	}

	[Serializable]
	public class FieldProperty : StudyTemplateProperty
	{
		public string DefaultValue;

		public FieldProperty()
		{ }

		public FieldProperty(string name, string defaultValue)
		{
			this.Name = name;
			this.DefaultValue = defaultValue;
		}

		public override void InitFrom(StudyTemplateProperty other)
		{
			if (!other.ReadOnly)
			{
				FieldProperty fp = (FieldProperty) other;
				DefaultValue = fp.DefaultValue;
			}
		}
	}
}
