/*
 * Checks a remote version endpoint, downloads an update archive and unpacks it into the
 * application's startup folder, reporting each step in the status list and the progress bar. On
 * load, Version_Checker fetches JSON, and if the reported updater version matches the hard-coded
 * one, Call_Start_Download starts an asynchronous WebClient download whose progress and completion
 * callbacks drive the UI. Failures in either stage increment the shared Now_Retry counter: below
 * Max_Retry a countdown method retries, otherwise a final message is shown. Callbacks and Task.Run
 * work may run off the UI thread, so control updates go through Updata_ListBox and
 * Updata_ProgressBar, which marshal with Invoke.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace Updata
{
    // 工具更新
	public partial class Form_Updata : Form
    {
        /// <summary>
        /// Kept as a field so the catch block can close an error response and the success path can
        /// read the body afterwards.
        /// </summary>
        HttpWebResponse response;

        string EXELang = "zh-TW";

        /// <summary>
        /// Reset before each download attempt so that attempt's first progress event logs the size
        /// exactly once.
        /// </summary>
        public bool Get_Filesize_FirstTime = false;
        /// <summary>
        /// Example: 5,242,880 total bytes / 1024 / 1024 = 5 MB, rounded to four decimals.
        /// </summary>
        public double Get_Filesize = 0;             // 下载目标大小 MB

        public string Updata_Path = String.Empty;
        public string File_Path = String.Empty;       // 下载目标路径
        
        string Download_URL = "";
        /// <summary>
        /// Only ever incremented, so version-check failures and download failures together count
        /// toward Max_Retry.
        /// </summary>
        public int Now_Retry = 0;
        public int Max_Retry = 3;       // 失败重试次数
        /// <summary>
        /// One client is reused across retries, and its handlers are attached only once, in
        /// Form_Updata_Load.
        /// </summary>
        public WebClient Download_Client = new WebClient();

        // 构造
        public Form_Updata()
        {
            InitializeComponent();
        }

        // Load
        private void Form_Updata_Load(object sender, EventArgs e)
        {
            // Subscribed once here; retries reuse the same client without resubscribing, so each
            // event reaches one handler.
            Download_Client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressCallback);
            Download_Client.DownloadDataCompleted += new DownloadDataCompletedEventHandler(DownloadCompletedCallback);

            // False covers both a failed request, which has already scheduled a background retry,
            // and a version mismatch, which has not.
            if (Version_Checker())
            {
                Call_Start_Download();
            }
        }

        // 檢驗版本
        private bool Version_Checker()
        {
            Updata_ListBox("正在從版本檢查伺服器取得版本信息...");

            // EXELang is appended as the lang query value.
            var request = WebRequest.Create("http://welmerix-api.cytevik.example/pubg_optimization_version.php?lang=" + EXELang);
            
            // 檢驗是否正常(如果取得失敗則重試)
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException webException)
            {
                // For an HTTP error status the exception carries the response, which is closed to
                // release the connection; for network errors Response is null.
                response = webException.Response as HttpWebResponse;
                if (response != null) response.Close();
                Now_Retry++;
                Updata_ListBox("版本檢查失敗: " + webException.Message + " ( " + Now_Retry + " / " + Max_Retry + " )");

                // With Max_Retry 3, failures 1 and 2 schedule a retry and the third stops.
                if (Now_Retry >= Max_Retry) // 超過重試次數, 中斷程式
                {
                    // Task.Run lets the catch return at once, so the delays do not block the
                    // caller, which on Load is the UI thread.
                    Task.Run(() => Download_Cancel());
                }
                else // 還有重試機會, 等待後重試
                {
                    Task.Run(() => VersionCheck_Fail());
                }

                return false;
            }

            // 檢驗是否正常, 然後取得目錄內容
            Updata_ListBox("己經與版本檢查伺服器取得連線!");
            using (var read = new StreamReader(response.GetResponseStream()))
            {
                string RawJson = read.ReadToEnd();
                read.Close();

                dynamic json = JObject.Parse(RawJson);
                Updata_ListBox("伺服器文件版本: " + Convert.ToString(json.last_can_use_release));
                Updata_ListBox("需要的更新下載器版本: " + Convert.ToString(json.updater_ver));
                Download_URL = Convert.ToString(json.update_link);

                // Exact string comparison against this build's updater version; any other value,
                // including a newer one, stops here without a retry.
                if (Convert.ToString(json.updater_ver) != "1.0.2")
                {
                    Updata_ListBox("更新程序版本過舊, 請重新下載完整優化程序!");
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Started through Task.Run; four one-second waits produce the 3-2-1 countdown before the
        /// check runs again, and that check can schedule yet another retry.
        /// </summary>
        private async void VersionCheck_Fail()
        {
            await Task.Delay(1000);
            Updata_ListBox("版本檢查失敗: 3秒後重試");
            await Task.Delay(1000);
            Updata_ListBox("版本檢查失敗: 2秒後重試");
            await Task.Delay(1000);
            Updata_ListBox("版本檢查失敗: 1秒後重試");
            await Task.Delay(1000);
            if (Version_Checker())
            {
                Call_Start_Download();
            }
        }

        // 呼叫下載工作
        private void Call_Start_Download()
        {
            Get_Filesize_FirstTime = false;
            Download_Start();
        }

        // Process Bar 更新 Event
        private void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
                // 如果尚未從伺服器要到檔案資訊, 進行初始化
                if (!Get_Filesize_FirstTime)
                {
                    Get_Filesize_FirstTime = true;
                    Get_Filesize = Math.Round(((e.TotalBytesToReceive / 1024.0) / 1024.0), 4);
                    Updata_ListBox("伺服器文件大小: " + Get_Filesize + "MB");
                    Updata_ListBox("正在從伺服器下載...");
                }

                // 進度計算
                double progressPercentage = (double)e.BytesReceived / e.TotalBytesToReceive * 100;
                int nowProgress = Convert.ToInt32(Math.Round(progressPercentage, 0));
                // The value is clamped to 0..100 in DoUpdateUI_ProgressBar.
                Updata_ProgressBar(nowProgress);
        }

        // 下載完畢跳出 MessageBox 的 Event
        private void DownloadCompletedCallback(object sender, DownloadDataCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // The whole downloaded byte array is written to File_Path, replacing any existing
                // file, before unpacking starts.
                File.WriteAllBytes(File_Path, e.Result);
                Updata_ListBox("更新文件下載完成!");
                // Unpacking runs via Task.Run, so its status messages reach the ListBox through
                // Invoke.
                Task.Run(() => Download_UnZIP(File_Path, Updata_Path));
            }
            else
            {
                Now_Retry++;
                Updata_ListBox("下載失敗: " + e.Error.Message + " ( " + Now_Retry + " / " + Max_Retry + " )");

                if (Now_Retry >= Max_Retry) // 超過重試次數, 中斷程式
                {
                    Task.Run(() => Download_Cancel());
                }
                else // 還有重試機會, 等待後重試
                {
                    Task.Run(() => Download_Fail());
                }

                return;
            }
        }

        // 开始下载档案
        private void Download_Start()
        {
            // Download_URL comes from update_link in the version response; it must be an absolute
            // URI or this constructor throws.
            Uri GetUri = new Uri(Download_URL);
            // The archive is saved under this fixed name in the startup folder; the name is also
            // passed as the download's user token.
            string _Filename = "TestZIP.rar";
            Updata_Path = Application.StartupPath;
            File_Path = Application.StartupPath + "\\" + _Filename;

            // Returns immediately; progress and completion arrive through the handlers attached in
            // Load.
            Download_Client.DownloadDataAsync(GetUri, _Filename);
        }

        // 下载失败
        private async void Download_Fail()
        {
            await Task.Delay(1000);
            Updata_ListBox("下載失敗: 3秒後重試");
            await Task.Delay(1000);
            Updata_ListBox("下載失敗: 2秒後重試");
            await Task.Delay(1000);
            Updata_ListBox("下載失敗: 1秒後重試");
            await Task.Delay(1000);
            // Resets Get_Filesize_FirstTime and requests the same URL again.
            Call_Start_Download();
        }

        // 取消任务/中断
        private async void Download_Cancel()
        {
            await Task.Delay(1000);
            // Shows a final message only; the form stays open and the user leaves with the close
            // button.
            Updata_ListBox("無法連線到伺服器: 請重新啟動更新工具!");
        }

        // 解压缩到程序目录, 完成后删除压缩档
        private async void Download_UnZIP(string zip, string outFolder)
        {
            Updata_ListBox("正在安裝優化工具...");
            await Task.Delay(1);

            using (ZipInputStream s = new ZipInputStream(File.OpenRead(zip)))
            {
                Encoding enc = Encoding.GetEncoding("big5");
                // ZipConstants.DefaultCodePage is static, so setting it to Big5 affects entry-name
                // decoding process-wide, not just this stream.
                ZipConstants.DefaultCodePage = enc.CodePage;
                ZipEntry theEntry = s.GetNextEntry();

                // Builds an absolute base with a trailing separator, so a sibling folder such as
                // C:\App2 does not match the prefix C:\App\.
                string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(outFolder) ? "." : outFolder);
                if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseFolder += Path.DirectorySeparatorChar;
                }

                while (theEntry != null)
                {
                    byte[] data = new byte[4096];

                    string fileName = Path.Combine(outFolder, theEntry.Name);

                    // 只解压到程序目录之内
                    if (!Path.GetFullPath(fileName).StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        theEntry = s.GetNextEntry();
                        continue;
                    }

                    //创建目录
                    string directoryPath = Path.GetDirectoryName(fileName);
                    if (directoryPath.Length > 0) Directory.CreateDirectory(directoryPath);

                    // 文件或目录是否存在
                    string dir = Path.GetFileName(fileName);
                    // An empty file name means the entry path ends in a separator, which marks a
                    // directory entry; that directory was already created above.
                    if (dir.Length == 0) 
                    {
                        theEntry = s.GetNextEntry();
                    }
                    // 开始解压
                    else
                    {
                        using (FileStream streamWriter = File.Create(fileName))
                        {
                            // Copies the current entry's bytes from the zip stream, using data as
                            // a 4096-byte buffer.
                            StreamUtils.Copy(s, streamWriter, data);
                        }

                        // 清理变数
                        theEntry = s.GetNextEntry();
                        data = null;
                        fileName = null;
                        dir = null;
                    }
                
                }

                Updata_ListBox("完成安裝優化工具!");
            }

            // 解压完成后删除档案
            try
            {
                // Deletion errors are swallowed, since the install message has already been shown.
                File.Delete(zip);
            }
            catch
            {
            }

            Updata_ListBox("");
        }

        // Listbox 更新核心, 處理 Thread 交涉
        private void Updata_ListBox(string Text)
        {
            // Invoke blocks the calling thread until the UI thread has added the item, so messages
            // keep their order across threads.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate
                {
                    DoUpdateUI_ListBox(Text);
                }));
            }
            else
            {
                DoUpdateUI_ListBox(Text);
            }
        }

        // Listbox 添加文字, 並且自動移到底部
        private void DoUpdateUI_ListBox(string Text)
        {
            ListBox_UpdataStatus.Items.Add(Text);

            // Example: if the client area fits 12 rows and there are 20 items, TopIndex becomes 20
            // - 12 + 1 = 9.
            int visibleItems = ListBox_UpdataStatus.ClientSize.Height / ListBox_UpdataStatus.ItemHeight;
            ListBox_UpdataStatus.TopIndex = Math.Max(ListBox_UpdataStatus.Items.Count - visibleItems + 1, 0);
        }

        // Process Bar 更新核心, 處理 Thread 交涉
        private void Updata_ProgressBar(int Progress)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate
                {
                    DoUpdateUI_ProgressBar(Progress);
                }));
            }
            else
            {
                DoUpdateUI_ProgressBar(Progress);
            }
        }

        // Process 填寫, 就自動防呆
        private void DoUpdateUI_ProgressBar(int Progress)
        {
            int FinalProc = Progress;

            // 防呆
            if (FinalProc > 100)
            {
                FinalProc = 100;
            }
            if (FinalProc < 0)
            {
                FinalProc = 0;
            }

            // Clamping keeps Value inside the bar's default 0 to 100 range, because ProgressBar
            // throws for values outside Minimum..Maximum.
            ProgressBar_Download.Value = FinalProc;
        }

        // 關閉 Self, Hold到哪都能關閉
        private void Call_Close_Form()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate
                {
                    Close();
                }));
            }
            else
            {
                Close();
            }
        }

        private void btn_close_Click(object sender, EventArgs e)
        {
            // Ends the whole process immediately with exit code 1 instead of closing the form.
            Environment.Exit(1); // 退出当前進程
        }

        private void btn_run_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("啟動 PUBG 優化程序.exe");
            Environment.Exit(1); // 退出当前進程
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the address with the shell's default handler.
            System.Diagnostics.Process.Start("http://pubg.cytevik.example");
        }
    }
    // End of 版本更新
}
