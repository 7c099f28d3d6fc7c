using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Epic.Core.Printing.Components
{
    /// <summary>
    /// Sends raw printer code to a named printer through the Windows spooler API (winspool.drv).
    /// A spooler call that fails throws a <see cref="JobException"/> in the Win32SpoolerApi category,
    /// with the <see cref="Win32Exception"/> of the spooler's error code as its inner exception.
    /// </summary>
    public class Win32Printer
    {
        /// <summary>
        /// The DOC_INFO_1 structure that StartDocPrinter takes at level 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DocInfo1
        {
            public string DocName;
            public string OutputFile;
            public string DataType;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string printerName, out IntPtr printer, IntPtr defaults);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int StartDocPrinter(IntPtr printer, int level, [In] DocInfo1 docInfo);

        [DllImport("winspool.drv", EntryPoint = "StartPagePrinter", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr printer);

        [DllImport("winspool.drv", EntryPoint = "WritePrinter", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr printer, byte[] data, int count, out int written);

        [DllImport("winspool.drv", EntryPoint = "EndPagePrinter", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr printer);

        [DllImport("winspool.drv", EntryPoint = "EndDocPrinter", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr printer);

        [DllImport("winspool.drv", EntryPoint = "ClosePrinter", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr printer);

        private readonly string _printerName;
        private IntPtr _printer;

        /// <summary>
        /// Initializes a new instance of the <see cref="Win32Printer"/> class and opens the printer.
        /// </summary>
        /// <param name="printerName">The name of the printer.</param>
        public Win32Printer(string printerName)
        {
            _printerName = printerName;
            Check(OpenPrinter(printerName, out _printer, IntPtr.Zero), "OpenPrinter");
        }

        /// <summary>
        /// Starts a document of raw printer code.
        /// </summary>
        /// <param name="documentName">The name of the document.</param>
        /// <param name="outputFile">The file to print to; empty or null prints to the printer itself.</param>
        public void StartDocPrinter(string documentName, string outputFile)
        {
            var docInfo = new DocInfo1
            {
                DocName = documentName,
                OutputFile = String.IsNullOrEmpty(outputFile) ? null : outputFile,
                DataType = "RAW"
            };
            Check(StartDocPrinter(_printer, 1, docInfo) != 0, "StartDocPrinter");
        }

        /// <summary>
        /// Starts a page.
        /// </summary>
        public void StartPagePrinter()
        {
            Check(StartPagePrinter(_printer), "StartPagePrinter");
        }

        /// <summary>
        /// Writes the first <paramref name="count"/> bytes of <paramref name="data"/> to the printer.
        /// </summary>
        /// <param name="data">The printer code.</param>
        /// <param name="count">The number of bytes to write.</param>
        public void WritePrinter(byte[] data, int count)
        {
            int written;
            Check(WritePrinter(_printer, data, count, out written), "WritePrinter");
        }

        /// <summary>
        /// Ends the page.
        /// </summary>
        public void EndPagePrinter()
        {
            Check(EndPagePrinter(_printer), "EndPagePrinter");
        }

        /// <summary>
        /// Ends the document.
        /// </summary>
        public void EndDocPrinter()
        {
            Check(EndDocPrinter(_printer), "EndDocPrinter");
        }

        /// <summary>
        /// Closes the printer.
        /// </summary>
        public void ClosePrinter()
        {
            Check(ClosePrinter(_printer), "ClosePrinter");
            _printer = IntPtr.Zero;
        }

        /// <summary>
        /// Throws the spooler's error when a call failed.
        /// </summary>
        private void Check(bool succeeded, string call)
        {
            if (!succeeded)
            {
                throw new JobException(
                    call + " failed for printer '" + _printerName + "'.",
                    new Win32Exception(Marshal.GetLastWin32Error()),
                    JobException.JobExceptionCategory.Win32SpoolerApi,
                    true,
                    _printerName);
            }
        }
    }
}
