/*
 * Mutable pair of a StatusCode and its text description, both settable.
 */
namespace DetailedQuotes
{
    #region Using directives

    using DalleZo.Avalanche;

    #endregion

    public class StatusHolder
    {
        public StatusCode StatusCode { get; set; }

        public string StatusDescription { get; set; }
    }
}
