// Stand-in for the web page that starts EvreRia through an evreria:// link: it plays the page's
// part of protocol version 1. Arguments: port, address, printer, print code, and optionally the
// length of the IV to send (16 unless given).
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace EvreRia.Stubs
{
    public static class WebPage
    {
        public static async Task Main(string[] args)
        {
            var (version, printers, closing) = await Converse(int.Parse(args[0]), args[1], args[2], args[3], args.Length > 4 ? int.Parse(args[4]) : 16);
            Console.WriteLine("Version: " + version);
            foreach (string printer in printers)
            {
                Console.WriteLine("Printer: " + HttpUtility.UrlDecode(printer) + " (sent as " + printer + ")");
            }
            Console.WriteLine("Closed: " + closing);
        }

        /// <summary>
        /// Connects to EvreRia, reads the version message, sends the encrypted printer and print code.
        /// </summary>
        /// <returns>The version, the printer names as sent (URL-encoded), and EvreRia's closing words.</returns>
        public static async Task<(string Version, string[] Printers, string Closing)> Converse(int port, string address, string printer, string printCode, int ivLength = 16)
        {
            var uri = new Uri("ws://localhost:" + port + "/EvreRia/" + address + "/");
            var socket = new ClientWebSocket();
            // EvreRia may still be starting: it waits five seconds for the page, so the page tries for as long.
            for (int tries = 1; ; tries++)
            {
                try
                {
                    await socket.ConnectAsync(uri, CancellationToken.None);
                    break;
                }
                catch (WebSocketException) when (tries < 50)
                {
                    socket.Dispose();
                    socket = new ClientWebSocket();
                    await Task.Delay(100);
                }
            }

            // Major and minor version, the AES-256 key, then the printers.
            byte[] message = await Receive(socket);
            string[] printers = Encoding.UTF8.GetString(message, 34, message.Length - 34).Split('\u0010');

            using (Aes aes = Aes.Create())
            {
                aes.Key = message.Skip(2).Take(32).ToArray();
                byte[] iv = RandomNumberGenerator.GetBytes(ivLength);
                byte[] data = aes.EncryptCbc(Encoding.UTF8.GetBytes(printer + '\u0010' + printCode), ivLength == 16 ? iv : new byte[16]);
                await socket.SendAsync(iv, WebSocketMessageType.Binary, true, CancellationToken.None);
                await socket.SendAsync(data, WebSocketMessageType.Binary, true, CancellationToken.None);
            }

            await Receive(socket);
            string closing = socket.CloseStatusDescription;
            await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            return (message[0] + "." + message[1], printers, closing);
        }

        private static async Task<byte[]> Receive(WebSocket socket)
        {
            var received = new MemoryStream();
            var buffer = new byte[4096];
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                received.Write(buffer, 0, result.Count);
            }
            while (!result.EndOfMessage);
            return received.ToArray();
        }
    }
}
