/*
 * Stores an enum's name and its values in the order they are added, numbering each value from a
 * private counter that starts at zero. ToString renders the whole enum as a braced,
 * comma-separated literal.
 */
using System;
using System.Collections;
using System.Text;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage
{
	[Serializable]
	public class EnumDeclaration : CollectionBase 
	{
		public Identifier	EnumName;
		private int			nextValue;

		public EnumDeclaration(Identifier enumName)
		{
			EnumName = enumName;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("enum " + EnumName.Name + " = { ");

			for (int i = 0; i < List.Count; i++)
			{
				EnumValueDeclaration v = this[i];
				sb.Append(v.ToString());
				if (i < List.Count-1)
					sb.Append(", ");
			}

			sb.Append(" } ");
			return sb.ToString();
		}
		
		public void Add(Identifier enumValueName)
		{
			// Values are numbered 0, 1, 2 in the order added; a repeated name is not rejected and
			// simply gets the next number.
			EnumValueDeclaration ev = new EnumValueDeclaration(enumValueName, nextValue++);
			List.Add(ev);
		}

		public EnumValueDeclaration this[int index]
		{
			get { return (EnumValueDeclaration)List[index]; }
		}

		/// <summary>
		/// Linear search by name that returns the first match, or null when no value has that name.
		/// </summary>
		public EnumValueDeclaration this[string enumValueName]
		{
			get 
			{ 
				for(int i=0;i<List.Count;i++)
				{
					EnumValueDeclaration ev = this[i];
					if (ev.EnumValueName.Name == enumValueName)
					{
						return ev;
					}
				}
				return null;
			}
		}
	}
}
