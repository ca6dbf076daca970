/*
 * Hosts the main window. On load it copies the robot address, the serial-port name and the
 * serial-or-socket choice from saved settings into shared module fields. It then runs the
 * control-program server on a background thread and passes each received command to the window
 * thread through BeginInvoke. Closing the window raises the shared shutdown flag and sets the
 * server's all-done event.
 */
using System;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;

using Microsoft.VisualBasic;
using GotATranslator.My;

namespace GotATranslator
{
	/// <summary>
	/// The main window: the communications log and a status strip.
	/// </summary>
	public class GotATranslatorClass : Form
	{
		internal RichTextBox rtbComms;
		internal StatusStrip ssStatus;
		internal ToolStripStatusLabel tsslStatus;
		private modGotABotIF.GotABot1ServerClass GotABot1Server;

		public GotATranslatorClass()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			rtbComms = new RichTextBox();
			ssStatus = new StatusStrip();
			tsslStatus = new ToolStripStatusLabel();
			rtbComms.Dock = DockStyle.Fill;
			rtbComms.ReadOnly = true;
			ssStatus.Items.Add(tsslStatus);
			ClientSize = new Size(640, 400);
			Controls.Add(rtbComms);
			Controls.Add(ssStatus);
			Text = "GotATranslator";
			Load += GotATranslatorClass_Load;
			FormClosing += GotATranslatorClass_FormClosing;
		}

		private void GotATranslatorClass_Load(object sender, EventArgs e)
		{
			// IPAddress.Parse throws on a blank or malformed setting; Trim first removes stray
			// whitespace around the address.
			modPublicDeclarations.Robot_IPAddress = IPAddress.Parse(MySettings.Default.Robot_IPAddress.Trim());
			modPublicDeclarations.strComPort = MySettings.Default.strComPort;
			modPublicDeclarations.boolComPort = MySettings.Default.boolComPort;

			GotABot1Server = new modGotABotIF.GotABot1ServerClass();
			GotABot1Server.evntGotABotCommandReceived += GotABot1Server_evntGotABotCommandReceived;
			Thread thrdGotABot1Server = new Thread(GotABot1Server.Main);
			thrdGotABot1Server.IsBackground = true;
			thrdGotABot1Server.Start();
			UpdateForm();
		}

		private void GotABot1Server_evntGotABotCommandReceived(bool boolGotABotCommandReceived)
		{
			// The command is handled on the window's own thread; the receive thread waits for it.
			BeginInvoke(new MethodInvoker(modGotABotIF.GotABotParseAndRespond));
		}

		private void GotATranslatorClass_FormClosing(object sender, FormClosingEventArgs e)
		{
			modPublicDeclarations.boolShutDown = true;
			GotABot1Server.evntGotABotAllDone.Set();
		}

		public void WriteComms(Color colour, string strText)
		{
			// Moving the caret to the end first makes SelectionColor apply only to the appended
			// text, so earlier lines keep their colours.
			rtbComms.SelectionStart = rtbComms.TextLength;
			rtbComms.SelectionColor = colour;
			rtbComms.AppendText(strText + "\n");
			rtbComms.ScrollToCaret();
		}

		public void subWait(int intMilliseconds)
		{
			DateTime dateDeadline = DateAndTime.Now.AddMilliseconds(intMilliseconds);
			// Calls DoEvents every 10 ms so the window keeps repainting and handling input while
			// it waits; a zero or negative wait returns at once.
			while (DateTime.Compare(DateAndTime.Now, dateDeadline) < 0)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		public void UpdateForm()
		{
			// The robot link reported is the serial port when boolComPort is set, otherwise the
			// socket.
			bool boolBotConnected = modPublicDeclarations.boolComPort ? modBotIF.ComPort.IsOpen : modBotIF.Bot_Socket.Connected;
			tsslStatus.Text = ":  GotABot " + (modGotABotIF.GotABot1ServerClass.Connected ? "connected" : "not connected") + ",  Bot " + (boolBotConnected ? "connected" : "not connected");
			Refresh();
		}
	}
}
