using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Text;

namespace Epic.Core.Printing.Components
{
    /// <summary>
    /// Exception thrown when a printer job has a problem with processing.
    /// Exceptions can be categorized, and processed by EPS depending on category.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1032:ImplementStandardExceptionConstructors", Justification = "This is a core assm, and the error properties must be set. If an exception is thrown out and not caught then argument exception judgement would have much more significance.")]
    [Serializable]
    public class JobException : Exception
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="JobException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="ctxt">The CTXT.</param>
        protected JobException(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
            // A null info is tolerated here, and the job properties then keep their defaults.
            if (info == null)
            {
                return;
            }

            // These key names and value types must match those written in GetObjectData. A missing
            // key, or one stored as a different type, makes deserialization throw.
            QueueName = info.GetString("QueueName");
            JobName = info.GetString("JobName");
            Critical = info.GetBoolean("Critical");
            // The category is read as Int32 because GetObjectData writes it as an int. Changing
            // the type on one side only breaks the round trip.
            ErrorCategory = (JobExceptionCategory)info.GetInt32("JobErrorCategory");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JobException"/> class.
        /// </summary>
        public JobException()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JobException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public JobException(string message)
            : this(message, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JobException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="critical">if set to <c>true</c> [critical].</param>
        public JobException(string message, bool critical)
            : this(message, null, JobExceptionCategory.None, critical)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JobException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="critical">if set to <c>true</c> [critical].</param>
        public JobException(string message, Exception innerException, bool critical)
            : this(message, innerException, JobExceptionCategory.None, critical)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JobException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="errorCategory">The error category.</param>
        /// <param name="critical">if set to <c>true</c> [critical].</param>
        public JobException(string message, Exception innerException, JobExceptionCategory errorCategory, bool critical)
            : this(message, innerException, errorCategory, critical, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JobException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="errorCategory">The error category.</param>
        /// <param name="critical">if set to <c>true</c> [critical].</param>
        /// <param name="queueName">Name of the queue.</param>
        public JobException(string message, Exception innerException, JobExceptionCategory errorCategory, bool critical, string queueName)
            : this(message, innerException, errorCategory, critical, queueName, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JobException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="errorCategory">The error category.</param>
        /// <param name="critical">if set to <c>true</c> [critical].</param>
        /// <param name="queueName">Name of the queue.</param>
        /// <param name="jobName">Name of the job.</param>
        public JobException(string message, Exception innerException, JobExceptionCategory errorCategory, bool critical, string queueName, string jobName)
            : base(message, innerException)
        {
            // Every public constructor ends up here, so the category and the critical flag are
            // always set from the arguments.
            ErrorCategory = errorCategory;
            Critical = critical;

            // An empty string is not stored, so the property stays null. Callers should not expect
            // to see "" in QueueName or JobName.
            if (!String.IsNullOrEmpty(queueName))
            {
                QueueName = queueName;
            }

            if (!String.IsNullOrEmpty(jobName))
            {
                JobName = jobName;
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the name of the queue.
        /// </summary>
        /// <value>
        /// The name of the queue.
        /// </value>
        public string QueueName
        {
            // The property is writable after construction, and GetObjectData serializes whatever
            // value it holds at that moment.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the job.
        /// </summary>
        /// <value>
        /// The name of the job.
        /// </value>
        public string JobName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="JobException"/> is critical.
        /// EPS no longer uses this, for legacy reasons runtime plugins look at this 'flag' though.
        /// </summary>
        /// <value>
        ///   <c>true</c> if critical; otherwise, <c>false</c>.
        /// </value>
        public bool Critical
        {
            // Only the flag is kept. Nothing in this class changes its behavior based on this
            // value.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the error category.
        /// </summary>
        /// <value>
        /// The error category.
        /// </value>
        public JobExceptionCategory ErrorCategory
        {
            // Serialized as an int under the key "JobErrorCategory", not under the property name.
            get;
            set;
        }
        #endregion

        #region Public Methods & Operators

        /// <summary>
        /// Serializes the object so it can be passed through WCF to EPS or Core Plugins
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data (message, inner exception, stack) must be written first. The
            // serialization constructor's base(info, ctxt) call expects to find it.
            base.GetObjectData(info, context);
            if (info != null)
            {
                // These keys must stay identical to the ones read in the protected serialization
                // constructor.
                info.AddValue("QueueName", QueueName);
                info.AddValue("JobName", JobName);
                // The category is cast to int. Any change to this cast must be matched by the
                // GetInt32 read.
                info.AddValue("JobErrorCategory", (int)ErrorCategory);
                info.AddValue("Critical", Critical);
            }
        }

        /// <summary>
        /// Creates and returns a string representation of the current exception.
        /// </summary>
        /// <returns>A string representation of the current exception.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // The base text (type, message, inner exceptions, stack) comes first, followed by one
            // line for each job property.
            sb.AppendLine(base.ToString());
            sb.Append("Exception category: ").AppendLine(ErrorCategory.ToString());
            sb.Append("Critical: ").AppendLine(Critical.ToString());
            // A null queue or job name still produces the label, followed by nothing.
            sb.Append("Queue: ").AppendLine(QueueName);
            // No newline follows the last line, so the result does not end with a line break.
            sb.Append("Job: ").Append(JobName);
            return sb.ToString();
        }

        /// <summary>
        /// Builds a job exception for a cancellation event, with an optional child job param.
        /// </summary>
        /// <param name="childJob">The child job.</param>
        /// <returns>A new <see cref="JobException"/> class.</returns>
        public static JobException CancellationException(string childJob)
        {
            // The wording names both causes, because the Canceled category covers a shutdown or
            // restart as well as a stalled child job.
            var message = "This operation was canceled due to EPS shutting down or restarting, or the child job becoming stalled.";
            // A null or empty child job name omits the extra sentence, rather than quoting an
            // empty name.
            if (!String.IsNullOrEmpty(childJob))
            {
                message += " This job was being processed: '" + childJob + "'";
            }
            // Always created with the Canceled category, marked as critical, and with no inner
            // exception, queue or job name.
            return new JobException(message, null, JobExceptionCategory.Canceled, true);
        }
        #endregion

        #region Exception Categories

        /// <summary>
        /// Defines the possible internal Component, and registered plugin error types.
        /// </summary>
        public enum JobExceptionCategory
        {
            #region Generic

            /// <summary>
            /// The error is of a unknown type
            /// </summary>
            None = 0,

            /// <summary>
            /// The plugin failed to process
            /// </summary>
            FailedToProcess = 100,

            /// <summary>
            /// The Job has no VPDs, or contained invalid or missing metadata
            /// </summary>
            InvalidMetaData = 105,

            /// <summary>
            /// The plugin experienced an access violation, and was unable to retrieve a
            /// resource/perform a specific operation
            /// </summary>
            AccessViolation = 110,
            #endregion

            #region Timeout & Stall Detection

            /// <summary>
            /// The particular job, or child job (i.e. color proofing) timed out, typically
            /// the timeout happened at the plugin, or default level (container, burster)
            /// </summary>
            Timeout = 200,

            /// <summary>
            /// A job, or child job stalled while being processed
            /// </summary>
            Stalled = 205,

            /// <summary>
            /// A job, or child job was stuck being processed, but failed to stall, and the processes was not
            /// killed as a result.
            /// </summary>
            Stuck = 210,

            /// <summary>
            /// The processor of the job was Canceled as a result of EPS being shut down, or restarted while the job
            /// was being processed.
            /// </summary>
            Canceled = 215,

            /// <summary>
            /// The process was terminated because it profile failed to load
            /// </summary>
            CreateProcessError = 220,

            /// <summary>
            /// Fails to cann kernel32.dll
            /// </summary>
            LaunchProcessError = 225,
            #endregion

            #region Device

            /// <summary>
            /// The device the plugin is trying to print to is experiencing a connection problem
            /// </summary>
            DeviceConnectionError = 305,

            /// <summary>
            /// The plugin could not find a plugin to print with for the device we are printing to
            /// </summary>
            PrinterPluginNotFound = 310,

            /// <summary>
            /// A plugin was not found for this job. This happens when the requested plugin is not
            /// registered (check registry key) and is not present in the current configuration.
            /// </summary>
            PainterPluginNotFound = 315,
            #endregion

            #region File

            /// <summary>
            /// The required file was missing
            /// </summary>
            FileMissing = 405,

            /// <summary>
            /// An input or output file couldn't be accessed properly. Typically the file was held by another process.
            /// </summary>
            FileIOError = 410,

            /// <summary>
            /// The file could not be processed with the specified plugin within a reasonable amount of time, typically
            /// there was some other process locking the file, exception message will contain specific information.
            /// </summary>
            FileLockTimeout = 415,

            /// <summary>
            /// The file exists, but the type is either sizeless, corrupt, or the wrong document type
            /// </summary>
            FileInvalid = 420,
            #endregion

            #region Framework

            /// <summary>
            /// Win32 app errors
            /// </summary>
            Win32SpoolerApi = 430,

            /// <summary>
            /// Error occured printing a PDF
            /// </summary>
            PDFPrintingError = 440,

            /// <summary>
            /// Error occured printing HTML, XSL or a ReportOutput
            /// </summary>
            HtmlPrintingError = 450,

            /// <summary>
            /// Error occured printing HTML, XSL or a ReportOutput
            /// </summary>
            ReportHtmlPrintingError = 460,

            /// <summary>
            /// Error occured printing HTML, XSL or a ReportOutput
            /// </summary>
            XslPrintingError = 470,

            /// <summary>
            /// The error is of a unknown type
            /// </summary>
            Unknown = 99999,

            #endregion
        }

        #endregion

    }
}
