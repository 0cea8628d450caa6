/*
 * Exception subclass with no members beyond the usual empty, message, and
 * message-with-inner-exception constructors, each passed straight to the base.
 */
using System;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public class InvalidHeaderException : System.Exception
    {
        public InvalidHeaderException(): base() {}
        
    public InvalidHeaderException(string message): base(message) {}
    
    public InvalidHeaderException(string message, System.Exception innerException): base (message,innerException) {}
    }
}
