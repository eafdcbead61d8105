/*
 * Checks that booleans are saved as "1" or "0" and read back, and that the built exe.config holds
 * the four startup keys in usable form.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace WpfApp5.Tests
{
    public class bool_to_text_test
    {
        //-----------------------------------------
        // 設定の保存と読み込み：チェックボックスを"1"/"0"で書いて戻す
        //-----------------------------------------
        [Fact]
        public void settings_round_trip()
        {
            // Both directions are checked, so a change to either to_st or to_bool that breaks the
            // pairing fails here.
            Assert.True(bool_to_text.to_bool(bool_to_text.to_st(true)));
            Assert.False(bool_to_text.to_bool(bool_to_text.to_st(false)));
            Assert.Equal("1", bool_to_text.to_st(true));
            Assert.Equal("0", bool_to_text.to_st(false));
        }

        [Fact]
        public void to_bool_other_text_is_false()
        {
            // Both "true" and an empty value must read as false rather than throw.
            Assert.False(bool_to_text.to_bool("true"));
            Assert.False(bool_to_text.to_bool(""));
        }

        //-----------------------------------------
        // 起動時：exe.Configの4つのキーが読み込めること
        //-----------------------------------------
        [Fact]
        public void exe_config_holds_the_four_keys()
        {
            // ToDictionary throws if a key appears twice, and each indexer below throws if its key
            // is missing.
            var settings = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "字幕動画合成ソフト.exe.config"))
                .Descendants("appSettings").Elements("add")
                .ToDictionary(e => (string)e.Attribute("key"), e => (string)e.Attribute("value"));

            Assert.InRange(int.Parse(settings["エンコーダー"]), 1, 7);
            // Reading and then rewriting must give back the stored text, so a stored "true" would
            // come back as "0" and fail.
            Assert.Equal(settings["フォントカスタム"], bool_to_text.to_st(bool_to_text.to_bool(settings["フォントカスタム"])));
            Assert.Equal(settings["エラー取得"], bool_to_text.to_st(bool_to_text.to_bool(settings["エラー取得"])));
            Assert.NotNull(settings["フォントスタイル"]);
        }
    }
}
