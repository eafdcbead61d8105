/*
 * Checks that reg_chu_kan returns group 1 of the last case-insensitive match in ffprobe output, or
 * an empty string on no match or a broken pattern, and that reg_chu_mline matches across lines.
 */
using Xunit;

namespace WpfApp5.Tests
{
    public class regexp_class_test
    {
        //-----------------------------------------
        // ドロップ時：ffprobeの出力からビデオのビットレートを取り出す
        //-----------------------------------------
        [Fact]
        public void ffprobe_video_bit_rate()
        {
            string kekka = "[STREAM]\r\nbit_rate=2345678\r\n[/STREAM]\r\n";
            Assert.Equal("2345678", regexp_class.reg_chu_kan(kekka, "bit_rate=([0-9]+)"));
        }

        [Fact]
        public void reg_chu_kan_rules()
        {
            //最後にマッチしたものを返す、大文字小文字は区別しない
            Assert.Equal("200", regexp_class.reg_chu_kan("bit_rate=100\nBIT_RATE=200\n", "bit_rate=([0-9]+)"));
            //マッチしなければ空
            Assert.Equal("", regexp_class.reg_chu_kan("[STREAM]\nbit_rate=N/A\n[/STREAM]", "bit_rate=([0-9]+)"));
            //正規表現が壊れていても例外にせず空
            Assert.Equal("", regexp_class.reg_chu_kan("bit_rate=100", "bit_rate=([0-9]+"));
        }

        [Fact]
        public void reg_chu_mline_matches_across_lines()
        {
            string text = "[STREAM]\nbit_rate=100\n[/STREAM]";
            // Here (.*) spans the newline, so the captured text keeps the "\n" that follows 100.
            Assert.Equal("bit_rate=100\n", regexp_class.reg_chu_mline(text, @"\[STREAM\]\n(.*)\[/STREAM\]"));
            // The same pattern gives an empty string through reg_chu_kan, so only reg_chu_mline
            // captures across line breaks.
            Assert.Equal("", regexp_class.reg_chu_kan(text, @"\[STREAM\]\n(.*)\[/STREAM\]"));
        }
    }
}
