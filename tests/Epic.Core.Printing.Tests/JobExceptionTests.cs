/*
 * Checks that JobException keeps its category, criticality, queue and job names through
 * DataContractSerializer and lists them at the end of ToString. It also checks that
 * CancellationException builds a critical Canceled exception whose message names the child job
 * when one is given.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Epic.Core.Printing.Components;
using Xunit;

namespace Epic.Core.Printing.Tests
{
    public class JobExceptionTests
    {
        /// <summary>
        /// Passes an exception through GetObjectData and the serialization constructor, as WCF does.
        /// </summary>
        internal static T RoundTrip<T>(T exception)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, exception);
                // WriteObject leaves the stream at its end; without rewinding, ReadObject would
                // find nothing to read.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void SerializedRoundTripKeepsTheJobProperties()
        {
            var sent = new JobException("Spooler down", null, JobException.JobExceptionCategory.Win32SpoolerApi, false, "Queue1", "Job7");

            JobException received = RoundTrip(sent);

            Assert.Equal("Spooler down", received.Message);
            Assert.Equal(JobException.JobExceptionCategory.Win32SpoolerApi, received.ErrorCategory);
            Assert.False(received.Critical);
            Assert.Equal("Queue1", received.QueueName);
            Assert.Equal("Job7", received.JobName);
            // The Unknown category, sent without queue or job names, must come back as Unknown
            // too.
            Assert.Equal(JobException.JobExceptionCategory.Unknown, RoundTrip(new JobException("Lost", null, JobException.JobExceptionCategory.Unknown, true)).ErrorCategory);
        }

        [Fact]
        public void ToStringEndsWithOneLinePerJobProperty()
        {
            // An empty job name still yields a "Job: " line, the last of the four compared below.
            string text = new JobException("Late", null, JobException.JobExceptionCategory.Timeout, true, "Queue1", "").ToString();

            string[] expected = { "Exception category: Timeout", "Critical: True", "Queue: Queue1", "Job: " };
            // The job properties are the last four lines, after the type and message that open
            // Exception.ToString.
            string[] lines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.StartsWith("Epic.Core.Printing.Components.JobException: Late", text);
            Assert.Equal(expected, new ArraySegment<string>(lines, lines.Length - 4, 4));
        }

        [Theory]
        [InlineData("Child9", "This operation was canceled due to EPS shutting down or restarting, or the child job becoming stalled. This job was being processed: 'Child9'")]
        [InlineData(null, "This operation was canceled due to EPS shutting down or restarting, or the child job becoming stalled.")]
        public void CancellationExceptionNamesTheChildJob(string childJob, string message)
        {
            JobException exception = JobException.CancellationException(childJob);

            Assert.Equal(message, exception.Message);
            Assert.Equal(JobException.JobExceptionCategory.Canceled, exception.ErrorCategory);
            Assert.True(exception.Critical);
        }
    }
}
