/*
 * Checks the messages that the fax and destination exceptions build from their constructor
 * arguments, and that one such message survives a data contract round trip through the helper in
 * JobExceptionTests.
 */
using System;
using Epic.Core.Printing.Components;
using Xunit;

namespace Epic.Core.Printing.Tests
{
    public class FaxAndDestinationExceptionTests
    {
        [Fact]
        public void MessagesAreBuiltFromTheArguments()
        {
            var inner = new InvalidOperationException("modem");

            Assert.Equal("Unable to determine destination for the formats: \"pdf\", \"tif\"", new DestinationResolutionException("pdf", "tif").Message);
            // A null format is quoted as an empty string, giving "".
            Assert.Equal("Unable to determine destination for the formats: \"pdf\", \"\"", new DestinationResolutionException("pdf", null, inner).Message);
            Assert.Equal("Fax attachment couldn't be retrieved: scan.tif", new FaxAttachmentNotFoundException("scan.tif").Message);
            // Given only an inner exception, the message is a fixed sentence after the sender's
            // name and ": ".
            Assert.Equal("Sender: An error has occurred while faxing the report.", new FaxingException("Sender", inner).Message);
            Assert.Equal("Sender: line busy", new FaxingException("Sender", "line busy").Message);
            Assert.Same(inner, new FaxingException("Sender", "line busy", inner).InnerException);
            Assert.Equal("Fax metadata component contains an invalid value: Number", new InvalidFaxMetadataException("Number").Message);
            Assert.Equal("Fax metadata component contains an invalid value: Number: too short", new InvalidFaxMetadataException("Number", "too short").Message);
            // Only the start is checked, because the message goes on past it.
            Assert.StartsWith("Missing metadata required to send a fax", new NoFaxMetadataException().Message);
        }

        [Fact]
        public void SerializedRoundTripKeepsTheMessage()
        {
            var received = JobExceptionTests.RoundTrip(new DestinationResolutionException("pdf", "tif"));

            Assert.Equal("Unable to determine destination for the formats: \"pdf\", \"tif\"", received.Message);
        }
    }
}
