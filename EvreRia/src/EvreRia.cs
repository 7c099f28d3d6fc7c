using Epic.Core.Printing.Components;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace EvreRia
{
	// This class is used by the test in order to verify our logic directly without having to invoke the .exe.  Lets the internals stay internal.
	public class EvreRia
	{
		// For the writing of events into the Windows event log.
		private enum Event
		{
			// Main() is the static entry point to the program.
			LaunchedWithNoParams = 100,         // EvreRia was launched without a protocol connection string.
			LaunchedWithUnexpectedParams = 101, // EvreRia was launched with unexpected command line parameters.
			ExceptionDuringInitAndRun = 110,    // There was an exception thrown and not caught during the initialization and running of the program.

			// The constructor -- the primary entry point to the Class.
			ExceptionDuringParse = 200,         // There was an exception thrown while parsing the connection string.
			NothingToParse = 201,               // The construction of the program was called with no parameters.
			VersionNotParseable = 202,          // The version of the protocol could not be found.
			UnableToDetermineMajorVersion = 203,// The specified major version is not recognized as valid by the code.
			UnableToDetermineMinorVersion = 204,// The specified minor version is not recognized as valid by the code.

			// Run() is the websocket processing engine.
			ExceptionDuringRun = 300,           // There was an exception thrown while running the main loop.
			RunWithoutPortOrAddress = 301,      // There was no port and/or address passed into the program.
			RunInvalidPortNumber = 302,         // The port passed into the program could not be converted to a number.
			WebSocketConnectionTimeout = 303,   // The client did not create a websocket within five seconds.

			// Various types of bad data.
			UnknownMessageVersion = 304,        // When building the version message to return to the client, the version was not one we know.
			EmptyClientResponse = 305,          // The client did not return data including the printer name and print code.
			UnexpectedClientIV = 306,           // The client returned a weird encryption IV.

			// Epic.Core.Printing.Components.Win32Printer handles all of our interaction with the printer.
			ExceptionDuringPrint = 400,         // There was an exception thrown while sending data to the printer.
		}
		private const string LOG_NAME = "EvreRia";
		private const string WEBSOCKET_ADDRESS = "http://localhost:{0}/EvreRia/{1}/";

		public byte MajorVersion { get; private set; }
		public byte MinorVersion { get; private set; }
		internal const string CURRENT_PROTOCOL_VERSION = "1.0";
		private const char VERSION_DELIMITER = '?';
		private const char PARAMETER_DELIMITER = '&';
		private const char DELIMITER = '\u0010';
		/// <summary>
		/// If the program should stop processing for some reason.
		/// </summary>
		public bool Abort = false;
		/// <summary>
		/// The port on which the print buddy will listen for a socket connection.
		/// </summary>
		private string Port;
		/// <summary>
		/// A unique string on which the print buddy will accept a socket connection.
		/// </summary>
		private string UniqueAddress;
		/// <summary>
		/// The name of the printer to use (as returned as a list from the client).
		/// </summary>
		private string PrinterToUse;
		/// <summary>
		/// The code to send to the printer (as returned from the client).
		/// </summary>
		private string PrintCode;
		/// <summary>
		/// An instance of the AES encryption service provider that will be populated with varying degrees of data depending on the version of the protocol.
		/// </summary>
		private Aes AESProvider;
		/// <summary>
		/// The main entry point for the EvreRia executable.
		/// </summary>
		/// <param name="args">the arguments passed to the EvreRia executable.</param>
		public static void Main(string[] args)
		{
			// Make sure that there is, at most, one command line parameter.
			if (args.Length != 1)
			{
				if (args.Length == 0)
				{
					LogErrorEvent("EvreRia launched with no parameters.", Event.LaunchedWithNoParams);
				}
				else
				{
					LogErrorEvent("EvreRia launched with unexpected parameters: " + String.Join(" ", args), Event.LaunchedWithUnexpectedParams);
				}
				return;
			}

			// Pass into the object.
			// The single command line parameter contains everything the user hoped to send into the protocol when the page launched us.
			MainAsync(args[0]).GetAwaiter().GetResult();
		}

		// The logic has to be interruptable for unit testing...which means _some_ members need to be asynchronously waited for.
		// I'd rather not have _all_ memebers be asynchronously waited for, but the entry point cannot use 'await' unless it, itself, is asynchronous.  So be it.
		private static async Task MainAsync(string protocolArgs)
		{
			try
			{
				EvreRia pb = new EvreRia(protocolArgs);
				if (!pb.Abort)
				{
					await pb.Run();
				}
			}
			catch (Exception e)
			{
				LogException(e, Event.ExceptionDuringInitAndRun);
			}
		}

		// This public constructor exists only so that the program compiles.  The test harness will test non-default constructors.
		// <remarks>
		// Making this unreachable results in:
		//   The constructor 'EvreRia.EvreRia()' is never used
		// ... which I don't want.  So, I _have_ to leave this here.
		// </remarks>
		internal EvreRia() { }

		/// <summary>
		/// The object constructor.
		/// </summary>
		/// <param name="protocolArgs">The parameters passed to the program.  Theoretically, the connection string from the evreria:// protocol.</param>
		public EvreRia(string protocolArgs)
		{
			try
			{
				Parse(protocolArgs);
			}
			catch (Exception e)
			{
				Abort = true;
				LogException(e, Event.ExceptionDuringParse);
			}
		}

		/// <summary>
		/// Parse the protocol data passed to the program.
		/// </summary>
		/// <param name="protocolArgs">The parameters passed to the program.  Theoretically, the connection string from the epicprintpuddy:// protocol.</param>
		private void Parse(string protocolArgs)
		{
			// Make sure the program was passed in a real string to parse.
			if (String.IsNullOrEmpty(protocolArgs))
			{
				Abort = true;
				LogErrorEvent("EvreRia launched with no parameters.", Event.NothingToParse);
				return;
			}
			// First off, determine the version.
			int versionDelimiterLocation = protocolArgs.IndexOf(VERSION_DELIMITER);
			if (versionDelimiterLocation == -1)
			{
				Abort = true;
				LogErrorEvent("EvreRia launched with no version delimiter, '" + VERSION_DELIMITER + "': " + protocolArgs, Event.VersionNotParseable);
				return;
			}
			string version = protocolArgs.Substring(0, versionDelimiterLocation);
			string parameters = protocolArgs.Substring(versionDelimiterLocation + 1);
			try
			{
				SetProtocolVersion(EvreRia.CURRENT_PROTOCOL_VERSION, version);
			}
			catch (Exception)
			{
				LogErrorEvent("EvreRia couldn't process version: " + version, Event.VersionNotParseable);
			}

			// Parse the parameters using the version as a hint.
			if (MajorVersion == 1)
			{
				ParseV1(parameters);
			}
			else
			{
				Abort = true;
				LogErrorEvent("EvreRia couldn't parse unknown version: " + MajorVersion + "." + MinorVersion, Event.UnableToDetermineMajorVersion);
			}
		}

		// This is internal solely to allow the test to force it to hit _all_ possibilities.
		internal void SetProtocolVersion(string ver1, string ver2)
		{
			// If either version is 'default', treat it as 'current'.
			if (String.IsNullOrEmpty(ver1))
			{
				ver1 = EvreRia.CURRENT_PROTOCOL_VERSION;
			}
			if (String.IsNullOrEmpty(ver2))
			{
				ver2 = EvreRia.CURRENT_PROTOCOL_VERSION;
			}

			// Sanity!
			string[] vers1 = ver1.Split('.');
			if (vers1.Length != 2)
			{
				throw new Exception("Error parsing protocol version: " + ver1);
			}
			string[] vers2 = ver2.Split('.');
			if (vers2.Length != 2)
			{
				throw new Exception("Error parsing protocol version: " + ver2);
			}
			byte major1, minor1, major2, minor2;
			if (!byte.TryParse(vers1[0], out major1))
			{
				major1 = 1;
			}
			if (!byte.TryParse(vers1[1], out minor1))
			{
				minor1 = 0;
			}
			if (!byte.TryParse(vers2[0], out major2))
			{
				major2 = 1;
			}
			if (!byte.TryParse(vers2[1], out minor2))
			{
				minor2 = 0;
			}

			// Determine the lowest (if someone screwed up and specified a _higher_ version, we want to use the one that _exists_).
			// We're stuck with _lowest_ for now, until someone changes the browser to send "1.0".  But we try to do the right thing anyway.
			if (major1 < major2)
			{
				MajorVersion = major1;
				MinorVersion = minor1;
			}
			else if (major2 < major1)
			{
				MajorVersion = major2;
				MinorVersion = minor2;
			}
			else if (minor1 < minor2)
			{
				MajorVersion = major1;
				MinorVersion = minor1;
			}
			else
			{
				MajorVersion = major2;
				MinorVersion = minor2;
			}
		}

		/// <summary>
		/// Parses the parameters using the Version = 1 algorithm.
		/// </summary>
		/// <param name="parameters">How many assumptions have we made?</param>
		private void ParseV1(string parameters)
		{
			// The rules start out easy...
			string[] singleParameters = parameters.Split(PARAMETER_DELIMITER);
			try
			{
				if (MinorVersion == 0)
				{
					Port = singleParameters[0];
					UniqueAddress = singleParameters[1];
				}
				else
				{
					LogErrorEvent("EvreRia couldn't parse unknown version: " + MajorVersion + "." + MinorVersion, Event.UnableToDetermineMinorVersion);
				}
			}
			catch
			{
				// Who cares?
			}
		}

		/// <summary>
		/// This is the meat of the code.  With all that said and done in the constructor, this method kicks off the websocket connection and processes the data sent.
		/// </summary>
		/// <returns></returns>
		private async Task Run()
		{
			// Sanity check.
			if (String.IsNullOrEmpty(this.Port) || String.IsNullOrEmpty(this.UniqueAddress))
			{
				LogErrorEvent("EvreRia was started without a port and address.", Event.RunWithoutPortOrAddress);
				return;
			}
			int port;
			if (!Int32.TryParse(this.Port, out port) || port == 0)
			{
				LogErrorEvent("EvreRia was started without a valid, numeric port: " + this.Port, Event.RunInvalidPortNumber);
				return;
			}

			// Create the WebSocket listener.
			try
			{
				using HttpListener webSocketListener = new HttpListener();
				string listenerAddress = String.Format(WEBSOCKET_ADDRESS, this.Port, this.UniqueAddress);
				webSocketListener.Prefixes.Add(listenerAddress);
				webSocketListener.Start();

				// The call below blocks the thread for a bit (five seconds is what we've chosen for the WaitOne parameter),
				// and Microsoft doesn't think there's a good way to timeout, so, we're going to use Microsoft's suggestion
				// as a way to implement a timeout.
				// https://msdn.microsoft.com/en-us/library/system.net.httplistener.begingetcontext.aspx#Y2386
				IAsyncResult result = webSocketListener.BeginGetContext(new AsyncCallback(ConnectionEstablishedCallback), webSocketListener);

				// Gets signalled when a client connects or when five seconds passes...
				if (!result.AsyncWaitHandle.WaitOne(5000, true))
				{
					LogErrorEvent("EvreRia timed out waiting for client WebSocket.", Event.WebSocketConnectionTimeout);
					return;
				}

				// Nothing really needs to be done here either, since both paths write out to the log.
				HttpListenerContext context = webSocketListener.EndGetContext(result);
				if (context.Request.IsWebSocketRequest)
				{
					await ProcessConnection(context);
				}

				webSocketListener.Close();
			}
			catch (HttpListenerException e)
			{
				LogException(e, Event.ExceptionDuringRun);
				return;
			}
		}

		public static void ConnectionEstablishedCallback(IAsyncResult result)
		{
			// Who cares?
			// We just need something to be called.
		}

		/// <summary>
		/// Process the WebSocket transaction with the client.
		/// </summary>
		/// <param name="context">The connection to the client.</param>
		/// <returns>An awaited Task.</returns>
		private async Task ProcessConnection(HttpListenerContext context)
		{
			HttpListenerWebSocketContext webSocketContext = await context.AcceptWebSocketAsync(null, new TimeSpan(TimeSpan.TicksPerMinute));
			WebSocket socket = webSocketContext.WebSocket;

			// Initialize the encryption provider to send to the client.
			AESProvider = new AesCryptoServiceProvider();
			// OFB is a chained mode, just like CBC, but ECB should not be used.  Other than that, we've got leeway.
			AESProvider.Mode = CipherMode.CBC;
			// 256 is more secure than 128, but 128 is still pretty good.
			AESProvider.KeySize = 256;
			AESProvider.GenerateKey();

			byte[] responseMessage = GenerateVersionMessage();
			if (responseMessage == null)
			{
				return;
			}

			// "Send" the response to the browser.
			ArraySegment<byte> byteArray = new ArraySegment<byte>(responseMessage);
			await socket.SendAsync(byteArray, WebSocketMessageType.Binary, true, CancellationToken.None);

			// Wait for the client to "send" a response, process it.
			await ProcessVersionResponse(socket);

			// Print.
			this.Print(this.PrinterToUse, this.PrintCode);

			// Close the connection.
			await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "EvreRia conversation completed.", CancellationToken.None);
		}

		/// <summary>
		/// Receives the client's response and processes it.
		/// </summary>
		/// <param name="socket">The initialized WebSocket between the print buddy and the client.</param>
		/// <returns>An awaited Task.</returns>
		private async Task ProcessVersionResponse(WebSocket socket)
		{
			// Version = 1 is the original format and is pretty much the reference I use for writing all of the other versions.
			if (this.MajorVersion == 1)
			{
				byte[] iv = await this.ReceiveResponse(socket);
				if (iv == null)
				{
					return;
				}
				byte[] encryptedData = await this.ReceiveResponse(socket);

				this.ProcessResponseV1(iv, encryptedData);
			}
		}

		/// <summary>
		/// Receives a 'packet' (I assume, TCP/IP can do what it wants so long as it works) and returns the entire response.
		/// </summary>
		/// <param name="socket">The initialized WebSocket between the print buddy and the client.</param>
		/// <returns>An awaited Task.</returns>
		private async Task<byte[]> ReceiveResponse(WebSocket socket)
		{
			byte[] buffer = new byte[2048];
			ArraySegment<byte> bufferSegment = new ArraySegment<byte>(buffer);

			WebSocketReceiveResult result = await socket.ReceiveAsync(bufferSegment, CancellationToken.None);
			if (result == null)
			{
				return null;
			}
			// Process the response.
			if (socket.State == WebSocketState.CloseReceived)
			{
				return null;
			}
			List<byte> byteAry = new List<byte>();
			while (!result.EndOfMessage)
			{
				for (int i = 0; i < result.Count; ++i)
				{
					byteAry.Add(bufferSegment.Array[i]);
				}

				buffer = new byte[2048];
				bufferSegment = new ArraySegment<byte>(buffer);
				result = await socket.ReceiveAsync(bufferSegment, CancellationToken.None);
			}
			for (int i = 0; i < result.Count; ++i)
			{
				byteAry.Add(bufferSegment.Array[i]);
			}

			return byteAry.ToArray();
		}

		/// <summary>
		/// Creates a message based on the major version of the protocol used by the Print Buddy and the client.
		/// </summary>
		/// <remarks>
		/// Because we've already figured out what the major version _is_, we can assume no fallback.  If we ever figured out that there is a way for the protocols to be mismatched,
		/// _that's_ where I'd put an "if" statement to figure out what fallback to use.
		/// </remarks>
		/// <returns>An array of bytes containing the data in the correct format.  Null if there was an error.</returns>
		private byte[] GenerateVersionMessage()
		{
			switch (MajorVersion)
			{
				case 1:
					return GenerateMessageV1();
			}

			LogErrorEvent("EvreRia couldn't create a response for unknown version: " + MajorVersion + "." + MinorVersion, Event.UnknownMessageVersion);
			return null;
		}

		private void ProcessResponseV1(byte[] iv, byte[] encryptedData)
		{
			if (iv == null)
			{
				return;
			}
			if (encryptedData == null || encryptedData.Length < 1)
			{
				LogErrorEvent("Expected printer data was not sent from the client.", Event.EmptyClientResponse);
				return;
			}
			if (iv.Length != 16)
			{
				LogErrorEvent("Unexpected encryption IV sent from the client. Length: " + iv.Length, Event.UnexpectedClientIV);
				return;
			}

			string rawData = "";
			ICryptoTransform decrypter = this.AESProvider.CreateDecryptor(this.AESProvider.Key, iv);
			// If there is any reason to keep the Reader alive, just move this to the same level of scope the decrypter is on.
			using (MemoryStream msReader = new MemoryStream(encryptedData))
			{
				using (CryptoStream reader = new CryptoStream(msReader, decrypter, CryptoStreamMode.Read))
				{
					using (StreamReader strReader = new StreamReader(reader))
					{
						rawData = strReader.ReadToEnd();
					}
				}
			}
			int delimiterLocation = rawData.IndexOf(DELIMITER);
			this.PrinterToUse = rawData.Substring(0, delimiterLocation);
			this.PrintCode = rawData.Substring(delimiterLocation + 1);
		}

		/// <summary>
		/// Generates the response to the client according to the rules of Version = 1.
		/// </summary>
		/// <returns>An array of bytes that the WebSocket message sends to the client.</returns>
		private byte[] GenerateMessageV1()
		{
			// Create a connection string that includes all installed printers.
			// You cannot close until this has finished.
			string responseString = GetPrinterNameListString();
			byte[] utf8Bytes = Encoding.UTF8.GetBytes(responseString);
			int sendableBytes = utf8Bytes.Length;
			int encryptionKeySize = AESProvider.KeySize / 8;
			byte[] responseArray = new byte[2 + encryptionKeySize + sendableBytes];
			responseArray[0] = MajorVersion;
			responseArray[1] = MinorVersion;
			int encryptionKeyOffset = 2;
			Buffer.BlockCopy(this.AESProvider.Key, 0, responseArray, encryptionKeyOffset, AESProvider.Key.Length);
			encryptionKeyOffset += AESProvider.Key.Length;
			Buffer.BlockCopy(utf8Bytes, 0, responseArray, encryptionKeyOffset, sendableBytes);
			return responseArray;
		}

		/// <summary>
		/// Prints the page to a local printer.
		/// </summary>
		private void Print(string printerName, string printCode)
		{
			// Are we within our rights?
			if (String.IsNullOrEmpty(printerName) || String.IsNullOrEmpty(printCode))
			{
				return;
			}

			int codeLength = printCode.Length;
			byte[] printCodeArray = new byte[codeLength];
			IntPtr unmanagedPrintCode = Marshal.StringToCoTaskMemAnsi(printCode);
			Marshal.Copy(unmanagedPrintCode, printCodeArray, 0, codeLength);
			try
			{
				Win32Printer printer = new Win32Printer(printerName.Normalize()); // Make sure the fancy parts of the locale are taken care of.
				printer.StartDocPrinter("EvreRia Document", "");
				printer.StartPagePrinter();
				printer.WritePrinter(printCodeArray, codeLength);
				printer.EndPagePrinter();
				printer.EndDocPrinter();
				printer.ClosePrinter();
			}
			catch (Exception e)
			{
				LogException(e, Event.ExceptionDuringPrint);
				return;
			}
			finally
			{
				Marshal.FreeCoTaskMem(unmanagedPrintCode);
			}
		}

		/// <summary>
		/// Gets a string of URL-encoded printer names that can be used within a URL.  The first one is the default printer.
		/// A separate routine boils individual URL-encoded printer-names down to a past-able delimited string.
		/// </summary>
		/// <returns>A string representing all of the printers.</returns>
		public static string GetPrinterNameListString()
		{
			string delimiter = char.ToString(DELIMITER);
			// In order to make sure the default printer is first, if possible, we will call it out separately.
			string defaultPrinter = HttpUtility.UrlEncode(new PrinterSettings().PrinterName);
			string printerNameString = defaultPrinter + delimiter;
			foreach (String printerName in PrinterSettings.InstalledPrinters)
			{
				string urlEncodedPrinterName = HttpUtility.UrlEncode(printerName);
				if (urlEncodedPrinterName != defaultPrinter)
				{
					// Don't put the default in twice.
					printerNameString += urlEncodedPrinterName + delimiter;
				}
			}

			// There is a delimiter at the end that we're simply going to chop off.
			return printerNameString.Substring(0, printerNameString.Length - 1);
		}

		// Recursion if there is an InnerException.
		private static void LogException(Exception e, Event ev)
		{
			if (e.InnerException != null)
			{
				LogException(e.InnerException, ev);
			}
			else
			{
				LogErrorEvent(e.Message + Environment.NewLine + e.StackTrace, ev);
			}
		}

		// Writes error events to the Windows event log.
		private static void LogErrorEvent(string message, Event ev)
		{
			try
			{
				new EventLogger(LOG_NAME).WriteEntry(message, EventLogEntryType.Error, (int)ev);
			}
			catch
			{
				// Really?
				// You want to argue with us?!
			}
		}
	}
}
