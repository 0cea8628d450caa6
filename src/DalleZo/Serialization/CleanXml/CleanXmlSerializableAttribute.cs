/*
 * Declares a data-free marker attribute that the compiler allows only on fields.
 */
using System;

namespace DalleZo.Serialization.CleanXml
{
    [AttributeUsage(AttributeTargets.Field)]
    public class CleanXmlSerializableAttribute : Attribute
    {
        public CleanXmlSerializableAttribute()
        {
        }
    }
}
