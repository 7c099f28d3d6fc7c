using System;
using System.Runtime.Serialization;

namespace Epic.Core.Printing.Components
{
    /// <summary>
    /// An exception thrown when the attempt to fax is made, but no fax metadata can be found for that report in docify.
    /// </summary>
    [Serializable]
    public class NoFaxMetadataException : Exception
    {
        /// <summary>
        /// This text is always the message, because the parameterless constructor takes no
        /// arguments to build one; the serialization constructor restores the stored message
        /// instead.
        /// </summary>
        private const string InnerMessage = @"Missing metadata required to send a fax, such as the fax number of the recipient. Check to make sure that this workflow is enabled for faxing.";

        /// <summary>
        /// Initializes a new instance of the <see cref="NoFaxMetadataException"/> class.
        /// </summary>
        public NoFaxMetadataException()
            : base(InnerMessage)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NoFaxMetadataException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        public NoFaxMetadataException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
