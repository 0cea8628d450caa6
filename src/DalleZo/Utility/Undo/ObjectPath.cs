/*
 * Addresses an object as an index into a list of top objects plus a chain of sub-object names,
 * written as text such as "2/a/b" and read back by Parse; the shared NullPath instance stands for
 * null.
 */
using System;
using System.Collections;

namespace DalleZo.Utility.Undo
{
	public class ObjectPath
	{
		/// <summary>
		/// Null path points to the null object
		/// </summary>
		public static readonly ObjectPath NullPath = new ObjectPath();

		

		public int TopObject;

		public ArrayList PathElements = new ArrayList();

		public override string ToString()
		{
			// A reference comparison: only the shared instance prints "<null>", and a new path
			// with no elements prints just its index, e.g. "0".
			if ( this == NullPath )
				return "<null>";

			string s = TopObject.ToString();

			foreach ( string part in PathElements )
			{
				s += "/" + part;
			}

			return s;
		}

		public static ObjectPath Parse( string s )
		{
			if ( s == "<null>" )
				return NullPath;

			ObjectPath p = new ObjectPath();

			string [] parts = s.Split( new char[] {'/'} );

			if ( parts.Length < 1 )
				throw new ApplicationException( "String not in proper format" );

			// A first segment that is not an integer makes int.Parse throw a FormatException.
			p.TopObject = int.Parse( parts[0] );

			for ( int i = 1; i < parts.Length; i++ )
				p.PathElements.Add( parts[i] );

			return p;
		}
	}
}
