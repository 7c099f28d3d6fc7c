using System;
using System.Runtime.Serialization;

namespace Epic.Core.Printing.Components
{
    /// <summary>
    /// An exception thrown when fax metadata in docify contains invalid values.
    /// </summary>
    [Serializable]
    public class InvalidFaxMetadataException : Exception
    {
        /// <summary>
        /// The trailing space matters, because the invalid component name is appended directly
        /// after it.
        /// </summary>
        private const string InnerMessage = @"Fax metadata component contains an invalid value: ";

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidFaxMetadataException"/> class.
        /// </summary>
        /// <param name="invalidComponent">The invalid component.</param>
        public InvalidFaxMetadataException(string invalidComponent)
            : base(InnerMessage + invalidComponent)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidFaxMetadataException"/> class.
        /// </summary>
        /// <param name="invalidComponent">The invalid component.</param>
        /// <param name="invalidCondition">The invalid condition.</param>
        public InvalidFaxMetadataException(string invalidComponent, string invalidCondition)
            : base(InnerMessage + invalidComponent + ": " + invalidCondition)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidFaxMetadataException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        public InvalidFaxMetadataException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
