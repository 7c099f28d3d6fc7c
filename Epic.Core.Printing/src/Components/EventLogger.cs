namespace Epic.Core.Printing.Components
{
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Enum to represent at which stage of the object's life the log message was written.
    /// </summary>
    public enum EventLogTimeFrame
    {
        Start = 1,
        Initialization = 2,
        RunTime = 3,
        Stop = 4
    }

    /// <summary>
    /// This class is used to write a set of messages to the Windows Event Log
    /// </summary>
    public class EventLogger
    {
        private string _source;
        private string _instance;

        /// <summary>
        /// Constructor
        /// </summary>
        public EventLogger(string sourceName)
        {
            _source = sourceName;

            try
            {
                // Checking or creating a source needs administrator rights; on failure the logger
                // is still built and writes go through the fallback path.
                if (!EventLog.SourceExists(_source))
                {
                    EventLog.CreateEventSource(_source, "Application");
                }
            }
            catch (Exception ex)
            {
                // Expected, if we are not running as an Admin. Trying to create a new event source requires Admin.
                Trace.WriteLine(string.Format(
                    "EventLogger() - Unable to verify that event source {0} exists.  This is expected if not running as Administrator.\n{1}",
                    _source, ex.ToString()));
            }
        }

        /// <summary>
        /// Constructor with instance pararm
        /// </summary>
        public EventLogger(string sourceName, string instance) : this(sourceName)
        {
            _instance = instance;
        }

        /// <summary>
        /// Method to write the message to the event log;
        /// logs the message
        /// </summary>
        /// <param name="message">the message to log</param>
        public void WriteEntry(string message, EventLogEntryType type, EventLogTimeFrame timeframe)
        {
            // The instance overloads prefix the message, while the static overloads write it
            // unchanged.
            int eventid = EventID(_source, type, timeframe);
            this.WriteEntry(message, type, eventid);
        }

        /// <summary>
        /// The most overloaded version for write
        /// </summary>
        /// <param name="message"></param>
        /// <param name="type"></param>
        /// <param name="eventid"></param>
        public void WriteEntry(string message, EventLogEntryType type, int eventid)
        {
            // Messages get an "[instance] " prefix only when an instance name was given.
            if (!string.IsNullOrEmpty(_instance))
            {
                message = "[" + _instance + "] " + message;
            }

            WriteEntry(_source, message, type, eventid);
        }

        /// <summary>
        /// Static version for write
        /// </summary>
        public static void WriteEntry(string source, string message, EventLogEntryType type, EventLogTimeFrame timeframe = EventLogTimeFrame.RunTime)
        {
            int eventid = EventID(source, type, timeframe);
            WriteEntry(source, message, type, eventid);
        }

        /// <summary>
        /// When write to the eventlog fails because of some reasons(i.e. UI access to the service process), 
        /// write log to a temp file and then write a short entry to event log, giving details on the temp file
        /// </summary>
        /// <summary>
        /// Static version for write with eventid
        /// </summary>
        public static void WriteEntry(string source, string message, EventLogEntryType type, int eventid)
        {
            try
            {
                EventLog.WriteEntry(source, message, type, eventid);
            }
            catch (Exception ex)
            {
                try
                {
                    // The file is recreated on each failure, so it holds only the latest failed
                    // message for this source.
                    string path = System.IO.Path.GetTempPath();
                    // create the event file, allowing shared read and write
                    var strwr =
                        new StreamWriter(File.Open(Path.Combine(path, source + ".EventLog"), FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
                    // The fixed 10000 here is only text in the file and is not the id of any event
                    // log entry.
                    strwr.WriteLine("{0} [{1}] {2} {3}", DateTime.Now, EventLogEntryType.Error, 10000, "Unable to write to Windows event log");
                    strwr.WriteLine(ex.ToString() + "\n");
                    strwr.WriteLine("{0} [{1}] {2} {3}", DateTime.Now, type, 10000, message);
                    strwr.Close();

                    string emsg = "Unable to write a message with " + type.ToString() + " type to Windows event log, due to the following exception: \n" + ex.Message + "\n";

                    // Max allowed size of an EventLog message is 32k
                    if (ex.Message.StartsWith("Log entry string is too long"))
                    {
                        // cut the stream
                        string logEntry = message.Substring(0, 30000);
                        char[] delimiters = { '.', ' ' };
                        // The excerpt ends at the last period or space, so no word is split;
                        // without either it stays at 30000 characters.
                        int cut = logEntry.LastIndexOfAny(delimiters);
                        if (cut >= 0)
                        {
                            logEntry = logEntry.Substring(0, cut);
                        }
                        emsg = emsg + "\nThis is a partial message. To see the full message, please check " + source + ".EventLog at " + path + "\n\n" + logEntry + " ..........\n";
                    }
                    else
                    {
                        // write the details to eventlog
                        emsg = emsg + "For details, please check " + source + ".EventLog at " + path + "\n";
                    }

                    // The short entry keeps the caller's type and event id. If this write or the
                    // file write fails, the message is dropped with no further report.
                    EventLog.WriteEntry(source, emsg, type, eventid);
                }
                catch
                {
                    // do nothing
                }
            }
        }

        /// <summary>
        /// Generates an EventID by categorizing it based on source, type and timeframe.
        /// </summary>
        /// <param name="source">The source of the event log message</param>
        /// <param name="type">The type for the message</param>
        /// <param name="timeframe">The stage of the object's life for this message</param>
        /// <returns>Returns the eventID</returns>
        private static int EventID(string source, EventLogEntryType type, EventLogTimeFrame timeframe)
        {
            int elementtype = 0;
            // Example: Warning (2) at Stop (4) gives 2000 + 400 = 2400, and a source starting with
            // EpicPullService adds 20000, giving 22400. Sources matching none of the prefixes stay
            // below 10000.
            int eventid = (((int)type) * 1000) + (((int)timeframe) * 100);

            // Categorize RelayService messages as 1xyyy
            if (source.StartsWith("EpicRelayService"))
            {
                elementtype = 1;
            }
            // Categorize PullService messages as 2xyyy
            else if (source.StartsWith("EpicPullService"))
            {
                elementtype = 2;
            }
            // Categorize PrintService messages as 3xyyy
            else if (source.StartsWith("EpicPrintService"))
            {
                elementtype = 3;
            }
            // Categorize BCAWeb messages as 4xyyy
            else if (source.StartsWith("BCAWeb"))
            {
                elementtype = 4;
            }

            return eventid + (10000 * elementtype);
        }
    }
}
