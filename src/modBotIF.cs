/*
 * Sends text commands to a robot and collects its reply text until an expected substring appears
 * or a millisecond deadline passes. The link is either a TCP socket or a serial port, chosen by a
 * shared flag on each call. Both paths connect lazily, so the first transmit, or the first after a
 * failure, opens the link. Failures are logged to the main form and tear the link down. The caller
 * then gets whatever text was gathered, possibly empty, and the next transmit reconnects. Waiting
 * loops call Application.DoEvents so the form keeps processing messages while blocked.
 */
using GotATranslator.My;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Drawing;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace GotATranslator
{
    [StandardModule]
    internal sealed partial class modBotIF
    {
        /// <summary>
        /// Shared socket for the TCP path; BotDisconnect swaps in a fresh instance, because a
        /// closed Socket object cannot be connected again.
        /// </summary>
        public static Socket Bot_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        /// <summary>
        /// Shared serial port; ftnOpenComPort replaces it with the object OpenSerialPort returns,
        /// and CloseComPort disposes it.
        /// </summary>
        public static SerialPort ComPort = new SerialPort();

        /// <summary>
        /// A timeout of 0 means send only: both paths then return an empty string without reading.
        /// </summary>
        public static string ftnBot_Transmit(string strCommand, string strResponse, int intTimeOut)
        {
            if (modPublicDeclarations.boolComPort)
            {
                return ftnBot_ComPortTransmit(strCommand, strResponse, intTimeOut);
            }

            return ftnBot_SocketTransmit(strCommand, strResponse, intTimeOut);
        }

        public static string ftnBot_SocketTransmit(string strCommand, string strResponse, int intTimeOut)
        {
            string result = "";
            // The command goes out as ASCII with CRLF appended; ftnGetBotResponse treats a
            // trailing CRLF as the end of a reply.
            byte[] bytes = Encoding.ASCII.GetBytes(strCommand + "\r\n");
            Application.DoEvents();
            if (Bot_Socket == null | !Bot_Socket.Connected)
            {
                BotConnect();
            }

            if (Bot_Socket.Connected)
            {
                try
                {
                    Bot_Socket.Send(bytes, bytes.Length, SocketFlags.None);
                    // With a nonzero timeout, the reply is gathered until strResponse appears;
                    // otherwise result stays empty.
                    if (intTimeOut != 0)
                    {
                        result = ftnWaitForExpectedResponse(strResponse, intTimeOut, strCommand);
                    }
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    Interaction.MsgBox(" ERROR: Socket Exception While Connecting: \r\n Error Message Received: " + ex.Message + "\r\nPlease restart GotATranslator", MsgBoxStyle.Critical);
                    MyProject.Forms.GotATranslatorClass.WriteComms(Color.Red, " SocketException While Connecting: .    Error Message Received: " + ex.Message);
                    MyProject.Forms.GotATranslatorClass.WriteComms(Color.Red, Environment.StackTrace);
                    Application.DoEvents();
                    MyProject.Forms.GotATranslatorClass.subWait(1000);
                    // Discarding the socket here makes the next transmit reconnect through
                    // BotConnect instead of reusing a broken connection.
                    BotDisconnect();
                    ProjectData.ClearProjectError();
                }
            }

            return result;
        }

        private static void BotConnect()
        {
            IPEndPoint remoteEP = new IPEndPoint(modPublicDeclarations.Robot_IPAddress, modPublicDeclarations.Robot_Port);
            Application.DoEvents();
            try
            {
                // Blocking mode with 1000 ms send and receive timeouts, so a stalled Send or
                // Receive throws rather than hanging the UI indefinitely.
                Bot_Socket.Blocking = true;
                Bot_Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, optionValue: true);
                Bot_Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 1000);
                Bot_Socket.ReceiveTimeout = 1000;
                Bot_Socket.SendTimeout = 1000;
                // Connect blocks; a refused or unreachable endpoint throws SocketException,
                // handled below by resetting the socket.
                Bot_Socket.Connect(remoteEP);
                Application.DoEvents();
                if (!Bot_Socket.Connected)
                {
                    Application.DoEvents();
                    return;
                }

                Bot_Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 1000);
                Bot_Socket.ReceiveTimeout = 1000;
                // Short 100 ms pause after a successful connect before the caller's first Send.
                MyProject.Forms.GotATranslatorClass.subWait(100);
            }
            catch (SocketException ex)
            {
                ProjectData.SetProjectError(ex);
                MyProject.Forms.GotATranslatorClass.WriteComms(Color.Red, " SocketException While Connecting.    Error Message Received: " + ex.Message);
                MyProject.Forms.GotATranslatorClass.WriteComms(Color.Red, Environment.StackTrace);
                Application.DoEvents();
                BotDisconnect();
                ProjectData.ClearProjectError();
            }
        }

        public static void BotDisconnect()
        {
            try
            {
                if (Bot_Socket != null)
                {
                    // Disconnect, then Close, then a new unconnected socket, so Bot_Socket is left
                    // ready for BotConnect.
                    Bot_Socket.Disconnect(reuseSocket: true);
                    Bot_Socket.Close();
                    Bot_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                }
            }
            catch (SocketException ex)
            {
                ProjectData.SetProjectError(ex);
                MyProject.Forms.GotATranslatorClass.WriteComms(Color.Red, " SocketException on Disconnect.    Message Received: " + ex.Message);
                MyProject.Forms.GotATranslatorClass.WriteComms(Color.Red, Environment.StackTrace);
                ProjectData.ClearProjectError();
            }

            // Repaints the main form after the connection state changes.
            MyProject.Forms.GotATranslatorClass.Refresh();
        }

        public static string ftnGetBotResponse(int intTimeOut)
        {
            int intBytesRead = 0;
            byte[] buffer = new byte[256];
            string result = "";
            Application.DoEvents();
            DateTime dateDeadline = DateAndTime.Now.AddMilliseconds(intTimeOut);
            if (Bot_Socket.Connected)
            {
                do
                {
                    try
                    {
                        // Poll waits up to 1,000,000 microseconds (1 s) for readable data. A
                        // single pass can therefore overrun the deadline by up to about a second.
                        if (Bot_Socket.Poll(1000000, SelectMode.SelectRead))
                        {
                            // Reads at most 256 bytes per pass; longer replies are accumulated
                            // across passes.
                            intBytesRead = Bot_Socket.Receive(buffer, buffer.Length, SocketFlags.None);
                            result += Encoding.ASCII.GetString(buffer, 0, intBytesRead);
                        }
                    }
                    catch (Exception ex)
                    {
                        ProjectData.SetProjectError(ex);
                        // Any receive error discards everything read so far and resets the socket,
                        // so the caller sees an empty reply.
                        result = "";
                        BotDisconnect();
                        ProjectData.ClearProjectError();
                    }

                    Application.DoEvents();
                }
                while (DateTime.Compare(DateAndTime.Now, dateDeadline) <= 0 && Strings.InStr(Strings.Right(result, 2), "\r\n") == 0);
            }
            else
            {
                result = "";
                MyProject.Forms.GotATranslatorClass.tsslStatus.Text = ":  WARNING - Bot not connected";
                Application.DoEvents();
            }

            return result;
        }

        public static string ftnWaitForExpectedResponse(string strResponse, int intTimeOut, string strCommand)
        {
            string text = "";
            DateTime dateDeadline = DateAndTime.Now.AddMilliseconds(intTimeOut);
            do
            {
                // Each call gets only the remaining time; with 5000 ms and a first chunk back
                // after 1200 ms, the next call gets about 3800 ms. Being a do-while, it reads at
                // least once even if the deadline has already passed.
                text += ftnGetBotResponse((int)(dateDeadline - DateAndTime.Now).TotalMilliseconds);
            }
            while (DateTime.Compare(DateAndTime.Now, dateDeadline) <= 0 && Strings.InStr(text, strResponse) == 0);
            // The warning is logged only when strResponse never appeared; the partial text is
            // still returned.
            if (Strings.InStr(text, strResponse) == 0)
            {
                MyProject.Forms.GotATranslatorClass.WriteComms(Color.Orange, Conversions.ToString(DateAndTime.Now) + " }}}}}}}}}}  WARNING: Bot Communication Timeout on " + strCommand + " while waiting for " + strResponse);
            }

            return text;
        }

        public static string ftnBot_ComPortTransmit(string strCommand, string strResponse, int intTimeOut)
        {
            string text = "";
            if (ComPort == null | !ComPort.IsOpen)
            {
                ftnOpenComPort();
            }

            if (ComPort.IsOpen)
            {
                try
                {
                    // WriteLine appends the port's NewLine, not the explicit CRLF the socket path
                    // adds.
                    ComPort.WriteLine(strCommand);
                    if (intTimeOut != 0)
                    {
                        DateTime dateDeadline = DateAndTime.Now.AddMilliseconds(intTimeOut);
                        if (ComPort.IsOpen)
                        {
                            do
                            {
                                // Busy-polls BytesToRead with DoEvents and no sleep, appending
                                // whatever has arrived until strResponse is found or time runs
                                // out.
                                if (ComPort.BytesToRead > 0)
                                {
                                    text += ComPort.ReadExisting();
                                }

                                Application.DoEvents();
                            }
                            while (DateTime.Compare(DateAndTime.Now, dateDeadline) <= 0 && Strings.InStr(text, strResponse) == 0);
                            // Only a deadline overrun is reported; a response found in time logs
                            // nothing.
                            if (DateTime.Compare(DateAndTime.Now, dateDeadline) > 0)
                            {
                                MyProject.Forms.GotATranslatorClass.WriteComms(Color.Orange, Conversions.ToString(DateAndTime.Now) + " }}}}}}}}}}  WARNING: Bot Communication Timeout while waiting for " + strResponse);
                            }

                            // Leftover bytes are discarded so the next command does not match
                            // stale text from this exchange.
                            ComPort.DiscardInBuffer();
                            ComPort.DiscardOutBuffer();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    MyProject.Forms.GotATranslatorClass.WriteComms(Color.Red, " ERROR: ComPort: .    Error Message Received: " + ex.Message);
                    MyProject.Forms.GotATranslatorClass.WriteComms(Color.Red, Environment.StackTrace);
                    Application.DoEvents();
                    CloseComPort();
                    ProjectData.ClearProjectError();
                }
            }

            return text;
        }

        private static bool ftnOpenComPort()
        {
            bool boolOpened = false;
            try
            {
                if (ComPort.IsOpen)
                {
                    ComPort.Close();
                }

                // Opens strComPort at 19200 baud, no parity, 8 data bits, two stop bits; any
                // existing open port is closed first.
                ComPort = MyProject.Computer.Ports.OpenSerialPort(modPublicDeclarations.strComPort, 19200, Parity.None, 8, StopBits.Two);
                ComPort.DiscardInBuffer();
                ComPort.DiscardOutBuffer();
                // 2000 ms timeouts bound the blocking WriteLine call.
                ComPort.ReadTimeout = 2000;
                ComPort.WriteTimeout = 2000;
                boolOpened = ComPort.IsOpen;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                CloseComPort();
                boolOpened = false;
                ProjectData.ClearProjectError();
            }

            // If opening failed yet the port reports open, it is closed so no half-initialised
            // port is left behind.
            if (!boolOpened & ComPort.IsOpen)
            {
                CloseComPort();
            }

            return boolOpened;
        }

        private static void CloseComPort()
        {
            if (ComPort.IsOpen)
            {
                ComPort.DiscardInBuffer();
                ComPort.DiscardOutBuffer();
                ComPort.Close();
            }

            // Disposed whether or not it was open, so ComPort must be reopened through
            // ftnOpenComPort before further use.
            ComPort.Dispose();
        }
    }
}
