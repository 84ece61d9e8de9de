// Stand-in for the Visual Basic runtime (Microsoft.VisualBasic 10.0.0.0), which Debian's Mono ships
// only as a reference assembly. It holds only the members that Sample.cs calls, with their VB behaviour.
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace Microsoft.VisualBasic
{
    public enum CompareMethod
    {
        Binary = 0,
        Text = 1
    }

    public enum MsgBoxStyle
    {
        OkOnly = 0
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ComClassAttribute : Attribute
    {
        public ComClassAttribute(string sClassID, string sInterfaceID, string sEventID)
        {
        }
    }

    public static class Strings
    {
        public static string LCase(string sValue)
        {
            return sValue?.ToLower(CultureInfo.CurrentCulture);
        }

        public static string Mid(string sValue, int nStart, int nLength)
        {
            if (sValue == null || nStart > sValue.Length)
                return "";
            return sValue.Substring(nStart - 1, Math.Min(nLength, sValue.Length - nStart + 1));
        }

        public static char Chr(int nCharCode)
        {
            // A plain cast, where VB's Chr maps codes 128 to 255 through the current ANSI code
            // page.
            return (char)nCharCode;
        }

        public static int StrComp(string sLeft, string sRight, CompareMethod nCompare)
        {
            // VB takes Nothing for an empty text; Binary compares the characters' codes
            if (nCompare == CompareMethod.Text)
                return Math.Sign(CultureInfo.CurrentCulture.CompareInfo.Compare(sLeft ?? "", sRight ?? "", CompareOptions.IgnoreCase));
            return Math.Sign(string.CompareOrdinal(sLeft ?? "", sRight ?? ""));
        }
    }

    public static class Interaction
    {
        public static void MsgBox(object oPrompt, MsgBoxStyle nButtons = MsgBoxStyle.OkOnly, object oTitle = null)
        {
            string sTitle = oTitle == null ? Assembly.GetCallingAssembly().GetName().Name : oTitle.ToString();
            MessageBox.Show(oPrompt?.ToString(), sTitle);
        }
    }

    public static class VBMath
    {
        static Random m_objRandom = new Random();

        public static void Randomize()
        {
            m_objRandom = new Random(unchecked((int)DateTime.Now.Ticks));
        }

        // 24 random bits over 2^24: from 0 up to but not 1, exact in a float
        public static float Rnd()
        {
            // Drawn from System.Random, where VB's Rnd runs its own generator and, until Randomize
            // is called, repeats the same sequence on every run.
            return m_objRandom.Next(1 << 24) / (float)(1 << 24);
        }
    }

    public static class Conversion
    {
        public static float Int(float nNumber)
        {
            return (float)Math.Floor(nNumber);
        }
    }
}
