/*
 * Defines an exception that only forwards its message, and optionally a causing exception, to the
 * base Exception constructors.
 */
using System;

namespace Broadcast.AddIn.Converter
{
    public class FriendlyException : Exception
    {
        #region Ctors

        public FriendlyException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception available as InnerException.
        /// </summary>
        public FriendlyException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        #endregion
    }
}
