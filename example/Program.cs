// What a caller of the two libraries does: writes event log entries, traces through the listener,
// and passes a JobException through serialization as WCF does. It prints what it wrote:
// the entries of the log, so that a new store shows just this run's.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using Epic.Core.Printing.Components;
using EventLogTraceListener = Epic.Core.Printing.Tracing.EventLogTraceListener;

namespace Epic.Core.Printing.Example
{
    public static class Program
    {
        public static void Main()
        {
            new EventLogger("EpicPullService", "Pull1").WriteEntry("Pull service is stopping.", EventLogEntryType.Warning, EventLogTimeFrame.Stop);
            EventLogger.WriteEntry("EpicPrintService", "Print service started.", EventLogEntryType.Information, EventLogTimeFrame.Start);

            var trace = new TraceSource("EpicRelayService", SourceLevels.All);
            trace.Listeners.Add(new EventLogTraceListener(new EventLog("Application", ".", "EpicRelayService")));
            trace.TraceEvent(TraceEventType.Error, 1, "Relay lost its printer.");
            trace.TraceEvent(TraceEventType.Warning, 2, "Relay queue is long.");

            foreach (EventLogEntry entry in new EventLog("Application").Entries)
            {
                Console.WriteLine("{0} {1} {2}: {3}", entry.Source, entry.InstanceId, entry.EntryType, entry.Message);
            }

            var sent = new JobException("Printer is offline.", null, JobException.JobExceptionCategory.DeviceConnectionError, true, "Queue1", "Job42");
            var serializer = new DataContractSerializer(typeof(JobException));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, sent);
                stream.Position = 0;
                Console.WriteLine();
                Console.WriteLine("Read back: " + serializer.ReadObject(stream));
            }
        }
    }
}
