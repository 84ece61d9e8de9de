// Stand-in for Messenger Plus! with BotDK, a console program that does the host's part and no more:
// it loads MPPluginNET.Sample, prints its menu, and plays one conversation typed on standard input.
using System;
using System.Collections.Generic;

namespace MessengerHost
{
    /// <summary>
    /// Plays the host for the plug-in on the console: it initializes the plug-in, prints its
    /// published commands and tags, then reads lines until end of input. Slash lines go to
    /// ParseCommand, ':receive' text reaches every registered BotDK plug-in and shows only if all
    /// of them return true, ':configure' calls Configure, and other lines get their tags replaced,
    /// then Send passes them through each plug-in's OnMessageSent.
    /// </summary>
    static class Program
    {
        const string sSessionID = "1";
        const string sUserEmail = "me@example.com";
        const string sContactEmail = "contact@example.com";
        const string sContactName = "Contact";
        static readonly MPPluginNET.Sample m_objPlugin = new MPPluginNET.Sample();
        static readonly BotDK.FONT_INFO m_recFont = new BotDK.FONT_INFO { Name = "Segoe UI" };

        static void Main()
        {
            m_objPlugin.Initialize(1, sUserEmail, null);
            string sName = "", sValue = "", sHelp = "";
            int nCommands = 0, nTags = 0;
            m_objPlugin.GetPublishInfo(ref sName, ref nCommands, ref nTags);
            Console.WriteLine("Plug-in: " + sName);
            for (int i = 1; i <= nCommands; i++)
            {
                sHelp = "";
                m_objPlugin.GetPublishCommandInfo(i, ref sName, ref sValue, ref sHelp);
                Console.WriteLine("  /" + sValue + (sHelp == "" ? "" : " <" + sHelp + ">") + "  " + sName);
            }
            var lstTags = new List<string>();
            for (int i = 1; i <= nTags; i++)
            {
                m_objPlugin.GetPublishTagInfo(i, ref sName, ref sValue);
                Console.WriteLine("  " + sValue + "  " + sName);
                lstTags.Add(sValue);
            }
            Console.WriteLine("Type a message, /command text, :receive text or :configure; end of input quits.");

            string sLine;
            while ((sLine = Console.ReadLine()) != null)
            {
                string sResult = "";
                if (sLine.StartsWith("/"))
                {
                    int nSpace = (sLine + " ").IndexOf(' ');
                    string sCommand = sLine.Substring(0, nSpace);
                    if (!m_objPlugin.ParseCommand(sCommand, sLine.Substring(Math.Min(nSpace + 1, sLine.Length)), null, ref sResult))
                        Console.WriteLine("Unknown command: " + sCommand);
                    else if (!string.IsNullOrEmpty(sResult))
                        Send(sResult);
                }
                else if (sLine.StartsWith(":receive "))
                {
                    string sMessage = sLine.Substring(9);
                    bool bShow = true;
                    foreach (BotDK.IPlugin objPlugin in BotDK.PluginHostClass.Plugins.ToArray())
                        bShow &= objPlugin.OnMessageReceived(sSessionID, sMessage, m_recFont, sContactEmail, sContactName, false);
                    if (bShow)
                        Console.WriteLine(sContactName + ": " + sMessage);
                }
                else if (sLine == ":configure")
                    m_objPlugin.Configure();
                else
                {
                    foreach (string sTag in lstTags)
                    {
                        if (sLine.Contains(sTag) && m_objPlugin.ParseTag(sTag, null, ref sResult))
                            sLine = sLine.Replace(sTag, sResult);
                    }
                    Send(sLine);
                }
            }
            m_objPlugin.Uninitialize();
        }

        // Sends a message of the user's; the contact runs the same plug-in and answers its notifies (char 18 and a 5-character code).
        static void Send(string sMessage)
        {
            bool bSend = true;
            foreach (BotDK.IPlugin objPlugin in BotDK.PluginHostClass.Plugins.ToArray())
                bSend &= objPlugin.OnMessageSent(sSessionID, sMessage, m_recFont);
            if (!bSend)
                return;
            Console.WriteLine(sUserEmail + ": " + sMessage);
            string sReply = "";
            if (sMessage.Length >= 6 && sMessage[0] == (char)18
                && m_objPlugin.ReceiveNotify(sMessage.Substring(1, 5), sMessage.Substring(6), sUserEmail, null, ref sReply))
                Console.WriteLine(sContactName + ": " + sReply);
        }
    }
}
