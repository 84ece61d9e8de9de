// Stand-in for BotDK's COM interop, which comes from BotDK's type library and can't be had here.
// Only what Sample.cs uses. Every PluginHostClass reaches the one BotDK: its registered plugins
// are kept in one list, through which the host stand-in and the tests hand BotDK events on.
using System;
using System.Collections.Generic;

namespace BotDK
{
    public interface IPlugin
    {
        void OnIncomingConversation(string sSessionID);
        void OnOutgoingConversation(string sSessionID);
        void OnEndConversation(string sSessionID);
        bool OnMessageSent(string sSessionID, string sMessage, FONT_INFO recFontInfo);
        bool OnMessageReceived(string sSessionID, string sMessage, FONT_INFO recFontInfo, string sSenderSignIn, string sSenderFriendly, bool bHidden);
        void OnParticipantJoined(string sSessionID, string sSignIn);
        void OnParticipantLeft(string sSessionID, string sSignIn, bool bIdle);
    }

    public struct FONT_INFO
    {
        public string Name;
        public int Color;
        public int Style;
        public byte CharacterSet;
        public byte PitchAndFamily;
    }

    public interface PluginHost
    {
        bool RegisterPlugin(IPlugin objPlugin);
        bool UnregisterPlugin(IPlugin objPlugin);
        void SendMessage(string sSessionID, bool bHidden, FONT_INFO recFontInfo, string sMessage);
    }

    public class PluginHostClass : PluginHost
    {
        public static readonly List<IPlugin> Plugins = new List<IPlugin>();

        public bool RegisterPlugin(IPlugin objPlugin)
        {
            if (Plugins.Contains(objPlugin))
                return false;
            Plugins.Add(objPlugin);
            return true;
        }

        public bool UnregisterPlugin(IPlugin objPlugin)
        {
            return Plugins.Remove(objPlugin);
        }

        public void SendMessage(string sSessionID, bool bHidden, FONT_INFO recFontInfo, string sMessage)
        {
            Console.WriteLine("BotDK in " + sSessionID + ": " + sMessage + " [" + recFontInfo.Name + ", colour " + recFontInfo.Color.ToString("X6") + "]");
        }
    }
}
