using System;
using System.Runtime.Serialization;

namespace Epic.Core.Printing.Components
{
    /// <summary>
    /// An exception thrown when attempting to print the attachment associated with faxed documents.
    /// </summary>
    [Serializable]
    public class FaxAttachmentNotFoundException : Exception
    {
        /// <summary>
        /// The filename follows this text after ": ". A null filename leaves the message ending in
        /// ": ".
        /// </summary>
        private const string InnerMessage = @"Fax attachment couldn't be retrieved";

        /// <summary>
        /// Initializes a new instance of the <see cref="FaxAttachmentNotFoundException"/> class.
        /// </summary>
        /// <param name="filename">The filename.</param>
        public FaxAttachmentNotFoundException(string filename)
            : base(InnerMessage + ": " + filename)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FaxAttachmentNotFoundException"/> class.
        /// </summary>
        /// <param name="info">The serialization information.</param>
        /// <param name="context">The context.</param>
        public FaxAttachmentNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
