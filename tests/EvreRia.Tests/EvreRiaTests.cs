/*
 * Tests how EvreRia picks the protocol version, how it parses its link, and whole conversations.
 * The print tests run EvreRia.Main on a task for a link naming a free port and an address, play
 * the page's side with the WebPage stub, then check what reached the spool folder and the event
 * log file.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using EvreRia.Stubs;
using Xunit;

namespace EvreRia.Tests
{
    // One class, so that the tests, which share EvreRia's event log file, run one at a time.
    // The print tests need the README's test command: CUPS's two queues, the spooler stand-in, WINSPOOL_DIR.
    public class EvreRiaTests
    {
        /// <summary>
        /// The code ends in CR LF, so comparing the spool file byte for byte also shows that line
        /// endings pass through unchanged.
        /// </summary>
        private const string PrintCode = "^XA^FO50,50^FDHello^FS^XZ\r\n";
        private static readonly string EventLogFile = Path.Combine(Path.GetTempPath(), "EvreRia.EventLog");
        private static readonly string SpoolFolder = Environment.GetEnvironmentVariable("WINSPOOL_DIR");

        /// <summary>
        /// Each row gives the two versions, then the expected major and minor; per the last two
        /// rows, an empty, missing or unreadable version leaves 1.0.
        /// </summary>
        [Theory]
        [InlineData("1.0", "1.0", 1, 0)]
        [InlineData("1.0", "0.9", 0, 9)]
        [InlineData("0.5", "1.0", 0, 5)]
        [InlineData("1.1", "1.2", 1, 1)]
        [InlineData("1.2", "1.1", 1, 1)]
        [InlineData("", null, 1, 0)]
        [InlineData("x.y", "evreria://1.1", 1, 0)]
        public void ProtocolVersionIsTheLowerOfTheTwo(string ver1, string ver2, byte major, byte minor)
        {
            var evreRia = new EvreRia();
            evreRia.SetProtocolVersion(ver1, ver2);
            Assert.Equal((major, minor), (evreRia.MajorVersion, evreRia.MinorVersion));
        }

        [Theory]
        [InlineData("1", "1.0")]
        [InlineData(EvreRia.CURRENT_PROTOCOL_VERSION, "1.0.0")]
        public void MalformedProtocolVersionThrows(string ver1, string ver2)
        {
            Assert.ThrowsAny<Exception>(() => new EvreRia().SetProtocolVersion(ver1, ver2));
        }

        [Theory]
        [InlineData("evreria://1.0?8765&abc", false)]
        [InlineData("", true)]
        [InlineData("evreria://1.0", true)]
        [InlineData("0.9?8765&abc", true)]
        [InlineData("1.0.0?8765&abc", true)]
        public void ConstructorAbortsOnABadLink(string link, bool abort)
        {
            Assert.Equal(abort, new EvreRia(link).Abort);
        }

        [Fact]
        public async Task PrintsThePagesCodeRawToTheChosenPrinter()
        {
            int port = FreePort();
            // Deleting the printer's file first means the comparison below reads only this run's
            // output.
            File.Delete(Path.Combine(SpoolFolder, "Labels+2"));
            Task evreRia = Task.Run(() => EvreRia.Main(new[] { "evreria://1.0?" + port + "&page" }));

            var (version, printers, closing) = await WebPage.Converse(port, "page", "Labels+2", PrintCode);
            // Awaiting EvreRia's task makes sure it has finished with the spooler before the file
            // is read.
            await evreRia;

            Assert.Equal("1.0", version);
            // Printer names arrive URL-encoded, so "+" comes as "%2b"; the page sends the plain
            // name back.
            Assert.Equal(new[] { "Office", "Labels%2b2" }, printers);
            Assert.Equal("EvreRia conversation completed.", closing);
            Assert.Equal(PrintCode, File.ReadAllText(Path.Combine(SpoolFolder, "Labels+2")));
        }

        [Theory]
        [InlineData("Office", 8, "Unexpected encryption IV sent from the client. Length: 8")]
        [InlineData("No/Such", 16, null)]
        public async Task AConversationThatCannotPrintLogsWhy(string printer, int ivLength, string entry)
        {
            int port = FreePort();
            File.Delete(EventLogFile);
            // Emptying the spool folder lets the last assertion show that nothing was printed.
            Array.ForEach(Directory.GetFiles(SpoolFolder), File.Delete);
            Task evreRia = Task.Run(() => EvreRia.Main(new[] { "evreria://1.0?" + port + "&page" }));

            var (_, _, closing) = await WebPage.Converse(port, "page", printer, PrintCode, ivLength);
            await evreRia;

            // Even a conversation that couldn't print closes with the usual words.
            Assert.Equal("EvreRia conversation completed.", closing);
            // A print that the spooler refuses logs the spooler's error: the printer's file can't be made.
            Assert.Contains(entry ?? new Win32Exception(2).Message, File.ReadAllText(EventLogFile));
            Assert.Empty(Directory.GetFiles(SpoolFolder));
        }

        [Fact]
        public void APortThatIsNotANumberIsLogged()
        {
            File.Delete(EventLogFile);
            // Main returns here with no page connecting, after logging the bad port.
            EvreRia.Main(new[] { "evreria://1.0?80x&page" });
            Assert.Contains("EvreRia was started without a valid, numeric port: 80x", File.ReadAllText(EventLogFile));
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port; the listener is stopped at once so
            // EvreRia can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
