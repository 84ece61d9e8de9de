/*
 * Implements a chat plugin exposed to COM that answers "!hello" messages, publishes five slash
 * commands and one tag, and answers one notify code, while a static helper broadcasts registered
 * window messages for toasts and name changes. The host object built in the constructor is
 * registered in Initialize, unregistered in Uninitialize, and used to send replies in between.
 * Each event can be called through the _Sample COM interface and through BotDK.IPlugin, and both
 * explicit implementations forward to one public method. Commands and the tag are advertised
 * through GetPublishInfo and the index-based info methods, then dispatched by ParseCommand and
 * ParseTag; the ping command's result carries the notify code that ReceiveNotify answers.
 */
using System;
using Microsoft.VisualBasic;
namespace MPPluginNET
{
    /// <summary>
    /// ClassInterfaceType.None stops COM from generating a class interface, so clients reach the
    /// object through _Sample; the Guid here repeats ClassId, and ComClass takes the three id
    /// constants declared below.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("F88A485B-EDE8-4199-B296-E02A315983B2")]
    [Microsoft.VisualBasic.ComClass(Sample.ClassId, Sample.InterfaceId, Sample.EventsId)]
    public class Sample : Sample._Sample, BotDK.IPlugin
    {
        /// <summary>
        /// Empty handler; the two explicit implementations below route both interfaces' calls here,
        /// so code added in this body serves _Sample and BotDK.IPlugin callers alike.
        /// </summary>
        public void OnIncomingConversation(string sSessionID)
        {
        }

        void _Sample.OnIncomingConversation(string sSessionID)
        {
            OnIncomingConversation(sSessionID);
        }

        void BotDK.IPlugin.OnIncomingConversation(string sSessionID)
        {
            OnIncomingConversation(sSessionID);
        }

        public void OnOutgoingConversation(string sSessionID)
        {
        }

        void _Sample.OnOutgoingConversation(string sSessionID)
        {
            OnOutgoingConversation(sSessionID);
        }

        void BotDK.IPlugin.OnOutgoingConversation(string sSessionID)
        {
            OnOutgoingConversation(sSessionID);
        }

        public void OnEndConversation(string sSessionID)
        {
        }

        void _Sample.OnEndConversation(string sSessionID)
        {
            OnEndConversation(sSessionID);
        }

        void BotDK.IPlugin.OnEndConversation(string sSessionID)
        {
            OnEndConversation(sSessionID);
        }

        /// <summary>
        /// Takes the first six characters with the one-based Mid, lowercases them and compares
        /// ordinally, so "!HELLO world" matches while "!hel" (shorter than six) and " !hello" do
        /// not. On a match it replies in the same session through the host and returns false; any
        /// other message returns true with no reply, and recFontInfo is never read.
        /// </summary>
        public bool OnMessageSent(string sSessionID, string sMessage, BotDK.FONT_INFO recFontInfo)
        {
            if (Strings.StrComp(Strings.LCase(Strings.Mid(sMessage, 1, 6)), "!hello", Microsoft.VisualBasic.CompareMethod.Binary) == 0)
            {
                // The reply font starts from default on each match, so any field not set here
                // stays zero.
                BotDK.FONT_INFO recReplyFont = default;
                recReplyFont.Name = "MS Sans Serif";
                recReplyFont.Color = 0xff;
                recReplyFont.Style = 3;
                recReplyFont.CharacterSet = 0;
                recReplyFont.PitchAndFamily = 18;
                // Relies on m_objBotDKHost, which the constructor sets before any event can
                // arrive.
                m_objBotDKHost.SendMessage(sSessionID, false, recReplyFont, "Hi! How's life?");
                return false;
            }
            else
            {
                return true;
            }
        }

        bool _Sample.OnMessageSent(string sSessionID, string sMessage, BotDK.FONT_INFO recFontInfo)
        {
            return OnMessageSent(sSessionID, sMessage, recFontInfo);
        }

        bool BotDK.IPlugin.OnMessageSent(string sSessionID, string sMessage, BotDK.FONT_INFO recFontInfo)
        {
            return OnMessageSent(sSessionID, sMessage, recFontInfo);
        }

