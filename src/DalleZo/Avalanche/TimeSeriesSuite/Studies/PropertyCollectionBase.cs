/*
 * Provides typed collections of study template entries on top of CollectionBase, with a shared
 * base that binary-serializes the whole list as a single array stored under "Data".
 * FieldsCollection holds FieldProperty items; StudyTemplateFields holds StudyTemplateField
 * structs, each wrapping one property. Both look items up by position or by exact, case-sensitive
 * Name.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DalleZo.Utility;
using DalleZo.Serialization.CleanXml;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
	public abstract class MyCollectionBase : CollectionBase, ISerializable
	{
		public MyCollectionBase()
		{}

		/// <summary>
		/// Each derived class needs its own (info, context) constructor forwarding here, as both
		/// below have, or deserialization cannot construct it.
		/// </summary>
		protected MyCollectionBase(SerializationInfo info, StreamingContext context)
		{
			InnerList.AddRange((object[])info.GetValue("Data", typeof(object)));
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Data", InnerList.ToArray());
		}
	}

	[Serializable]
	public class FieldsCollection : MyCollectionBase
	{
		public FieldsCollection()
		{}

		public FieldsCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{}

		public void Add(FieldProperty f)
		{
			List.Add(f);
		}

		public FieldProperty this[int index]
		{
			get
			{
				return (FieldProperty)List[index];
			}
		}

		public FieldProperty this[string name]
		{
			get
			{
				foreach (FieldProperty f in List)
					if (f.Name == name)
						return f;
				return null;
			}
		}
	}

	[Serializable]
	public struct StudyTemplateField
	{
		/// <summary>
		/// These attributes tell XmlSerializer which concrete types may appear in Value; a property
		/// of any other type, such as FieldProperty, cannot be written through this field.
		/// </summary>
		[XmlElement(typeof(EnumProperty)), XmlElement(typeof(IntProperty)),
		XmlElement(typeof(DataSourceAndFieldsProperty)), XmlElement(typeof(DoubleProperty))]
		public StudyTemplateProperty Value;

		public StudyTemplateField(IntProperty fld)
		{
			Value = fld;
		}

		public StudyTemplateField(DoubleProperty fld)
		{
			Value = fld;
		}

		public StudyTemplateField(DataSourceAndFieldsProperty fld)
		{
			Value = fld;
		}

		public StudyTemplateField(EnumProperty fld)
		{
			Value = fld;
		}

		public StudyTemplateField(object dummy)
		{
			Value = null;
		}
	}

	[Serializable]
	public class StudyTemplateFields : MyCollectionBase
	{
		public StudyTemplateFields()
		{}

		public StudyTemplateFields(SerializationInfo info, StreamingContext context) : base(info, context)
		{}

		public void Add(StudyTemplateField f)
		{
			List.Add(f);
		}

		public StudyTemplateField this[int index]
		{
			get
			{
				return (StudyTemplateField)List[index];
			}
			set
			{
				List[index] = value;
			}
		}
		
		public StudyTemplateField this[string name]
		{
			get
			{
				foreach (StudyTemplateField f in List)
				{
					StudyTemplateProperty prop = f.Value;
					if (prop.Name == name)
						return f;
				}
				// A missing name returns a default struct whose Value is null; since the result is
				// a copy, reassigning its Value leaves the stored entry unchanged, while changing
				// members of a non-null Value affects it.
				return new StudyTemplateField();
			}
		}
	}
}
