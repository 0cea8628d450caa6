/*
 * Class attribute giving a display position as a level plus an optional sub-level; the
 * one-argument constructor leaves SubLevel at 0. Read returns the attribute declared directly on a
 * type, or null when it has none.
 */
using System;

namespace DalleZo.Avalanche.PlugIn
{
    /// <summary>
    /// Attribute defines the order in which group members should be displayed in a group menu.
    /// Smaller number indicates earlier membership position.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class OrderAttribute : Attribute
    {
        protected int myLevel;
        protected int mySubLevel;

        public OrderAttribute(int level)
        {
            myLevel = level;
        }

        public OrderAttribute(int level, int subLevel)
        {
            myLevel = level;
            mySubLevel = subLevel;
        }

        public int Level
        {
            get { return myLevel; }
        }

        public int SubLevel
        {
            get { return mySubLevel; }
        }

        public static OrderAttribute Read(Type tp)
        {
            // Inheritance is not searched, so a subclass without its own attribute yields null.
            object[] attrs = tp.GetCustomAttributes(typeof(OrderAttribute), false);
            if (attrs.Length > 0)
                return attrs[0] as OrderAttribute;
            else
                return null;
        }
    }
}
