/*
 * Tests the event log writer and the trace listener against Mono's event log. Each test points the
 * log at a store of its own through the MONO_EVENTLOG_TYPE variable, writes entries, reads the
 * Application log back and compares source, instance id, entry type and message in the order
 * written. The fallback test instead makes the store unusable and reads the temporary file the
 * writer turns to.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Epic.Core.Printing.Components;
using EventLogTraceListener = Epic.Core.Printing.Tracing.EventLogTraceListener;
using Xunit;

namespace Epic.Core.Printing.Tests
{
    // One class, so that the tests, which each point Mono's event log at a store of their own, run one at a time.
    public class EventLogTests
    {
        /// <summary>
        /// Points Mono's event log at a new, empty local store.
        /// </summary>
        private static void UseNewStore()
        {
            // A random name under the temp folder has never held a store, so Entries later sees
            // only the entries this test wrote.
            string store = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The variable is process-wide, so this store stays in effect for every later event
            // log call until another test sets it again.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + store);
        }

        private static EventLogEntry[] Entries()
        {
            // Reads the Application log of whichever store the variable names at the time of the
            // call.
            return new EventLog("Application").Entries.Cast<EventLogEntry>().ToArray();
        }

        [Fact]
        public void EventLoggerComputesTheEventIdAndPrefixesTheInstance()
        {
            UseNewStore();

            // Expected: the instance name given to the constructor becomes a "[Inst1] " prefix on
            // the message, while a logger made without one, as on the next line, writes the
            // message unchanged.
            new EventLogger("EpicPullService.Test", "Inst1").WriteEntry("pulled", EventLogEntryType.Warning, EventLogTimeFrame.Stop);
            new EventLogger("EpicRelayService").WriteEntry("relayed", EventLogEntryType.Error, EventLogTimeFrame.Start);
            EventLogger.WriteEntry("EpicPrintService", "printed", EventLogEntryType.Information, EventLogTimeFrame.Initialization);
            EventLogger.WriteEntry("BCAWeb", "served", EventLogEntryType.Warning);
            // An explicit event id, 77 here, is written as it stands instead of being computed
            // from a time frame.
            new EventLogger("Other", "Inst2").WriteEntry("own id", EventLogEntryType.Information, 77);

            var written = Entries().Select(e => Tuple.Create(e.Source, e.InstanceId, e.EntryType, e.Message));
            Assert.Equal(new[]
            {
                Tuple.Create("EpicPullService.Test", 22400L, EventLogEntryType.Warning, "[Inst1] pulled"),
                Tuple.Create("EpicRelayService", 11100L, EventLogEntryType.Error, "relayed"),
                Tuple.Create("EpicPrintService", 34200L, EventLogEntryType.Information, "printed"),
                Tuple.Create("BCAWeb", 42300L, EventLogEntryType.Warning, "served"),
                Tuple.Create("Other", 77L, EventLogEntryType.Information, "[Inst2] own id"),
            }, written);
        }

        [Fact]
        public void EventLoggerFallsBackToATempFileWhenTheLogFails()
        {
            string plainFile = Path.GetTempFileName();
            // The store path lies inside an ordinary file, so the store's folder can't be created
            // and writing to the log fails.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(plainFile, "store"));
            string fallback = Path.Combine(Path.GetTempPath(), "EpicFallbackTest.EventLog");
            // Deleting the fallback file first means the text read below comes only from this
            // write.
            File.Delete(fallback);

            EventLogger.WriteEntry("EpicFallbackTest", "not logged", EventLogEntryType.Warning, 5);

            string text = File.ReadAllText(fallback);
            Assert.Contains("Unable to write to Windows event log", text);
            Assert.Contains("[Warning] 10000 not logged", text);
        }

        [Fact]
        public void TraceListenerMapsTraceEventsToEntries()
        {
            UseNewStore();
            var listener = new EventLogTraceListener(new EventLog("Application", ".", "EpicTraceTest"));
            var source = new TraceSource("EpicTraceTest", SourceLevels.All);
            source.Listeners.Add(listener);

            // Expected: Critical and Error both become Error entries and Verbose becomes
            // Information. Each entry's instance id follows its entry type alone (1300, 2300,
            // 4300), not the id passed to TraceEvent.
            source.TraceEvent(TraceEventType.Critical, 1, "critical");
            source.TraceEvent(TraceEventType.Error, 2, "error");
            source.TraceEvent(TraceEventType.Warning, 3, "warning");
            source.TraceEvent(TraceEventType.Information, 4, "information");
            source.TraceEvent(TraceEventType.Information, 8, "formatted {0}", 8);
            source.TraceEvent(TraceEventType.Verbose, 5, "verbose");
            source.TraceData(TraceEventType.Error, 6, "data");
            // TraceData with several objects joins them with ", ", giving "data, 9".
            source.TraceData(TraceEventType.Warning, 9, "data", 9);
            // Write and WriteLine add no entries, since the expected list holds none for them.
            listener.Write("write");
            listener.WriteLine("write line");
            // The filter passes only Error and worse, so the Warning event on the next line is
            // dropped and the list ends at eight entries.
            listener.Filter = new EventTypeFilter(SourceLevels.Error);
            source.TraceEvent(TraceEventType.Warning, 7, "filtered");

            var written = Entries().Select(e => Tuple.Create(e.EntryType, e.Message, e.InstanceId));
            Assert.Equal(new[]
            {
                Tuple.Create(EventLogEntryType.Error, "critical", 1300L),
                Tuple.Create(EventLogEntryType.Error, "error", 1300L),
                Tuple.Create(EventLogEntryType.Warning, "warning", 2300L),
                Tuple.Create(EventLogEntryType.Information, "information", 4300L),
                Tuple.Create(EventLogEntryType.Information, "formatted 8", 4300L),
                Tuple.Create(EventLogEntryType.Information, "verbose", 4300L),
                Tuple.Create(EventLogEntryType.Error, "data", 1300L),
                Tuple.Create(EventLogEntryType.Warning, "data, 9", 2300L),
            }, written);
        }
    }
}
