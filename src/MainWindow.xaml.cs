/*
 * Main window that loads the encoder, font and error-check settings from the app config on load,
 * writes them back on close, and starts subtitle processing when files are dropped on it. A drop
 * stores the dropped paths in a static array and starts a worker thread. That thread hands this
 * window to main_class, which reads the paths, radio buttons, check boxes and font text back
 * through it. textbox_add is the shared log; main_class reaches it through the Dispatcher because
 * it runs off the UI thread. The encoder radios are saved as numbers 1 to 7, so save and load must
 * keep the same mapping.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;

namespace WpfApp5
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// These are static, so every MainWindow instance and main_class see the same flags;
        /// main_sub sets end_flag to false while a job runs and back to true when it finishes.
        /// </summary>
        static private bool _end_flag = true;
        static private bool _stop_flag = false;
        /// <summary>
        /// Holds the paths from the most recent drop; each new drop replaces the array.
        /// </summary>
        static private string[] _strFileName;

        public MainWindow()
        {
            this.InitializeComponent();
            // Settings load once the window and its controls exist and are saved on Closed, so the
            // user's last choices carry over to the next run.
            this.Loaded += new RoutedEventHandler(Form1_Load);
            //終了時イベントハンドラを設定
            this.Closed += new EventHandler(formClosed);
        }

        private void formClosed(object sender, EventArgs e)
        {
            save_config_file();
        }


        public bool end_flag
        {
            get { return _end_flag; }
            set { _end_flag = value; }
        }
        public bool stop_flag
        {
            get { return _stop_flag; }
            set { _stop_flag = value; }
        }


        delegate void del_mes(string mes_del, int select);
        /// <summary>
        /// Always writes to the console. mes_sel 1 clears the message box, 2 appends the text plus
        /// a newline and scrolls to the end, and any other value reaches only the console. It
        /// touches a control, so callers off the UI thread must go through Dispatcher.Invoke.
        /// </summary>
        public void textbox_add(string mes_val, int mes_sel)
        {
            System.Console.WriteLine(mes_val);
            if (mes_sel == 1)
            {
                textbox_main_mes.Text = "";
            }
            else if (mes_sel == 2)
            {
                textbox_main_mes.AppendText(mes_val + Environment.NewLine);
                textbox_main_mes.ScrollToEnd();
            }
        }




        private void start_thread()
        {

            // Runs on the worker thread started by Grid_Drop; the window is passed in so
            // main_class can read the dropped paths and options and post log lines back.
            main_class main_process = new main_class(this);
            main_process.main_sub();

        }


        //-----------------------------------------------------------
        private void Form1_Load(Object sender, EventArgs e)
        //-----------------------------------------------------------
        {
            //コンフィグファイルあれば読む
            read_config_file();
        }




        //------------------------------------------------------------------------------
        private void save_config_file()
        //------------------------------------------------------------------------------
        {
            // The existence check uses a path relative to the current directory, while
            // OpenExeConfiguration below opens the config of the running executable; when the file
            // is not found, nothing is saved and only a log line is written.
            if (System.IO.File.Exists("./字幕動画合成ソフト.exe.Config") == true)
            {
                try
                {
                    //カレントディレクトリのexe.Configの設定を返します
                    Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    //configからユーザーの各appSettingsの値を取得
                    AppSettingsSection appSettingsSection = config.AppSettings;

                    // Encoder codes written to the config: 0 means no radio is checked, then 1
                    // qsv, 2 nvenc, 3 h264, 4 h265, 5 mkv, 6 h264_amf, 7 hevc_amf;
                    // read_config_file maps them back, so both lists must change together.
                    int select = 0;

                    // Settings[key] is null for a key absent from the file, so setting Value then
                    // throws and the catch logs it; every key written here must already exist in
                    // the config.
                    appSettingsSection.Settings["フォントカスタム"].Value = bool_to_text.to_st(check_font.IsChecked.Value);

                    appSettingsSection.Settings["エラー取得"].Value = bool_to_text.to_st(check_error.IsChecked.Value);

                    appSettingsSection.Settings["フォントスタイル"].Value = text_font.Text;

                    // The checks run in order and each one overwrites select, so if several radios
                    // were checked the highest code wins.
                    if (radio_qsv.IsChecked == true)
                    {
                        select = 1;
                    }
                    if (radio_nvenc.IsChecked == true)
                    {
                        select = 2;
                    }
                    if (radio_h264.IsChecked == true)
                    {
                        select = 3;
                    }
                    if (radio_h265.IsChecked == true)
                    {
                        select = 4;
                    }
                    if (radio_mkv.IsChecked == true)
                    {
                        select = 5;
                    }
                    if (radio_h264_amf.IsChecked == true)
                    {
                        select = 6;
                    }
                    if (radio_hevc_amf.IsChecked == true)
                    {
                        select = 7;
                    }
                    // The code is stored as text. After this, Save writes only the modified
                    // entries, and RefreshSection drops the cached appSettings so later
                    // ConfigurationManager.AppSettings reads, such as main_class's, see the new
                    // values.
                    appSettingsSection.Settings["エンコーダー"].Value = select.ToString();

                    //保存
                    config.Save(ConfigurationSaveMode.Modified);

                    //フレームワークに再フレッシュせ、ウインドウのコンフィグに適用
                    ConfigurationManager.RefreshSection("appSettings");

                }
                catch (Exception ex)
                {
                    // Any exception, including a missing key, aborts the whole save; values
                    // already assigned in memory are lost because Save comes after them.
                    textbox_add("config書き込みでエラー：" + ex.Message, 2);
                }

            }
            else
            {
                textbox_add("exe.Configが無いです。", 2);

            }

        }


        //------------------------------------------------------------------------------
        private void read_config_file()
        //------------------------------------------------------------------------------
        {

            if (System.IO.File.Exists("./字幕動画合成ソフト.exe.Config") == true)
            {
                try
                {
                    // GetValues returns null for a key missing from the config, so indexing [0]
                    // then throws and the catch takes over.
                    NameValueCollection appSettings = ConfigurationManager.AppSettings;
                    String[] values = null;

                    values = appSettings.GetValues("エンコーダー");
                    // int.Parse throws on non-numeric text, and all reads share one try, so a bad
                    // encoder entry also skips loading the check boxes and font. A code of 0 or
                    // outside 1 to 7 checks no radio and leaves them as they were; for example "4"
                    // checks radio_h265.
                    int select = int.Parse(values[0]);
                    if (select == 1)
                    {
                        radio_qsv.IsChecked = true;
                    }
                    if (select == 2)
                    {
                        radio_nvenc.IsChecked = true;
                    }
                    if (select == 3)
                    {
                        radio_h264.IsChecked = true;
                    }
                    if (select == 4)
                    {
                        radio_h265.IsChecked = true;
                    }
                    if (select == 5)
                    {
                        radio_mkv.IsChecked = true;
                    }
                    if (select == 6)
                    {
                        radio_h264_amf.IsChecked = true;
                    }
                    if (select == 7)
                    {
                        radio_hevc_amf.IsChecked = true;
                    }

                    values = appSettings.GetValues("フォントカスタム");
                    // to_bool turns "1" into true and any other text into false, so a blank entry
                    // unchecks the box.
                    check_font.IsChecked = bool_to_text.to_bool(values[0]);

                    values = appSettings.GetValues("エラー取得");
                    check_error.IsChecked = bool_to_text.to_bool(values[0]);

                    values = appSettings.GetValues("フォントカスタム");
                    check_font.IsChecked = bool_to_text.to_bool(values[0]);

                    values = appSettings.GetValues("フォントスタイル");
                    // The text is stored verbatim; main_class appends it to the ffmpeg force_style
                    // option when check_font is checked.
                    text_font.Text = values[0];
                }
                catch (Exception ex)
                {
                    textbox_add("config書き込みでエラー：" + ex.Message, 2);

                }

            }
            else
            {
                textbox_add("exe.Configが無いです。", 2);

            }

        }

        //--------------------------------------------------


        private void Grid_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Only file-list drags get the Copy effect; text or other data gets None, which shows
            // the no-drop cursor.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true) == true)
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            // Marking the preview event handled stops controls inside the grid from replacing the
            // chosen effect with their own.
            e.Handled = true;
        }

        public string[] strFileName
        {
            get { return _strFileName; }
            set { _strFileName = value; }
        }
        private void Grid_Drop(object sender, DragEventArgs e)
        {
            // The array goes into the static field before the thread starts, because main_class
            // reads it back through strFileName.
            strFileName = (string[])e.Data.GetData(DataFormats.FileDrop, false);

            if (String.IsNullOrEmpty(strFileName[0]) == false)
            {
                // Processing runs on its own thread so the window keeps responding while ffprobe
                // runs. The thread is a foreground thread, so it keeps the process alive until
                // main_sub returns, even after the window closes.
                Thread work_thread = new Thread(new ThreadStart(start_thread));
                work_thread.Start();

            }
        }


        //------------------------------------------------------------------------------
        private string config_text_read(string keyword)
        //------------------------------------------------------------------------------
        {
            string str_1 = "";

            try
            {
                NameValueCollection appSettings = ConfigurationManager.AppSettings;
                String[] values = null;

                values = appSettings.GetValues("エンコーダー");
                int select = int.Parse(values[0]);
                if (select == 1)
                {
                    radio_qsv.IsChecked = true;
                }
                if (select == 2)
                {
                    radio_nvenc.IsChecked = true;
                }
                if (select == 3)
                {
                    radio_h264.IsChecked = true;
                }
                if (select == 4)
                {
                    radio_h265.IsChecked = true;
                }
                if (select == 5)
                {
                    radio_mkv.IsChecked = true;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + ex.StackTrace);
            }
            return str_1;
        }

        private void Button_ver(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("字幕動画合成ソフト ver1.0.2");
        }

        private void textbox_main_mes_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