        /// <summary>
        /// Same "!hello" test and reply as OnMessageSent, except the font is built before the test;
        /// the sender names, bHidden and recFontInfo don't affect the result.
        /// </summary>
        public bool OnMessageReceived(string sSessionID, string sMessage, BotDK.FONT_INFO recFontInfo, string sSenderSignIn, string sSenderFriendly, bool bHidden)
        {
            BotDK.FONT_INFO recReplyFont = default;
            recReplyFont.Name = "MS Sans Serif";
            recReplyFont.Color = 0xff;
            recReplyFont.Style = 3;
            recReplyFont.CharacterSet = 0;
            recReplyFont.PitchAndFamily = 18;
            if (Strings.StrComp(Strings.LCase(Strings.Mid(sMessage, 1, 6)), "!hello", Microsoft.VisualBasic.CompareMethod.Binary) == 0)
            {
                m_objBotDKHost.SendMessage(sSessionID, false, recReplyFont, "Hi! How's life?");
                return false;
            }
            else
            {
                return true;
            }
        }

        bool _Sample.OnMessageReceived(string sSessionID, string sMessage, BotDK.FONT_INFO recFontInfo, string sSenderSignIn, string sSenderFriendly, bool bHidden)
        {
            return OnMessageReceived(sSessionID, sMessage, recFontInfo, sSenderSignIn, sSenderFriendly, bHidden);
        }

        bool BotDK.IPlugin.OnMessageReceived(string sSessionID, string sMessage, BotDK.FONT_INFO recFontInfo, string sSenderSignIn, string sSenderFriendly, bool bHidden)
        {
            return OnMessageReceived(sSessionID, sMessage, recFontInfo, sSenderSignIn, sSenderFriendly, bHidden);
        }

        public void OnParticipantJoined(string sSessionID, string sSignIn)
        {
        }

        void _Sample.OnParticipantJoined(string sSessionID, string sSignIn)
        {
            OnParticipantJoined(sSessionID, sSignIn);
        }

        void BotDK.IPlugin.OnParticipantJoined(string sSessionID, string sSignIn)
        {
            OnParticipantJoined(sSessionID, sSignIn);
        }

        public void OnParticipantLeft(string sSessionID, string sSignIn, bool bIdle)
        {
        }

        void _Sample.OnParticipantLeft(string sSessionID, string sSignIn, bool bIdle)
        {
            OnParticipantLeft(sSessionID, sSignIn, bIdle);
        }

        void BotDK.IPlugin.OnParticipantLeft(string sSessionID, string sSignIn, bool bIdle)
        {
            OnParticipantLeft(sSessionID, sSignIn, bIdle);
        }

        /// <summary>
        /// Creates the host that SendMessage, RegisterPlugin and UnregisterPlugin are called on;
        /// every other member assumes it is already set.
        /// </summary>
        public Sample()
        {
            m_objBotDKHost = new BotDK.PluginHostClass();
        }

        /// <summary>
        /// These strings repeat the Guid attributes on the class and on _Sample, so a change to one
        /// must be made to the other as well.
        /// </summary>
        public const string ClassId = "F88A485B-EDE8-4199-B296-E02A315983B2";
        public const string InterfaceId = "59BBC7F9-DF2B-47BE-B135-F6B2D243458A";
        public const string EventsId = "18DFAF33-EAE4-421B-B173-49E5B8935680";
        /// <summary>
        /// Shared by the message handlers and the registration methods; typed as PluginHost but
        /// created as PluginHostClass.
        /// </summary>
        BotDK.PluginHost m_objBotDKHost;

        /// <summary>
        /// The DispId values fix the dispatch numbers that late-bound callers use, so renumbering
        /// members changes which method those callers invoke.
        /// </summary>
        [System.Runtime.InteropServices.Guid("59BBC7F9-DF2B-47BE-B135-F6B2D243458A")]
        public interface _Sample
        {
            [System.Runtime.InteropServices.DispId(1)]
            void OnIncomingConversation(string sSessionID);
            [System.Runtime.InteropServices.DispId(2)]
            void OnOutgoingConversation(string sSessionID);
            [System.Runtime.InteropServices.DispId(3)]
            void OnEndConversation(string sSessionID);
            [System.Runtime.InteropServices.DispId(4)]
            bool OnMessageSent(string sSessionID, string sMessage, BotDK.FONT_INFO recFontInfo);
            [System.Runtime.InteropServices.DispId(5)]
            bool OnMessageReceived(string sSessionID, string sMessage, BotDK.FONT_INFO recFontInfo, string sSenderSignIn, string sSenderFriendly, bool bHidden);
            [System.Runtime.InteropServices.DispId(6)]
            void OnParticipantJoined(string sSessionID, string sSignIn);
            [System.Runtime.InteropServices.DispId(7)]
            void OnParticipantLeft(string sSessionID, string sSignIn, bool bIdle);
            [System.Runtime.InteropServices.DispId(8)]
            bool Initialize(int nVersion, string sUserEmail, object oMessenger);
            [System.Runtime.InteropServices.DispId(9)]
            object Uninitialize();
            [System.Runtime.InteropServices.DispId(10)]
            object Configure();
            [System.Runtime.InteropServices.DispId(11)]
            bool GetPublishInfo(ref string sPluginName, ref int nCommandCount, ref int nTagCount);
            [System.Runtime.InteropServices.DispId(12)]
            object GetPublishCommandInfo(int nCommandIdx, ref string sName, ref string sValue, ref string sHelp);
            [System.Runtime.InteropServices.DispId(13)]
            object GetPublishTagInfo(int nTagIdx, ref string sName, ref string sValue);
            [System.Runtime.InteropServices.DispId(14)]
            bool ParseCommand(string sCommand, string sCommandArg, object oConversationWnd, ref string sResult);
            [System.Runtime.InteropServices.DispId(15)]
            bool ParseTag(string sTag, object oConversationWnd, ref string sResult);
            [System.Runtime.InteropServices.DispId(16)]
            bool ReceiveNotify(string sNotifyCode, string sText, string sContactName, object oConversationWnd, ref string sTextToSend);
        }

