using System;
using System.Collections.Generic;

namespace DalleZo.Utility
{
    /// <summary>
    /// A set of literals that a Parser matches at its position, the longest first. The set
    /// compares case-sensitively unless made with ignoreCase.
    /// </summary>
    public class LiteralSet
    {
        private readonly bool myIgnoreCase;
        private readonly List<string> myLiterals = new List<string>();

        public LiteralSet(params string[] literals) : this(false, literals)
        {
        }

        public LiteralSet(bool ignoreCase, params string[] literals)
        {
            myIgnoreCase = ignoreCase;
            Param.NotNull(literals);
            foreach (string literal in literals)
                Add(literal);
        }

        public void Add(string literal)
        {
            Param.NotEmpty(literal);
            myLiterals.Add(literal);
            // Longest first, so "/>" is tried before ">" and the longest literal wins.
            myLiterals.Sort(delegate(string a, string b) { return b.Length.CompareTo(a.Length); });
        }

        public bool IgnoreCase
        {
            get { return myIgnoreCase; }
        }

        /// <summary>
        /// The literals, the longest first.
        /// </summary>
        public IList<string> Literals
        {
            get { return myLiterals.AsReadOnly(); }
        }
    }
}
