using System;
using System.Runtime.Serialization;

namespace Epic.Core.Printing.Components
{
    /// <summary>
    /// An exception thrown when an exception is encountered faxing a report.
    /// </summary>
    [Serializable]
    public class FaxingException : Exception
    {
        /// <summary>
        /// Used only with the inner-exception constructor. Callers with more specific text pass a
        /// custom message, which replaces this one rather than adding to it.
        /// </summary>
        private const string InnerMessage = "An error has occurred while faxing the report.";

        /// <summary>
        /// Initializes a new instance of the <see cref="FaxingException"/> class.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="innerEx">The inner exception.</param>
        public FaxingException(string location, Exception innerEx)
            : base(location + ": " + InnerMessage, innerEx)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FaxingException"/> class.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="customMessage">A custom message to pass to the exception</param>
        public FaxingException(string location, string customMessage)
            : base(location + ": " + customMessage)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FaxingException"/> class.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="customMessage">A custom message to pass to the exception</param>
        /// <param name="innerEx">The inner exception.</param>
        public FaxingException(string location, string customMessage, Exception innerEx)
            : base(location + ": " + customMessage, innerEx)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FaxingException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        public FaxingException(SerializationInfo info, StreamingContext context)
            : base(info, context) 
        { 
        }
    }
}
