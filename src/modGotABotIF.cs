/*
 * Runs a loopback TCP server that receives ASCII commands ending in CR LF and answers each with a
 * translated reply. Main binds the socket and posts one BeginAccept at a time. AcceptCallback
 * starts reading, and ReadCallback buffers bytes, stores each finished command in
 * strMessageFromGotABot and raises evntGotABotCommandReceived. It then blocks on the static
 * evntCommandDone until GotABotParseAndRespond fills strMessageToGotABot, so every connection
 * shares these statics.
 */
using Microsoft.VisualBasic;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GotATranslator
{
internal static class modGotABotIF
{
		/// <summary>
		/// Per-connection state passed as the async state object; the buffer is one byte longer
		/// than each 1024-byte receive.
		/// </summary>
		public class GotABot1SocketClass
	{
		public Socket workSocket = null;
		public const int BufferSize = 1024;
		public byte[] byteReceiveBuffer = new byte[BufferSize + 1];
		public StringBuilder sbReceivedData= new StringBuilder();
	}

	public class GotABot1ServerClass
	{
		public delegate void evntGotABotCommandReceivedEventHandler(bool boolGotABotCommandReceived);
		
		/// <summary>
		/// Static, so shared by every server instance; set true when a complete command arrives,
		/// false on socket errors or a shutdown disconnect.
		/// </summary>
		public static bool Connected = false;
		public ManualResetEvent evntGotABotAllDone;
		
		public event evntGotABotCommandReceivedEventHandler evntGotABotCommandReceived;
		
		public GotABot1ServerClass()
		{
			evntGotABotAllDone = new ManualResetEvent(false);
		}

		public void Main()
		{
			Socket GotABot1Socket;
			IPHostEntry ipHostInfo = Dns.GetHostEntry(Dns.GetHostName());
			IPAddress ipAddress = IPAddress.Loopback;
			modGotABotIF.strMessageToGotABot = "Listening";
			
			IPEndPoint localEndPoint = new IPEndPoint(ipAddress, modPublicDeclarations.GotABot_Port);
			GotABot1Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			GotABot1Socket.Close();
			// With IPv6 available the socket binds the IPv6 loopback with IPv6Only cleared, making
			// it dual-mode so IPv4 loopback clients can connect too.
			if (Socket.OSSupportsIPv6)
			{
				ipAddress = IPAddress.IPv6Loopback;
				localEndPoint = new IPEndPoint(ipAddress, modPublicDeclarations.GotABot_Port);
				GotABot1Socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
				GotABot1Socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, 0);
			}
			else
			{
				ipAddress = IPAddress.Loopback;
				localEndPoint = new IPEndPoint(ipAddress, modPublicDeclarations.GotABot_Port);
				GotABot1Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			}
			GotABot1Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
			GotABot1Socket.Bind(localEndPoint);

			while (true)
			{

				if (modPublicDeclarations.boolShutDown == false)
				{
					try
					{
						GotABot1Socket.Listen(100);
						// The shutdown flag is rechecked only after an accept completes, since
						// WaitOne blocks until AcceptCallback sets the event.
						do 
						{
							evntGotABotAllDone.Reset();
							modGotABotIF.evntCommandDone.Reset();

							if (modPublicDeclarations.boolShutDown == false)
								GotABot1Socket.BeginAccept(new AsyncCallback(AcceptCallback), GotABot1Socket);
							// Only one connection is accepted per pass; the loop waits until it
							// is accepted before accepting another.
							evntGotABotAllDone.WaitOne();
						} while (modPublicDeclarations.boolShutDown == false);

						if (modPublicDeclarations.boolShutDown == true)
						{
							if(GotABot1Socket.Connected)
							{
								Connected = false;
								GotABot1Socket.Disconnect(!modPublicDeclarations.boolShutDown);
							}
							GotABot1Socket.Close();
						}
					}
					catch (Exception ex)
					{
						if (GotABot1Socket.Connected)
						{
							Connected = false;
							GotABot1Socket.Disconnect(!modPublicDeclarations.boolShutDown);
						}
					}
				}
				// The outer loop never exits; after shutdown or an error it waits via subWait(500)
				// before the next pass.
				GotATranslator.My.MyProject.Forms.GotATranslatorClass.subWait(500);
			}
		}

		public void AcceptCallback(IAsyncResult ar)
		{
			try
			{
				// Releases the accept loop in Main, which resets the event and posts the next
				// BeginAccept.
				evntGotABotAllDone.Set();
				Socket listener = (Socket)ar.AsyncState;
				Socket acceptSocket = listener.EndAccept(ar);
				GotABot1SocketClass GotABot1State = new GotABot1SocketClass();
				GotABot1State.workSocket = acceptSocket;

				acceptSocket.BeginReceive(GotABot1State.byteReceiveBuffer, 0, GotABot1SocketClass.BufferSize, SocketFlags.None, new AsyncCallback(ReadCallback), GotABot1State);
			}
			catch (Exception ex)
			{
			}
		}

		public void ReadCallback(IAsyncResult ar)
		{
			string strMessage = string.Empty;
			int intBytesRead;
			Socket handler;
			GotABot1SocketClass GotABot1State;

			try
			{
				GotABot1State = (GotABot1SocketClass)ar.AsyncState;
				handler = GotABot1State.workSocket;

				intBytesRead = handler.EndReceive(ar);
				// A zero-byte read means the peer closed; no further receive is posted and the
				// socket is left as is.
				if (intBytesRead > 0)
				{
					GotABot1State.sbReceivedData.Append(Encoding.ASCII.GetString(GotABot1State.byteReceiveBuffer, 0, intBytesRead));
					strMessage = GotABot1State.sbReceivedData.ToString();

					// Bytes accumulate across reads until CR LF appears anywhere: reads of "MOVE"
					// and "1\r\n" give "MOVE1\r\n", and the whole accumulated text, including
					// anything after the CR LF, is dispatched.
					if (strMessage.IndexOf("\r\n") > -1)
					{

						Connected = true;

						GotABotToMainIF(strMessage);

						// This thread-pool callback blocks here until GotABotParseAndRespond sets
						// the event, so a handler of evntGotABotCommandReceived must lead to that
						// call or this connection stops reading.
						evntCommandDone.WaitOne();
						// The reply to this command, stored by GotABotParseAndRespond.
						Send(handler, modGotABotIF.strMessageToGotABot);
						evntCommandDone.Reset();

						GotABot1State.sbReceivedData = new StringBuilder("");
						handler.BeginReceive(GotABot1State.byteReceiveBuffer, 0, GotABot1SocketClass.BufferSize, SocketFlags.None, new AsyncCallback(ReadCallback), GotABot1State);

					}
					else
					{
						handler.BeginReceive(GotABot1State.byteReceiveBuffer, 0, GotABot1SocketClass.BufferSize, SocketFlags.None, new AsyncCallback(ReadCallback), GotABot1State);
					}
				}
			}
			catch (Exception ex)
			{
				Connected = false;
				((GotABot1SocketClass)ar.AsyncState).workSocket.Close();
			}
		}
		
		private void Send(Socket handler, string strMessage)
		{
			// Encoding.ASCII replaces characters outside 0 to 127 with '?'.
			var byteData = Encoding.ASCII.GetBytes(strMessage);

			try
			{
				handler.BeginSend(byteData, 0, byteData.Length, SocketFlags.None, new AsyncCallback(SendCallback), handler);
			}
			catch (Exception ex)
			{
			}
			
		}

		private void SendCallback(IAsyncResult ar)
		{
			try
			{
				Socket handler = (Socket)ar.AsyncState;
			}
			catch (Exception ex)
			{
			}
		}

		private void GotABotToMainIF(string strMessage)
		{
			// A pending timeout flag replaces the received text once and is then cleared.
			if(modGotABotIF.boolTimeOut)
			{
				modGotABotIF.strMessageFromGotABot = "GotABot_Timeout\r";
				modGotABotIF.boolTimeOut = false;
			}
			else
			{
				modGotABotIF.strMessageFromGotABot = strMessage;
			}

			// Copying the delegate first keeps a concurrent unsubscribe from making it null
			// between the check and the call.
			evntGotABotCommandReceivedEventHandler eventHandler = evntGotABotCommandReceived;
			if (eventHandler != null)
			{ 
				eventHandler(true);
			}
		}

	}
	

	private static ManualResetEvent evntCommandDone = new ManualResetEvent(false);
	private static bool boolTimeOut = false;
	private static string strMessageToGotABot;
	private static string strMessageFromGotABot;


	public static void GotABotParseAndRespond()
	{
		// The reply must be stored before Set, because the released read callback sends
		// strMessageToGotABot immediately.
		modGotABotIF.strMessageToGotABot = modGotABotTranslate.ftnGotABotTranslate(modGotABotIF.strMessageFromGotABot);
		
		evntCommandDone.Set();

		GotATranslator.My.MyProject.Forms.GotATranslatorClass.UpdateForm();
	}

}
}
