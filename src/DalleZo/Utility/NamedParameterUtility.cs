namespace DalleZo.Utility
{
    /// <summary>
    /// Rules of the text of a NamedParameterList.
    /// </summary>
    public class NamedParameterUtility
    {
        private NamedParameterUtility()
        {
        }

        /// <summary>
        /// A value may hold neither the separator ',' nor '=', which would make it read back as
        /// a name.
        /// </summary>
        public static bool IsStrValueValid(string strValue)
        {
            return strValue != null && strValue.IndexOfAny(new char[] { ',', '=' }) < 0;
        }
    }
}
