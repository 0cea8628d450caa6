/*
 * Prints a console line when a given object can be reached from a static field. FindObject reads
 * every static field of every type in each loaded assembly and hands its value to Find, which
 * recurses through instance fields. One ObjectIDGenerator serves the whole search, so each object
 * is walked at most once.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

public class LeakDetector
{
    public static void FindObject(object o)
    {
        ObjectIDGenerator generator = new ObjectIDGenerator();

        // for each type in each assembly in this domain
        AppDomain domain = AppDomain.CurrentDomain;

        Assembly[] assemblies = domain.GetAssemblies();
        foreach (Assembly assembly in assemblies)
        {
            Type[] t1 = assembly.GetTypes();
            foreach (Type t in t1)
            {
                // get all static fields (private or public)
                FieldInfo[] fields = t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                foreach (FieldInfo field in fields)
                {
                    // Any exception from reading a field or searching below it is swallowed, so
                    // the walk goes on with the next field.
                    try
                    {
                        object x = field.GetValue(null);
                        Find(o, x, generator);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }

    static void Find(object obj, object searchedObject, ObjectIDGenerator generator)
    {
        if (searchedObject == null) return;

        // A match returns before the visited check, so the target is reported again each time
        // another walked field holds it.
        if (ReferenceEquals(searchedObject, obj))
        {
            Console.WriteLine("Object found, reachable from a static field: " + obj.GetType().FullName);
            return;
        }

        Type objType = searchedObject.GetType();
        if (objType.IsPrimitive || objType == typeof(string)) return;

        // avoid circular references
        bool firstTimeFound;
        generator.GetId(searchedObject, out firstTimeFound);

        if (!firstTimeFound)
        {
            // break reference loops
            return;
        }

        // Climbing BaseType adds the private fields of base classes, which GetFields on the
        // subclass leaves out, and the loop stops at object.
        while (objType != typeof(object))
        {
            FieldInfo[] fields = objType.GetFields(BindingFlags.Public
                | BindingFlags.NonPublic | BindingFlags.Instance);

            foreach (FieldInfo field in fields)
            {
                Find(obj, field.GetValue(searchedObject), generator);
            }

            // get also the inherited fields
            objType = objType.BaseType;
        }
    }
}
