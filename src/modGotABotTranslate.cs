using System;
using System.Drawing;
using System.IO;

using GotATranslator.My;

namespace GotATranslator
{
internal static class modGotABotTranslate
{
	/// <summary>
	/// How long to wait for the robot's reply, in milliseconds.
	/// </summary>
	private const int intBotTimeOut = 5000;

	/// <summary>
	/// Translates a command from the control program, sends it to the robot and returns the
	/// robot's reply.
	/// </summary>
	public static string ftnGotABotTranslate(string strMessage)
	{
		string strCommand = strMessage.Split(new string[] { "\r\n" }, StringSplitOptions.None)[0];
		int intSpace = strCommand.IndexOf(' ');
		string strWord = intSpace < 0 ? strCommand : strCommand.Substring(0, intSpace);
		string strRest = intSpace < 0 ? "" : strCommand.Substring(intSpace);
		string strBotWord = null;

		MyProject.Forms.GotATranslatorClass.WriteComms(Color.Blue, "GotABot: " + strCommand);
		// The table is read for each command, so edits take effect without a restart.
		string strTranslations = Path.Combine(Path.GetDirectoryName(typeof(modGotABotTranslate).Assembly.Location), "Translations.txt");
		foreach (string strLine in File.ReadAllLines(strTranslations))
		{
			int intEquals = strLine.IndexOf('=');
			if (intEquals > 0 && strLine.Substring(0, intEquals).Trim() == strWord)
			{
				strBotWord = strLine.Substring(intEquals + 1).Trim();
				break;
			}
		}

		if (strBotWord == null)
		{
			if (!modPublicDeclarations.boolPassThroughUnTranslated)
			{
				MyProject.Forms.GotATranslatorClass.WriteComms(Color.Orange, " No translation for " + strWord + ": not sent");
				return "";
			}
			strBotWord = strWord;
		}

		MyProject.Forms.GotATranslatorClass.WriteComms(Color.Black, "Bot <- " + strBotWord + strRest);
		string strReply = modBotIF.ftnBot_Transmit(strBotWord + strRest, "\r\n", intBotTimeOut);
		MyProject.Forms.GotATranslatorClass.WriteComms(Color.Green, "Bot -> " + strReply.TrimEnd());
		return strReply;
	}
}
}
