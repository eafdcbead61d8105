/*
 * Static regex helpers that return the first capture group of the last match in a text. They
 * return an empty string when nothing matches or the pattern fails.
 */
using System;
using System.Text.RegularExpressions;

namespace WpfApp5
{
    public class regexp_class
    {
        delegate void del_mes(string mes_del, int select);
        //-----------------------------------------
        public static string reg_chu_kan(string text, string reg)
        //-----------------------------------------
        {
            //１行チェック
            string str_1 = "";
            try
            {
                // IgnoreCase matches upper and lower case alike; a malformed pattern or null text
                // throws and is caught, so the result stays "".
                Regex rep = new Regex(reg, RegexOptions.IgnoreCase);

                //最後にマッチした先頭グループを返す
                for (Match m = rep.Match(text); m.Success; m = m.NextMatch())
                {
                    // Example: for "bit_rate=128000" followed by "bit_rate=N/A", the pattern
                    // bit_rate=([0-9]+) matches only the first line and returns "128000". A
                    // pattern without a group returns "".
                    str_1 = m.Groups[1].Value;
                }

            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message + e.StackTrace);
            }
            return str_1;

        }
        //-----------------------------------------
        public static string reg_chu_mline(string text, string reg)
        //-----------------------------------------
        {
            //複数行チェック
            string str_1 = "";
            try
            {
                // Singleline lets . match line breaks, so one match can span several lines. Unlike
                // reg_chu_kan, matching is case-sensitive; the last match's first group is
                // returned the same way.
                Regex rep = new Regex(reg, RegexOptions.Singleline);

                for (Match m = rep.Match(text); m.Success; m = m.NextMatch())
                {
                    str_1 = m.Groups[1].Value;
                   
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message + e.StackTrace);
            }
            return str_1;
        }        //-----------------------------------------

    }
}
