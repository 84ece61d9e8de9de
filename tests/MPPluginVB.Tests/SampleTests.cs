// The plug-in's jobs, through Sample as Messenger Plus! calls it, with BotDK's events
// handed to the plugins in BotDK's list of registered plugins.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MPPluginNET;
using Xunit;

namespace MPPluginVB.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own Sample, initialized as
    /// user 1 here and uninitialized in Dispose, while all of them share BotDK's one static plugin
    /// list.
    /// </summary>
    public class SampleTests : IDisposable
    {
        readonly Sample m_objPlugin = new Sample();

        public SampleTests()
        {
            // Initialize is what puts this Sample into BotDK.PluginHostClass.Plugins, as the first
            // test checks, and HandOn reaches only plugins in that list.
            m_objPlugin.Initialize(1, "me@example.com", null);
        }

        public void Dispose()
        {
            m_objPlugin.Uninitialize();
        }

        // Runs actShow, closes the dialog it opens from another thread, and gives the dialog's caption and text.
        static string[] CloseDialog(Action actShow)
        {
            // Written by the closer thread and read here only after Join; it stays null if no
            // dialog showed, and callers then fail when they index it.
            string[] asDialog = null;
            var objCloser = new Thread(() =>
            {
                // Polls every 50 ms for at most 200 rounds, about 10 seconds, and stops once a
                // dialog has been read.
                for (int i = 0; i < 200 && asDialog == null; i++)
                {
                    Thread.Sleep(50);
                    // A form can be listed in OpenForms before its window exists, and BeginInvoke
                    // below needs the handle, so the form is taken only once it has one.
                    if (Application.OpenForms.Count > 0 && Application.OpenForms[0].IsHandleCreated)
                    {
                        Form objForm = Application.OpenForms[0];
                        // The dialog's text is not public, so it is read by reflection from the
                        // non-public field msgbox_text; a form without that field gives null as
                        // the text.
                        FieldInfo objText = objForm.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        asDialog = new[] { objForm.Text, (string)objText?.GetValue(objForm) };
                        // The form belongs to the thread that showed it, so Close is queued to
                        // that thread; closing it ends the modal call and lets actShow return.
                        objForm.BeginInvoke(new Action(objForm.Close));
                    }
                }
            });
            objCloser.Start();
            actShow();
            objCloser.Join();
            return asDialog;
        }

        // Hands a BotDK event to each registered plugin: whether all let the message pass, and what BotDK sent.
        static string HandOn(Func<BotDK.IPlugin, bool> fnEvent, out bool bPass)
        {
            TextWriter objConsole = Console.Out;
            var objSent = new StringWriter();
            Console.SetOut(objSent);
            bPass = true;
            try
            {
                // ToArray iterates a copy, so a plugin that registers or unregisters during the
                // event does not break the loop; with no plugins bPass stays true.
                foreach (BotDK.IPlugin objPlugin in BotDK.PluginHostClass.Plugins.ToArray())
                    bPass &= fnEvent(objPlugin);
            }
            finally
            {
                Console.SetOut(objConsole);
            }
            return objSent.ToString();
        }

        [Fact]
        public void InitializeRegistersWithBotDKAndUninitializeUnregisters()
        {
            Assert.Contains(m_objPlugin, BotDK.PluginHostClass.Plugins);
            m_objPlugin.Uninitialize();
            Assert.DoesNotContain(m_objPlugin, BotDK.PluginHostClass.Plugins);
        }

        [Fact]
        public void ConfigureShowsTheAboutDialog()
        {
            Assert.Equal("About Sample in VB...", CloseDialog(() => m_objPlugin.Configure())[0]);
        }

        [Fact]
        public void PublishesNameCommandsAndTag()
        {
            string sName = "", sValue = "", sHelp = "";
            int nCommands = 0, nTags = 0;
            Assert.True(m_objPlugin.GetPublishInfo(ref sName, ref nCommands, ref nTags));
            Assert.Equal("Sample in VB.NET extended with BotDK features!", sName);
            Assert.Equal(1, nTags);
            // Each entry is value, name and help joined by single spaces, so the trailing space in
            // "xpingvb2 Ping " means that command has no help text.
            string[] asCommands = { "xsamplevb2 Display Parameter any text", "xpingvb2 Ping ", "xbyevb2 Bybye ", "xtoastvb2 Display Toast ", "xnamevb2 Changes Display Name new name" };
            Assert.Equal(asCommands.Length, nCommands);
            for (int i = 1; i <= nCommands; i++)
            {
                // Reset each round so that a help text from the previous command cannot carry over
                // if the call leaves sHelp alone.
                sHelp = "";
                m_objPlugin.GetPublishCommandInfo(i, ref sName, ref sValue, ref sHelp);
                Assert.Equal(asCommands[i - 1], sValue + " " + sName + " " + sHelp);
            }
            m_objPlugin.GetPublishTagInfo(1, ref sName, ref sValue);
            Assert.Equal("(!XSAMPVB2) Random Quote", sValue + " " + sName);
        }

        [Fact]
        public void XsampleShowsTheParameterInADialog()
        {
            string sResult = null;
            string[] asDialog = CloseDialog(() => Assert.True(m_objPlugin.ParseCommand("/xsamplevb2", "hello there", null, ref sResult)));
            Assert.Equal("The parameter is: hello there", asDialog[1]);
            // sResult goes in as null and must come back empty: the command shows its dialog and
            // gives nothing to send.
            Assert.Equal("", sResult);
        }

        [Fact]
        public void XpingSendsThePingNotifyInAnyCase()
        {
            string sResult = "";
            // Given in mixed case and still handled; the result is char 18, the 5-character code
            // smvp2, then Ping?, which MessengerHost's Send cuts into code "smvp2" and text
            // "Ping?".
            Assert.True(m_objPlugin.ParseCommand("/XPingVB2", "", null, ref sResult));
            Assert.Equal("\u0012smvp2Ping?", sResult);
        }

        [Fact]
        public void XbyeGivesItsTwoLines()
        {
            string sResult = "";
            Assert.True(m_objPlugin.ParseCommand("/xbyevb2", "", null, ref sResult));
            Assert.Equal("#I'm leaving, see ya!\n#/away", sResult);
        }

        [Fact]
        public void TagGivesOneOfTheQuotes()
        {
            string sResult = "";
            Assert.True(m_objPlugin.ParseTag("(!XSAMPVB2)", null, ref sResult));
            // The quote is picked at random, so any of the three passes; the first argument is the
            // item looked for in the array.
            Assert.Contains(sResult, new[] { "[quote 1]", "[quote 2]", "[quote 3]" });
        }

        [Fact]
        public void NotifySmvp2RepliesPong()
        {
            string sReply = "";
            Assert.True(m_objPlugin.ReceiveNotify("smvp2", "Ping?", "contact@example.com", null, ref sReply));
            Assert.Equal("Pong!\n#/brb I'll be back in 5 seconds\n#5#/online", sReply);
        }

        [Fact]
        public void UnknownCommandTagAndNotifyAnswerFalse()
        {
            string sResult = "";
            Assert.False(m_objPlugin.ParseCommand("/xunknown", "", null, ref sResult));
            Assert.False(m_objPlugin.ParseTag("(!OTHER)", null, ref sResult));
            Assert.False(m_objPlugin.ReceiveNotify("smvp3", "", "contact@example.com", null, ref sResult));
        }

        [Fact]
        public void HelloSentIsAnsweredAndHeldBack()
        {
            var recFont = default(BotDK.FONT_INFO);
            bool bPass;
            // Mixed case and text after the word are still answered; the answer goes out through
            // BotDK's SendMessage, caught by HandOn, and the plugin's false holds the message
            // back.
            Assert.Contains("Hi! How's life?", HandOn(objPlugin => objPlugin.OnMessageSent("1", "!HeLLo you", recFont), out bPass));
            Assert.False(bPass);
            Assert.Equal("", HandOn(objPlugin => objPlugin.OnMessageSent("1", "", recFont), out bPass));
            Assert.True(bPass);
        }

        [Fact]
        public void HelloReceivedIsAnsweredAndHeldBack()
        {
            var recFont = default(BotDK.FONT_INFO);
            bool bPass;
            Assert.Contains("Hi! How's life?", HandOn(objPlugin => objPlugin.OnMessageReceived("1", "!hello", recFont, "contact@example.com", "Contact", false), out bPass));
            Assert.False(bPass);
            // Without the leading ! a received hello passes unanswered.
            Assert.Equal("", HandOn(objPlugin => objPlugin.OnMessageReceived("1", "hello", recFont, "contact@example.com", "Contact", false), out bPass));
            Assert.True(bPass);
        }
    }
    // /xtoastvb2 and /xnamevb2 through the start: MessengerHost under mono, the command typed on its standard input.
    public class MessengerHostTests
    {
        static string Run(string sInput)
        {
            string sHost = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MessengerHost.exe");
            var objStart = new ProcessStartInfo("mono", "\"" + sHost + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (Process objHost = Process.Start(objStart))
            {
                objHost.StandardInput.WriteLine(sInput);
                // Closing standard input makes the host's ReadLine give null, which ends its loop,
                // uninitializes the plugin and lets the process exit.
                objHost.StandardInput.Close();
                // Reading all output before WaitForExit keeps the host from blocking on a full
                // output pipe while this side waits.
                string sOutput = objHost.StandardOutput.ReadToEnd();
                objHost.WaitForExit();
                return sOutput;
            }
        }

        [Fact]
        public void XtoastShowsTheToast()
        {
            Assert.Contains("Toast: Toast Plugin Sample - Be happy! (program: http://www.toastsample.example, with sound)", Run("/xtoastvb2"));
        }

        [Fact]
        public void XnameSetsTheWholeName()
        {
            // MessengerHost splits the line at its first space, so the argument is "Sunny Day";
            // the newline after it checks that the name was not cut short.
            Assert.Contains("Display name: Sunny Day\n", Run("/xnamevb2 Sunny Day"));
        }
    }
}
