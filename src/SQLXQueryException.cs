using System;

namespace Zalrivex.Xml.XQuery
{
    /// <summary>
    /// Exception raised when an XQuery command fails against the database.
    /// </summary>
    internal class SQLXQueryException : ApplicationException
    {
        /// <summary>
        /// A Re-Raised Exception from an DB Execution Fault
        /// </summary>
        /// <param name="message"></param>
        public SQLXQueryException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// A Re-Raised Exception from an DB Execution Fault
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public SQLXQueryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
