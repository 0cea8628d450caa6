namespace DalleZo.Utility
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Thrown when a NamedParameterList is built wrongly, e.g. with a name used twice.
    /// </summary>
    [Serializable]
    public class NamedParameterException : ApplicationException
    {
        public NamedParameterException(string message) : base(message)
        {
        }

        protected NamedParameterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
