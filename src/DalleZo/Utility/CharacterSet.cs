namespace DalleZo.Utility
{
    /// <summary>
    /// A set of characters that a Parser tests the next character against.
    /// </summary>
    public class CharacterSet
    {
        private readonly string myChars;

        public CharacterSet(string chars)
        {
            Param.NotNull(chars);
            myChars = chars;
        }

        public CharacterSet(char[] chars)
        {
            Param.NotNull(chars);
            myChars = new string(chars);
        }

        public bool Contains(char ch)
        {
            return myChars.IndexOf(ch) >= 0;
        }

        /// <summary>
        /// The characters of the set, e.g. ",)" for new CharacterSet(",)").
        /// </summary>
        public override string ToString()
        {
            return myChars;
        }
    }
}
