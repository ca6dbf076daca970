/*
 * Holds process-wide mutable settings shared by the modules: the listener port, robot endpoint,
 * serial port choice and the shutdown flag the listener polls.
 */
using System.Net;

using Microsoft.VisualBasic;

namespace GotATranslator
{
public static class modPublicDeclarations
{

	public static int GotABot_Port = 9000;
	public static IPAddress Robot_IPAddress = IPAddress.Parse("192.168.10.192");
	public static int Robot_Port = 9200;
	public static string strComPort = "COM21";
	public static bool boolComPort = false;
	public static bool boolShutDown = false;
	public static bool boolPassThroughUnTranslated = true;
	
	

}
}
