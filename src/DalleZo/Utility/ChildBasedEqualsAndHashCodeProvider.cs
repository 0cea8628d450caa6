/*
 * Gives subclasses value equality and hashing by reflecting over every instance field, public or
 * not, of the runtime type. Two objects are equal only when their runtime types match and each
 * field pair is either both null or equal by Equals. The hash code combines the hashes of the
 * non-null fields.
 */
using System;
using System.Reflection;
using DalleZo.Utility;

namespace DalleZo.Utility
{
	// Given that this is a mix-in class we do no implement neither IEquals, IHashCode nor ICloneable
	[Serializable]
	public class ChildBasedEqualsAndHashCodeProvider
	{
		public override bool Equals(object other)
		{
			if (null != other && GetType() == other.GetType())
			{
				FieldInfo[] fields = GetFields();

				foreach (FieldInfo fi in fields)
				{
					object myObj = fi.GetValue(this);
					object otherObj = fi.GetValue(other);

					// A null on one side only means the objects are unequal; nulls on both sides
					// count as a match.
					if ((null == myObj) != (null == otherObj))
					{
						return false;
					}

					if (null != myObj && false == myObj.Equals(otherObj))
					{
						return false;
					}
				}
				return true;
			}

			return false;
		}

		private FieldInfo[] GetFields()
		{
			Type t = GetType();
			// Even without DeclaredOnly, Type.GetFields does not return private fields declared in
			// base classes, so those take no part in equality or hashing.
			return t.GetFields(BindingFlags.Instance | 
				BindingFlags.NonPublic | BindingFlags.Public);
		}

		public override int GetHashCode()
		{
			int hashCode = 0;
			
			foreach (FieldInfo fi in GetFields())
			{
				object myObject = fi.GetValue(this);
				if (null != myObject)
				{
					// Each step multiplies by 57 and adds, e.g. field hashes 2 then 3 give
					// (0*57+2)*57+3 = 117. Null fields are skipped, and overflow wraps unless the
					// build enables checked arithmetic.
					hashCode = hashCode * 57 + myObject.GetHashCode();
				}
			}

			return hashCode;
		}
	}
}
