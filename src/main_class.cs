/*
 * Runs the subtitle job for a dropped video on a worker thread, driving the ffprobe and ffmpeg
 * command-line tools. main_sub passes the first path in the window's file list to command. command
 * asks ffprobe for the video bit rate and finds a same-named .srt or .vtt next to the video. It
 * then copies that subtitle into the current directory, reads the encoder and font choices from
 * the window, and starts ffmpeg. Every access to a window control or the log goes through
 * Dispatcher.Invoke because this code runs off the UI thread.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace WpfApp5
{
    public class main_class
    {
        public main_class(MainWindow Window)
        {
            _Form1 = Window;
        }
        private MainWindow _Form1{ get; }
        delegate void del_mes(string mes_del, int select);

        //--------------------------------------------------------
        private string ffprobe_audio(string path)
        //--------------------------------------------------------
        {

            string kekka = "";
            try
            {
                Process p = new Process
                {
                    StartInfo =
                    {
                        FileName = "ffprobe.exe",
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardInput = false,
                        CreateNoWindow = true,
                        Arguments = "-i \"" + path + "\" -select_streams a:0 -show_entries stream=bit_rate",
                    }
                };

                // プロセスの開始
                p.Start();

                // コマンドライン出力開始
                kekka = p.StandardOutput.ReadToEnd();

                // コマンドの終了待機
                p.WaitForExit();

                // プロセス終了
                p.Close();

            }
            catch (System.Exception)
            {
            }
            System.Console.WriteLine(kekka);

            return regexp_class.reg_chu_kan(kekka, "bit_rate=([0-9]+)");
        }
        //--------------------------------------------------------
        private string ffprobe_video(string path)
        //--------------------------------------------------------
        {
            string kekka = "";
            try
            {
                // ffprobe prints the first video stream's bit_rate as key=value lines; stdout is
                // read to the end before WaitForExit so a full output pipe cannot stall the child
                // process.
                Process p = new Process
                {
                    StartInfo =
                    {
                        FileName = "ffprobe.exe",
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardInput = false,
                        CreateNoWindow = true,
                        Arguments = "-i \"" + path + "\" -select_streams v:0 -show_entries stream=bit_rate",
                    }
                };

                // プロセスの開始
                p.Start();

                // コマンドライン出力開始
                kekka = p.StandardOutput.ReadToEnd();

                // コマンドの終了待機
                p.WaitForExit();

                // プロセス終了
                p.Close();

            }
            catch (System.Exception)
            {
           }
            System.Console.WriteLine(kekka);
            // Returns the digits after the last bit_rate=, for example "2500000" from
            // "bit_rate=2500000". It returns "" when ffprobe failed to start, threw, or printed no
            // numeric rate, and command then leaves out -b:v.
            return regexp_class.reg_chu_kan(kekka, "bit_rate=([0-9]+)");

        }


        //------------------------------------------------------------------------------
        private void command(string path)
        //------------------------------------------------------------------------------
        {

            // This reads the value saved in the config at the last close, not the current check
            // box; a missing or unreadable key counts as off.
            if (config_bool_read("エラー取得", _Form1) == true)
            {
                _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), new object[] { "注意：エラーチェックが有効になってます。", 2 });
                _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), new object[] { "エラー取得するだけで、字幕動画作成はできません。", 2 });
            }

            string V_bit = "";



            _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), new object[] { path + "のビデオのビットレートを取得します。", 2 });
            //ビデオのビットレートを取得

            V_bit = ffprobe_video(path);
            //拡張子をvtt、srtにしてファイルの存在判定用パス
            string vtt_path = path;     //拡張子を置き換え用
            string srt_path = path; //拡張子を置き換え用
            string sub = "";


            //出力mp4ファイル名
            string mp4_path = path;
            // Output names: for C:\v\a.mp4, file_name is a.mp4, mp4_path becomes C:\v\sub_a.mp4
            // and mkv_path becomes C:\v\sub_a.mkv. Replace swaps every occurrence of the file name
            // text in the full path.
            string file_name = System.IO.Path.GetFileName(path);
            string nowdir = Environment.CurrentDirectory;
            string sub_file_name = "sub_" + file_name;
            mp4_path = mp4_path.Replace(file_name, sub_file_name);


            //mkv出力用
            string mkv_path = mp4_path;
            //拡張子を．mp4でなくmkvにしておきます。
            mkv_path = System.IO.Path.ChangeExtension(mkv_path, ".mkv");




            //拡張子を置き換えてtest.vttかtest.srt
            vtt_path = System.IO.Path.ChangeExtension(vtt_path, ".vtt");
            // The candidates share the video's name, so a.mp4 gives a.srt and a.vtt. The vtt test
            // runs second, so when both exist the .vtt is used; when neither exists, sub stays "".
            srt_path = System.IO.Path.ChangeExtension(srt_path, ".srt");

            //vttかsrt拡張子で存在したら採用
            if (System.IO.File.Exists(srt_path) == true)
            {
                sub = srt_path; //srtファイルに置き換える
            }
            if (System.IO.File.Exists(vtt_path) == true)
            {
                sub = vtt_path; //vttファイルに置き換える
            }


            // A missing subtitle is only reported; processing continues and ffmpeg is still
            // launched.
            if (System.IO.File.Exists(sub) == false)
            {
                _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), new object[] { sub + ":字幕ファイルが無いです。", 2 });
                _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), new object[] { "字幕ファイルが無いと字幕の合成はできません。", 2 });
                _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), new object[] { "mp4ファイルと拡張子以外同一ファイル名のsrtやvttファイルを。", 2 });
                _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), new object[] { "mp4ファイルと同じフォルダに入れてください。", 2 });
                _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), new object[] { "分からなければreadme.txtを見てください。。", 2 });
            }

            //ffmpegは'Parsed_ass_0 @ 05384820] Unsupported duration: '00:03:683 --> 00:05,920''となる
            //:ではないのに奇妙なのだが、後ろのファイル実態をコピーして回避の予定。
            string temporary_sub = "";
            if (System.IO.File.Exists(sub) == true)
            {
                // The subtitle is copied under its own file name into the current directory,
                // because the subtitles filter below gets only that bare name. With no subtitle,
                // the name stays empty and the path becomes just the directory plus "/".
                temporary_sub = System.IO.Path.GetFileName(sub);


            }
            string temporary_sub_path = nowdir + "/" + temporary_sub;
            string temporary_sub_filename = System.IO.Path.GetFileName(temporary_sub_path);
            System.Console.WriteLine(sub);
            System.Console.WriteLine(temporary_sub_path);

            // The copy is skipped only when a file already sits at the temporary path and that
            // path is the subtitle itself, since copying a file onto itself would fail. Overwrite
            // is on, so an older file with the same name is replaced. When sub is empty, Copy
            // throws and only the message is logged.
            if (System.IO.File.Exists(temporary_sub_path) == false || string.Equals(System.IO.Path.GetFullPath(temporary_sub_path), System.IO.Path.GetFullPath(sub), StringComparison.OrdinalIgnoreCase) == false)
            {

                try
                {
                    System.IO.File.Copy(sub, temporary_sub_path, true);
                }
                catch (Exception e)
                {
                    _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), new object[] { e.Message, 2 });
                }
            }
            //字幕ファイルは実態コピーしてカレントディレクトリにおいてffmpegで動画合成ができるように回避策実行する。





            string option_codec = "h264_qsv";
            // option_codec defaults to h264_qsv and each checked radio overwrites it; radio_mkv
            // leaves it alone and is handled when the arguments are built. Invoke is synchronous,
            // so values set inside the lambda are visible right after it.
            _Form1.Dispatcher.Invoke(new Action(() =>
            {
                if (string.IsNullOrEmpty(sub))
                {
                    // This lambda already runs on the UI thread, so the nested Invoke runs the log
                    // call directly.
                    _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), new object[] { "字幕ファイルが無いです", 2 });
                }
                if ((_Form1.radio_nvenc.IsChecked) == true)
                {
                    option_codec = "nvenc";
                }
                if ((_Form1.radio_h264.IsChecked) == true)
                {
                    option_codec = "h264";
                }
                if ((_Form1.radio_h265.IsChecked) == true)
                {
                    option_codec = "libx265";
                }
                if ((_Form1.radio_h264_amf.IsChecked) == true)
                {
                    option_codec = "h264_amf";
                }
                if ((_Form1.radio_hevc_amf.IsChecked) == true)
                {
                    option_codec = "hevc_amf";
                }



            }));
            try
            {
                Process p;
                p = new Process();
                // ファイルパスを指定しています。
                p.StartInfo.FileName = "ffmpeg.exe";
                //字幕ファイルはそのフォルダに置いていある前提なのでテンポラリパスを引数に
                //オーディオ関連はいじらない
                // 出力ファイルはpath.を置き換え生成
                p.StartInfo.CreateNoWindow = false;
                // RedirectStandardError requires UseShellExecute to be false, so both follow
                // check_error. With it off, ffmpeg starts through the shell in a visible console
                // and no output is captured.
                _Form1.Dispatcher.Invoke(new Action(() =>
                {
                    if (_Form1.check_error.IsChecked == true)
                    {
                        p.StartInfo.UseShellExecute = false;
                    }
                    else
                    {
                        p.StartInfo.UseShellExecute = true;
                    }
                }));
                _Form1.Dispatcher.Invoke(new Action(() =>
                {
                    if (_Form1.check_error.IsChecked == true)
                    {
                        p.StartInfo.RedirectStandardError = true;
                    }
                }));
                string text_font = "";
                string font_cus = "";

                //ビットレートを指定
                string option_bit = "";
                if (string.IsNullOrEmpty(V_bit) == false)
                {
                    // Reuses the source video's bit rate for the re-encode, for example " -b:v
                    // 2500000"; with no rate, the encoder's own default applies.
                    option_bit = " -b:v " + V_bit;
                }

                _Form1.Dispatcher.Invoke(new Action(() =>
                {

                    if (_Form1.check_font.IsChecked == true)
                    {
                        text_font = _Form1.text_font.Text;
                        // The font text is appended right after force_style=' exactly as typed,
                        // inside the quoted subtitles filter value.
                        font_cus = ":force_style='" + text_font;

                    }
                }));

                // Burns the subtitles into the picture. The filter reads the copied file by its
                // bare name, audio is copied unchanged, and video is re-encoded with option_codec
                // into the sub_ .mp4 path.
                p.StartInfo.Arguments = " -i \"" + path + "\" -i \"" + sub + "\" -vf subtitles=\"" + temporary_sub_filename + font_cus + "\"" + " -acodec copy -vcodec " + option_codec + option_bit + " \"" + mp4_path + "\"";


                _Form1.Dispatcher.Invoke(new Action(() =>
                {
                    if (_Form1.radio_mkv.IsChecked == true)
                    {
                        // MKV mode replaces the whole command: nothing is re-encoded, and the
                        // subtitle file is added as an srt subtitle stream instead of being drawn
                        // into the picture.
                        p.StartInfo.Arguments = " -i \"" + path + "\" -i \"" + sub + "\"" + " -acodec copy -vcodec copy -c:s srt \"" + mkv_path + "\"";
                    }


                }));
                _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), new object[] { p.StartInfo.Arguments, 2 });
                // Start does not wait for ffmpeg to exit, so command returns once the process is
                // launched, unless standard error is being read below.
                p.Start();
                _Form1.Dispatcher.Invoke(new Action(() =>
                {
                    if (_Form1.check_error.IsChecked == true)
                    {
                        // ReadToEnd blocks until ffmpeg closes its error stream. It runs inside
                        // Dispatcher.Invoke on the UI thread, and the log receives the whole
                        // output in one piece.
                        string error_text = p.StandardError.ReadToEnd();
                        _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), new object[] { error_text, 2 });
                    }
                }));
            }
            catch (Exception ex)
            {
                // Exceptions from building or starting the process, such as ffmpeg.exe not being
                // found, end up here as a log line.
                _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), new object[] { ex.Message, 2 });
            }
        }

        //--------------------------------------------------------------------------
        // 実行ソフト定義
        //--------------------------------------------------------------------------
        public void main_sub()
        //--------------------------------------------------------------------------
        {

            // 実行準備


            _Form1.stop_flag = true;
            _Form1.end_flag = false;

            // Only the first dropped path is processed; the break ends the loop after one command
            // call.
            foreach (string filename in _Form1.strFileName)
            {

                command(filename);

                break;
            }
            // command returns once ffmpeg is launched, or once its error output has been read, so
            // this message follows the launch.
            _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), new object[] { "終わりました。", 2 });
            _Form1.end_flag = true;
        }
        //------------------------------------------------------------------------------
        //------------ 非公開定義 ------------------
        //------------------------------------------------------------------------------
        private bool config_bool_read(string keyword, MainWindow _Form1)
        {
            bool flag_1 = false;

            try
            {
                // GetValues returns null for a missing key and indexing then throws; the catch
                // logs it and the flag stays false. The value goes through to_bool, so only "1"
                // means on.
                flag_1 = bool_to_text.to_bool(ConfigurationManager.AppSettings.GetValues(keyword)[0]);
            }
            catch (Exception ex)
            {

                _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), new object[] { ex.Message + ex.StackTrace, 2 });
            }
            return flag_1;
        }

        private int config_int_read(string keyword, MainWindow _Form1)
        {
            int num_1 = 0;

            try
            {
                num_1 = int.Parse(ConfigurationManager.AppSettings.GetValues(keyword)[0]);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + ex.StackTrace);
            }
            return num_1;
        }
        private string config_text_read(string keyword)
        {
            string str_1 = "";

            try
            {
                str_1 = ConfigurationManager.AppSettings.GetValues(keyword)[0];
            }
            catch (Exception ex)
            {
                _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), new object[] { ex.Message + ex.StackTrace, 2 });
            }
            return str_1;
        }
    }
}
