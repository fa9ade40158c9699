using System;
using System.Runtime;
using System.Windows.Forms;

namespace Broadcast.AddIn.Converter
{
    /// <summary>
    /// Immutable outcome of a conversion; both values are fixed at construction and cannot change
    /// afterwards.
    /// </summary>
    public class ConverterResult
    {
        public bool Result { get; }

        /// <summary>
        /// Null is allowed; the constructor stores whatever is passed.
        /// </summary>
        public Exception Error { get; }

        /// <summary>
        /// Converter Result Contructor
        /// </summary>
        /// <param name="result">Converter Result</param>
        /// <param name="error">Converter Error</param>
        public ConverterResult(bool result, Exception error)
        {
            Result = result;
            Error = error;
        }
    }
}
