/*
 * Converts between booleans and the "1"/"0" strings stored in the app config.
 */
namespace WpfApp5
{
    public class bool_to_text
    {
        //-----------------------------------
        public static bool to_bool(string text)
        //-----------------------------------
        {
            // Only "1" gives true; "0", null, empty text and any other text, such as "true", all
            // give false.
            bool answer = false;
            if(text == "1")
            {
                answer = true;
            }
            if (text == "0")
            {
                answer = false;
            }
            return answer;
        }
        //-----------------------------------
        public static string to_st(bool flag)
        //-----------------------------------
        {
            string answer = "";
            // Always returns "1" or "0", the exact strings to_bool accepts, so values round-trip.
            if(flag == true)
            {
                answer = "1";
            }
            if (flag == false)
            {
                answer = "0";

            }
            return answer;
        }
    }
}
