/*
 * Exception type for RSS reader errors. Its static Throw method raises one from a message in a
 * single call.
 */
using System;
using System.Windows.Forms;


using DalleZo.Windows.Forms.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.RssReader
{
    //------------------------------------------------------------------------
    public class RssException : Exception
    {
        public RssException(string msg)
            : base(msg)
        { }

        public static void Throw(string msg)
        {
                throw new RssException(msg);
        }
    }
}
