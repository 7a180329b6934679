/*
 * Shared helpers: plain point and rectangle structs, and a routine that shows an error held in
 * three static fields as a message box. TrataErros reads g_ErrNum, g_ErrDesc and g_ErrSource, so
 * they must be set before it is called. Two error numbers are skipped, and the rest are shown. A
 * failure while reporting is caught and shown with the tracked step number.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace WraperDeCom
{
    internal static class Module1
    {
        internal struct POINTAPI
        {
            public int x;
            public int y;
        }

        internal struct RECT
        {
            public int top;
            public int left;
            public int right;
            public int bottom;
        }

        public static int g_ErrNum;

        public static string g_ErrDesc;

        public static string g_ErrSource;

        public static void TrataErros()
        {
            // errLine records the last step passed; SetProjectError hands it to the VB error state
            // so Erl() in the catch message reports it.
            int errLine = 10000;
            Information.Err().Clear();
            try
            {
                errLine = 10010;
                int errNumber = g_ErrNum;
                // Numbers 9999 and 32755 are skipped silently; any other, e.g. 5 with description
                // "x" and source "y", shows "5 'x', y".
                if (errNumber != 9999)
                {
                    if (errNumber != 32755)
                    {
                        Interaction.MsgBox(Conversions.ToString(g_ErrNum) + " '" + g_ErrDesc + "', " + g_ErrSource, Microsoft.VisualBasic.MsgBoxStyle.OkOnly, null);
                        errLine = 10025;
                    }
                }
                errLine = 10035;
            }
            catch (Exception _err)
            {
                ProjectData.SetProjectError(_err, errLine);
                errLine = 10045;
                errLine = 10050;
                int errNumber2 = Information.Err().Number;
                errLine = 10055;
                string errDescription = Information.Err().Description;
                errLine = 10060;
                Information.Err().Clear();
                errLine = 10075;
                Interaction.MsgBox(Conversions.ToString(errNumber2) + " " + errDescription + "\nErro em Module1_TrataErros, Linha: " + Conversions.ToString(Information.Erl()), Microsoft.VisualBasic.MsgBoxStyle.OkOnly, null);
                ProjectData.ClearProjectError();
            }
        }
    }
}
