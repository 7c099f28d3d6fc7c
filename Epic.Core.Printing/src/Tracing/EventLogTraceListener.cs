/*
 * Forwards trace events to the Windows event log through EventLogger's static WriteEntry, using
 * the wrapped EventLog only for its Source name. The formatted and data overloads turn their
 * arguments into one string and pass it to the message overload of TraceEvent, which applies the
 * Filter, maps the event type and writes the entry.
 */
namespace Epic.Core.Printing.Tracing
{
    using System.Diagnostics;
    using Epic.Core.Printing.Components;

    public class EventLogTraceListener : TraceListener
    {
        private EventLog _log;

        public EventLogTraceListener(EventLog log)
        {
            _log = log;
        }

        /// <summary>
        /// Plain Write and WriteLine calls are dropped; only TraceEvent and TraceData output reaches the log.
        /// </summary>
        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
        }

        public override void TraceEvent(
            TraceEventCache eventCache,
            string source,
            TraceEventType eventType,
            int id,
            string message)
        {
            // The Filter is checked only here, so every overload that calls this one is filtered
            // once; the message is already formatted, so the argument slots are null.
            if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
            {
                return;
            }

            EventLogEntryType entryType;
            // Critical folds into Error, and Verbose, Start, Stop and any other type become
            // Information.
            switch (eventType)
            {
                case TraceEventType.Error:
                case TraceEventType.Critical:
                    entryType = EventLogEntryType.Error;
                    break;
                case TraceEventType.Warning:
                    entryType = EventLogEntryType.Warning;
                    break;
                case TraceEventType.Information:
                    entryType = EventLogEntryType.Information;
                    break;
                default:
                    entryType = EventLogEntryType.Information;
                    break;
            }

            // The timeframe is always RunTime, so the event id depends only on source and entry
            // type; for example, a source starting with "EpicPrintService" and a Warning give
            // 30000 + 2000 + 300 = 32300.
            EventLogger.WriteEntry(_log.Source, message, entryType, EventLogTimeFrame.RunTime);
        }

        public override void TraceEvent(
            TraceEventCache eventCache,
            string source,
            TraceEventType eventType,
            int id,
            string format,
            params object[] args)
        {
            // With null args the format string is passed as is, so braces in it are not parsed and
            // cannot throw.
            TraceEvent(eventCache, source, eventType, id, args == null ? format : string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args));
        }

        public override void TraceData(
            TraceEventCache eventCache,
            string source,
            TraceEventType eventType,
            int id,
            object data)
        {
            TraceEvent(eventCache, source, eventType, id, data == null ? string.Empty : data.ToString());
        }

        public override void TraceData(
            TraceEventCache eventCache,
            string source,
            TraceEventType eventType,
            int id,
            params object[] data)
        {
            // A null array gives an empty message; otherwise each element's string form is joined
            // with a comma and space.
            TraceEvent(eventCache, source, eventType, id, data == null ? string.Empty : string.Join(", ", data));
        }
    }
}