        /// <summary>
        /// Registers this instance with the host and always returns true; nVersion, sUserEmail and
        /// oMessenger are not read.
        /// </summary>
        public bool Initialize(int nVersion, string sUserEmail, object oMessenger)
        {
            if (m_objBotDKHost.RegisterPlugin(this))
            {
            }
            else
            {
            }

            return true;
        }

        /// <summary>
        /// Unregisters the instance that Initialize registered and always returns null.
        /// </summary>
        public object Uninitialize()
        {
            if (m_objBotDKHost.UnregisterPlugin(this))
            {
            }
            else
            {
            }

            return null;
        }

        public object Configure()
        {
            Interaction.MsgBox("Sample plugin made in Visual Basic .NET, extended with BotDK features!\nAuthors: Quillfox, Brambleton", default, "About Sample in VB...");
            return null;
        }

        /// <summary>
        /// The counts 5 and 1 tell the caller how many indices to query and match the branches in
        /// GetPublishCommandInfo (1 to 5) and GetPublishTagInfo (1), so a new command needs both a
        /// branch there and a higher nCommandCount.
        /// </summary>
        public bool GetPublishInfo(ref string sPluginName, ref int nCommandCount, ref int nTagCount)
        {
            sPluginName = "Sample in VB.NET extended with BotDK features!";
            nCommandCount = 5;
            nTagCount = 1;
            return true;
        }

        /// <summary>
        /// Indices are one-based; an index outside 1 to 5 leaves all three ref arguments unchanged,
        /// and commands 2 to 4 leave sHelp as the caller passed it. Always returns null.
        /// </summary>
        public object GetPublishCommandInfo(int nCommandIdx, ref string sName, ref string sValue, ref string sHelp)
        {
            if (nCommandIdx == 1)
            {
                sName = "Display Parameter";
                // The published value has no leading slash, while ParseCommand compares against
                // "/" plus this value.
                sValue = "xsamplevb2";
                sHelp = "any text";
            }
            else if (nCommandIdx == 2)
            {
                sName = "Ping";
                sValue = "xpingvb2";
            }
            else if (nCommandIdx == 3)
            {
                sName = "Bybye";
                sValue = "xbyevb2";
            }
            else if (nCommandIdx == 4)
            {
                sName = "Display Toast";
                sValue = "xtoastvb2";
            }
            else if (nCommandIdx == 5)
            {
                sName = "Changes Display Name";
                sValue = "xnamevb2";
                sHelp = "new name";
            }

            return null;
        }

        /// <summary>
        /// Only index 1 is filled; ParseTag compares against this exact sValue, brackets included.
        /// </summary>
        public object GetPublishTagInfo(int nTagIdx, ref string sName, ref string sValue)
        {
            if (nTagIdx == 1)
            {
                sName = "Random Quote";
                sValue = "(!XSAMPVB2)";
            }

            return null;
        }

