/*
 * Drives the real program end to end. A fixture starts MyApplication on its own STA thread and
 * takes the window it opens. Each test connects as a control program over IPv6 loopback, and a
 * fake robot records and answers what the translator forwards. Results come from replies, the
 * robot's received lines and the colours in the window's log. Tests share one window and static
 * module fields, so parallel runs are disabled and each test resets that state first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GotATranslator.My;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GotATranslator.Tests
{
	/// <summary>
	/// The program as it starts itself: MyApplication shows the main form on a thread of its own.
	/// </summary>
	public class ProgramFixture
	{
		public readonly GotATranslatorClass Form;

		public ProgramFixture()
		{
			// The robot's address setting points at this machine.
			MySettings.Default["Robot_IPAddress"] = "127.0.0.1";
			MyApplication app = MyProject.Application;
			// Run blocks until the window closes, so it needs its own thread; IsBackground lets
			// the test host exit with the window still open, and Windows Forms requires STA.
			Thread thread = new Thread(() => app.Run(new string[0])) { IsBackground = true };
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			while (Application.OpenForms.Count == 0)
				Thread.Sleep(50);
			Form = (GotATranslatorClass)Application.OpenForms[0];
			Assert.Equal(IPAddress.Loopback, modPublicDeclarations.Robot_IPAddress);
		}
	}

	/// <summary>
	/// A robot peer on 127.0.0.1:9200 that answers each line with "OK ", the line, CR LF.
	/// </summary>
	public sealed class Robot : IDisposable
	{
		private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 9200);
		private readonly List<TcpClient> clients = new List<TcpClient>();
		public readonly List<string> Received = new List<string>();
		public bool Silent;

		public Robot()
		{
			// ReuseAddress lets each test bind the same port again right after the previous robot
			// was disposed.
			listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		private void Serve()
		{
			try
			{
				while (true)
				{
					// AcceptTcpClient throws once Dispose stops the listener, and the empty catch
					// turns that into the end of this loop.
					TcpClient client = listener.AcceptTcpClient();
					lock (clients) clients.Add(client);
					new Thread(() => Answer(client)) { IsBackground = true }.Start();
				}
			}
			catch (Exception) { }
		}

		private void Answer(TcpClient client)
		{
			try
			{
				StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
				string line;
				// ReadLine splits on LF, CR or CR LF, so each forwarded command is recorded
				// without its terminator; a Silent robot still records but sends nothing back.
				while ((line = reader.ReadLine()) != null)
				{
					lock (Received) Received.Add(line);
					byte[] reply = Encoding.ASCII.GetBytes("OK " + line + "\r\n");
					if (!Silent)
						client.GetStream().Write(reply, 0, reply.Length);
				}
			}
			catch (Exception) { }
		}

		public void Dispose()
		{
			listener.Stop();
			lock (clients) clients.ForEach(client => client.Close());
		}
	}

	public class ProgramTests : IClassFixture<ProgramFixture>
	{
		private readonly GotATranslatorClass Form;

		public ProgramTests(ProgramFixture fixture)
		{
			Form = fixture.Form;
			// Every test starts with pass-through on, a translation file beside the program's
			// assembly that maps MOVE to GO, and no robot link; the log is cleared on the window's
			// own thread.
			modPublicDeclarations.boolPassThroughUnTranslated = true;
			File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(modGotABotTranslate).Assembly.Location), "Translations.txt"), "MOVE=GO\n");
			Form.Invoke(new MethodInvoker(() =>
			{
				modBotIF.BotDisconnect();
				Form.rtbComms.Clear();
			}));
		}

		private static TcpClient ControlProgram()
		{
			TcpClient client = new TcpClient(AddressFamily.InterNetworkV6);
			client.Connect(IPAddress.IPv6Loopback, modPublicDeclarations.GotABot_Port);
			// The ten-second receive timeout makes a missing reply fail the test instead of
			// hanging it.
			client.ReceiveTimeout = 10000;
			return client;
		}

		private static void Send(TcpClient client, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			client.GetStream().Write(bytes, 0, bytes.Length);
		}

		/// <summary>Sends the parts apart from each other and reads one reply line.</summary>
		private static string Exchange(TcpClient client, params string[] parts)
		{
			foreach (string part in parts)
			{
				Send(client, part);
				// The pause lets each part arrive at the server as a separate receive.
				Thread.Sleep(300);
			}
			string reply = "";
			byte[] buffer = new byte[256];
			// Reads until the reply ends in CR LF, joining a reply that arrives in several chunks;
			// the receive timeout throws if nothing comes.
			while (!reply.EndsWith("\r\n"))
				reply += Encoding.ASCII.GetString(buffer, 0, client.GetStream().Read(buffer, 0, buffer.Length));
			return reply;
		}

		/// <summary>Waits for the text in the window's log and returns its colour's ARGB value.</summary>
		private int LogColour(string text)
		{
			DateTime deadline = DateTime.Now.AddSeconds(10);
			while (true)
			{
				// Selecting the found text makes SelectionColor report its colour. Color.Empty
				// means the text is not there yet, and after the deadline the caller gets Empty's
				// ARGB value, which fails any colour comparison.
				Color colour = (Color)Form.Invoke(new Func<Color>(() =>
				{
					int index = Form.rtbComms.Text.IndexOf(text);
					if (index < 0)
						return Color.Empty;
					Form.rtbComms.Select(index, text.Length);
					return Form.rtbComms.SelectionColor;
				}));
				if (colour != Color.Empty || DateTime.Now > deadline)
					return colour.ToArgb();
				Thread.Sleep(50);
			}
		}

		[Fact]
		public void StartShowsTheWindowAndServesTheControlProgramWithNoRobotListening()
		{
			Assert.True((bool)Form.Invoke(new Func<bool>(() => Form.Visible)));
			using (TcpClient client = ControlProgram())
			{
				Send(client, "STOP\r\n");
				// Expects a red connect error and a green Bot line in the log, and no bytes sent
				// back to the control program within 300 ms.
				Assert.Equal(Color.Red.ToArgb(), LogColour("SocketException While Connecting"));
				Assert.Equal(Color.Green.ToArgb(), LogColour("Bot -> "));
				Thread.Sleep(300);
				Assert.Equal(0, client.Available);
				Assert.Equal(":  GotABot connected,  Bot not connected", (string)Form.Invoke(new Func<string>(() => Form.tsslStatus.Text)));
			}
		}

		[Fact]
		public void CommandsReachTheRobotAndTheirRepliesComeBack()
		{
			using (Robot robot = new Robot())
			{
				using (TcpClient client = ControlProgram())
				{
					// MOVE becomes GO through the test translation file, and the argument 10
					// passes through unchanged.
					Assert.Equal("OK GO 10\r\n", Exchange(client, "MOVE 10\r\n"));
					Assert.Equal("OK STOP\r\n", Exchange(client, "STOP\r\n"));
				}
				// Control programs that connect and leave without a command.
				for (int i = 0; i < 10; i++)
					ControlProgram().Close();
				// This last STOP shows the server still accepts and answers after the empty
				// sessions above.
				using (TcpClient client = ControlProgram())
					Assert.Equal("OK STOP\r\n", Exchange(client, "STOP\r\n"));
				Assert.Equal(new[] { "GO 10", "STOP", "STOP" }, robot.Received);
			}
		}

		[Fact]
		public void CommandSplitOverTwoSendsIsJoined()
		{
			using (Robot robot = new Robot())
			using (TcpClient client = ControlProgram())
				Assert.Equal("OK GO 1\r\n", Exchange(client, "MO", "VE 1\r\n"));
		}

		[Fact]
		public void SilentRobotGivesATimeoutWarning()
		{
			using (Robot robot = new Robot { Silent = true })
			using (TcpClient client = ControlProgram())
			{
				Send(client, "STOP\r\n");
				Assert.Equal(Color.Orange.ToArgb(), LogColour("Timeout on STOP"));
			}
		}

		[Fact]
		public void WithPassThroughOffAnUntranslatedCommandIsNotSent()
		{
			modPublicDeclarations.boolPassThroughUnTranslated = false;
			using (Robot robot = new Robot())
			using (TcpClient client = ControlProgram())
			{
				Assert.Equal("OK GO 1\r\n", Exchange(client, "MOVE 1\r\n"));
				Send(client, "STOP\r\n");
				Assert.Equal(Color.Orange.ToArgb(), LogColour("No translation for STOP"));
				Assert.Equal(new[] { "GO 1" }, robot.Received);
			}
		}

		[Fact]
		public void SerialLinkCarriesTheCommandAndTheReply()
		{
			string link = Path.Combine(Path.GetTempPath(), "GotATranslator-test-program"), peer = Path.Combine(Path.GetTempPath(), "GotATranslator-test-robot");
			File.Delete(link);
			File.Delete(peer);
			// Creates a linked pair of pseudo-terminals: the program opens one end as its serial
			// port while the test plays the robot on the other.
			Process socat = Process.Start("socat", "PTY,link=" + link + ",rawer PTY,link=" + peer + ",rawer");
			modPublicDeclarations.boolComPort = true;
			try
			{
				modPublicDeclarations.strComPort = "COM21";
				Assert.Equal("", (string)Form.Invoke(new Func<string>(() => modBotIF.ftnBot_Transmit("STOP", "\r\n", 1000))));

				while (!File.Exists(link) || !File.Exists(peer))
					Thread.Sleep(50);
				modPublicDeclarations.strComPort = link;
				using (FileStream robot = new FileStream(peer, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
				{
					string received = "";
					new Thread(() =>
					{
						// The robot thread reads byte by byte up to LF and then replies; the
						// assertion below expects the command to arrive as STOP followed by LF
						// alone.
						while (!received.EndsWith("\n"))
							received += (char)robot.ReadByte();
						byte[] reply = Encoding.ASCII.GetBytes("OK STOP\r\n");
						robot.Write(reply, 0, reply.Length);
					}) { IsBackground = true }.Start();
					Assert.Equal("OK STOP\r\n", (string)Form.Invoke(new Func<string>(() => modBotIF.ftnBot_Transmit("STOP", "\r\n", 5000))));
					Assert.Equal("STOP\n", received);
				}
			}
			finally
			{
				// Restores the socket link for the other tests even when an assertion fails.
				modPublicDeclarations.boolComPort = false;
				socat.Kill();
			}
		}
	}
}
