using System;

namespace CaldaNix.Internal.XDR.Translator
{
    /// <summary>
    /// Raised when bytes do not hold the message being loaded.
    /// </summary>
    public class XDRException : Exception
    {
        public XDRException(string message) : base(message)
        {
        }
    }
}
