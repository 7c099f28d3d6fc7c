using System;
using System.Runtime.Serialization;

namespace Epic.Core.Printing.Components
{
    /// <summary>
    /// An exception thrown when no destination can be determined for the requested formats.
    /// </summary>
    [Serializable]
    public class DestinationResolutionException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DestinationResolutionException"/> class.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="baseFormat">The base format.</param>
        public DestinationResolutionException(string format, string baseFormat)
            : base(GetExceptionString(format, baseFormat))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DestinationResolutionException"/> class.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="baseFormat">The base format.</param>
        /// <param name="innerException">The inner exception.</param>
        public DestinationResolutionException(string format, string baseFormat, Exception innerException)
            : base(GetExceptionString(format, baseFormat), innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DestinationResolutionException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        public DestinationResolutionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Both constructors build their message here, so the wording stays the same with or
        /// without an inner exception.
        /// </summary>
        private static string GetExceptionString(string format, string baseFormat)
        {
            // Format "pdf" with base format "tif" gives: Unable to determine destination for the
            // formats: "pdf", "tif". A null element is joined as an empty string, giving "".
            return "Unable to determine destination for the formats: \"" + String.Join("\", \"", new[] { format, baseFormat }) + "\"";
        }
    }
}
