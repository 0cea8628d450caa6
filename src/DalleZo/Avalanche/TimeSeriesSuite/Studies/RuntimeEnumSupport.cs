/*
 * Resolves an enum Type from its bare type name by scanning every assembly loaded in the current
 * AppDomain, and caches each successful lookup by name for later calls.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using System.Collections;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
    public class RuntimeEnumSupport
    {
        /// <summary>
        /// Maps a bare enum name to its Type. A failed lookup throws before anything is stored, so
        /// only successful results are cached and a missing name is searched again on each call.
        /// </summary>
        static Hashtable myPreviouslyFoundEnumTypes = new Hashtable();
        public static Type FindEnumType(string enumName)
        {
            Type result;
            if (myPreviouslyFoundEnumTypes.ContainsKey(enumName))
            {
                result = (Type)myPreviouslyFoundEnumTypes[enumName];
            }
            else
            {
                // Throws ArgumentException when no enum or more than one enum has this name.
                result = FindEnumTypeInternal(enumName);
                myPreviouslyFoundEnumTypes[enumName] = result;
            }
            return result;
        }

        private static Type FindEnumTypeInternal(string enumName)
        {
            Type result = null;
            //all loaded assemblies
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // If GetTypes throws ReflectionTypeLoadException, the rest of that assembly is
                // skipped, including types that did load.
                try
                {
                    foreach (Type t in assembly.GetTypes())
                    {
                        // The match uses Name without the namespace, so two enums with the same
                        // name in different namespaces or assemblies count as a duplicate.
                        if (t.IsEnum && t.Name == enumName)
                        {
                            if (result == null)
                            {
                                result = t;
                            }
                            else
                            {
                                throw new ArgumentException("More than one matching enum found.");
                            }
                        }
                    }
                }
                catch (ReflectionTypeLoadException)
                {
                    // Ignore errors due to missing assemblies referenced by the assembly we want to look at
                }

            }

            if (result != null)
            {
                return result;
            }
            throw new ArgumentException("No matching enum found for type " + enumName);
        }

        static StandardStudyFunctions_enums.MAType dummy = StandardStudyFunctions_enums.MAType.Simple;
    }
}