        /// <summary>
        /// Lowercases the command and tests it against each slash-prefixed name, returning true
        /// with sResult set on a match and false with sResult untouched otherwise. The first four
        /// tests use string.Compare, which is case-sensitive, so the lowercasing is what lets
        /// "/XPINGVB2" match; the last uses a Text comparison, which ignores case on its own.
        /// </summary>
        public bool ParseCommand(string sCommand, string sCommandArg, object oConversationWnd, ref string sResult)
        {
            if (string.Compare(Strings.LCase(sCommand), "/xsamplevb2") == 0)
            {
                string sMsg = "The parameter is: " + sCommandArg;
                Interaction.MsgBox(sMsg);
                // The command's effect is the message box, so it hands back an empty result.
                sResult = "";
                return true;
            }
            else if (string.Compare(Strings.LCase(sCommand), "/xpingvb2") == 0)
            {
                // Builds Chr(nCCNotify), that is character 18, followed by "smvp2" and then
                // "Ping?"; "smvp2" is the same code ReceiveNotify checks for.
                sResult = Strings.Chr(MPPluginConst.nCCNotify).ToString() + "smvp2";
                sResult += "Ping?";
                return true;
            }
            else if (string.Compare(Strings.LCase(sCommand), "/xbyevb2") == 0)
            {
                // The result holds two lines joined by "\n", each starting with "#", the same form
                // ReceiveNotify uses for its follow-up lines.
                sResult = "#I'm leaving, see ya!\n";
                sResult += "#/away";
                return true;
            }
            else if (string.Compare(Strings.LCase(sCommand), "/xtoastvb2") == 0)
            {
                // DisplayToast always returns true, so its result carries nothing to check.
                MPPluginConst.DisplayToast("Be happy!", "Toast Plugin Sample", "http://www.toastsample.example", true);
                sResult = "";
                return true;
            }
            else if (Strings.StrComp(Strings.LCase(sCommand), "/xnamevb2", Microsoft.VisualBasic.CompareMethod.Text) == 0)
            {
                // Passes the argument text unchanged as the new name; the command returns true
                // whatever SetNewName reports.
                MPPluginConst.SetNewName(sCommandArg);
                sResult = "";
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Matches the tag exactly and case-sensitively against the value published by
        /// GetPublishTagInfo; any other tag returns false with sResult untouched.
        /// </summary>
        public bool ParseTag(string sTag, object oConversationWnd, ref string sResult)
        {
            if (string.Compare(sTag, "(!XSAMPVB2)") == 0)
            {
                // Randomize reseeds from the system timer on every call; Rnd gives a value in [0,
                // 1), so multiplying by 3 and truncating with Int gives 0, 1 or 2, e.g. 0.71 * 3 =
                // 2.13 gives 2 and "[quote 3]".
                VBMath.Randomize();
                int nIdx = (int)Conversion.Int(VBMath.Rnd() * 3);
                if (nIdx == 0)
                    sResult = "[quote 1]";
                else if (nIdx == 1)
                    sResult = "[quote 2]";
                else
                    sResult = "[quote 3]";
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Handles only the "smvp2" code built by the ping command, replying with three lines:
        /// "Pong!", a line starting "#/brb" and a line starting "#5#". Any other code returns false
        /// and leaves sTextToSend unchanged; sText, sContactName and oConversationWnd are not read.
        /// </summary>
        public bool ReceiveNotify(string sNotifyCode, string sText, string sContactName, object oConversationWnd, ref string sTextToSend)
        {
            if (string.Compare(sNotifyCode, "smvp2") == 0)
            {
                sTextToSend = "Pong!";
                sTextToSend += "\n#/brb I'll be back in 5 seconds";
                sTextToSend += "\n#5#/online";
                return true;
            }
            else
            {
                return false;
            }
        }
    }


    /// <summary>
    /// Holds integer and string constants for building plugin text, plus Win32 helpers that
    /// broadcast registered window messages with pinned data.
    /// </summary>
    static class MPPluginConst
    {
        public const int nCCNotify = 18;
        public const int nCCColor = 3;
        public const int nCCBold = 2;
        public const int nCCItalic = 5;
        public const int nCCUnderline = 31;
        public const int nCCStrikeout = 6;
        public const int nCCReset = 15;
        public const int nCCNoIcon = 8;
        public const string sCCMeStart = "«I ";
        public const string sCCMeEnd = "»";
        public const string sMessengerServiceName = ".NET Messenger Service";
        public const string sMessengerServiceID = "{9b017612-c9f1-11d2-8d9f-0000f875c541}";

        /// <summary>
        /// RegisterWindowMessageA returns the same message number for the same name in every
        /// process, which is how receiving windows recognize the broadcast.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "RegisterWindowMessageA", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
        private static extern int RegisterWindowMessage([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string lpString);
        /// <summary>
        /// SendMessageA does not return until the receiving windows have handled the message, so
        /// memory pinned before the call can be released right after it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "SendMessageA", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
        private static extern int SendMessage(int hWnd, int nMsg, IntPtr wParam, int lParam);
        /// <summary>
        /// Each pointer field holds a pinned string's address or IntPtr.Zero for an empty string;
        /// the struct itself is pinned before its address is sent.
        /// </summary>
        private struct MPL_TOAST_INFO
        {
            public IntPtr sTitle;
            public IntPtr sMessage;
            public IntPtr sProgram;
            public IntPtr sSoundFile;
            public int nReserved;
        }

        /// <summary>
        /// Passing HWND_BROADCAST as the window sends the message to all top-level windows.
        /// </summary>
        private const int HWND_BROADCAST = 0xffff;
        /// <summary>
        /// Fills an MPL_TOAST_INFO with pinned string addresses, pins the struct, broadcasts
        /// "MessengerPlus_DisplayToast" with its address as wParam and 1 as lParam, then frees
        /// every handle it allocated. A null argument throws on Length before anything is pinned,
        /// and an empty one becomes a zero pointer. Always returns true, whatever SendMessage
        /// returns.
        /// </summary>
        public static bool DisplayToast(string sMessage, string sTitle, string sProgram, bool bPlaySound)
        {
            int i;
            var info = default(MPL_TOAST_INFO);
            System.Runtime.InteropServices.GCHandle pinnedInfo, pinnedtitle = default(System.Runtime.InteropServices.GCHandle), pinnedMsg = default(System.Runtime.InteropServices.GCHandle);
            IntPtr pointer;
            System.Runtime.InteropServices.GCHandle pinnedprogram = default(System.Runtime.InteropServices.GCHandle);

            // Messages longer than 255 characters are cut to their first 255; shorter ones pass
            // unchanged.
            if (sMessage.Length > 255)
                sMessage = sMessage.Substring(0, 255);

            if (sTitle.Length < 1)
                info.sTitle = IntPtr.Zero;
            else
            {
                // Pinning keeps the string from moving while its address sits in the struct; the
                // handle stays allocated until after the broadcast.
                pinnedtitle = System.Runtime.InteropServices.GCHandle.Alloc(sTitle, System.Runtime.InteropServices.GCHandleType.Pinned);
                info.sTitle = pinnedtitle.AddrOfPinnedObject();
            }

            if (sProgram.Length < 1)
                info.sProgram = IntPtr.Zero;
            else
            {
                pinnedprogram = System.Runtime.InteropServices.GCHandle.Alloc(sProgram, System.Runtime.InteropServices.GCHandleType.Pinned);
                info.sProgram = pinnedprogram.AddrOfPinnedObject();
            }

            if (sMessage.Length < 1)
                info.sMessage = IntPtr.Zero;
            else
            {
                pinnedMsg = System.Runtime.InteropServices.GCHandle.Alloc(sMessage, System.Runtime.InteropServices.GCHandleType.Pinned);
                info.sMessage = pinnedMsg.AddrOfPinnedObject();
            }

            // With sound on, sSoundFile holds -1 instead of a string address, so no sound-file
            // string is ever pinned.
            if (bPlaySound)
                info.sSoundFile = new IntPtr(-1);
            else
            {
                info.sSoundFile = IntPtr.Zero;
            }

            i = RegisterWindowMessage("MessengerPlus_DisplayToast");
            pinnedInfo = System.Runtime.InteropServices.GCHandle.Alloc(info, System.Runtime.InteropServices.GCHandleType.Pinned);
            pointer = pinnedInfo.AddrOfPinnedObject();
            SendMessage(HWND_BROADCAST, i, pointer, 1);
            // A non-zero pointer field shows that the matching handle was allocated, so only those
            // handles are freed; calling Free on a default GCHandle would throw.
            if (info.sTitle != IntPtr.Zero)
                pinnedtitle.Free();
            if (info.sProgram != IntPtr.Zero)
                pinnedprogram.Free();
            if (info.sMessage != IntPtr.Zero)
                pinnedMsg.Free();
            pinnedInfo.Free();
            return true;
        }

        /// <summary>
        /// Pins the name, broadcasts "MessengerPlus_SetName" with its address, and returns true
        /// when SendMessage returns non-zero and false when it returns 0.
        /// </summary>
        public static bool SetNewName(string sName)
        {
            System.Runtime.InteropServices.GCHandle pinnedName = System.Runtime.InteropServices.GCHandle.Alloc(sName, System.Runtime.InteropServices.GCHandleType.Pinned);
            long i;
            var pointer = pinnedName.AddrOfPinnedObject();
            i = RegisterWindowMessage("MessengerPlus_SetName");
            long res;
            checked
            {
                res = SendMessage(HWND_BROADCAST, (int)i, pointer, 1);
            }

            // The handle stays pinned for the whole SendMessage call and is released only after it
            // returns.
            pinnedName.Free();
            if (res == 0L)
                return false;
            else
            {
                return true;
            }
        }
    }
}
