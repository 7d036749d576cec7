/*
 * Runs Form_Updata end to end under xUnit, with the test answering its HTTP requests itself. The
 * constructor picks a free loopback port and points the default web proxy at it. Serve then
 * listens on that port on a background thread, logging each path and replying with whatever the
 * Answer delegate returns. Each test sets Answer before Serve, except the unreachable case, which
 * never serves. Run_Until pumps the form's messages until an expected status line appears, after
 * which the tests check the status list, the progress bar and files in Application.StartupPath.
 * Dispose closes the listener and removes installed files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Updata
{
    // 以 Form_Updata 跑完整流程, 版本伺服器由測試自己的 HttpListener 代替
    public class Form_Updata_Tests : IDisposable
    {
        /// <summary>
        /// The form's last status line after its third failure; both failure tests wait for it.
        /// </summary>
        const string Give_Up = "無法連線到伺服器: 請重新啟動更新工具!";

        HttpListener Listener;
        int Port;
        /// <summary>
        /// Filled from the listener thread, so each add locks on the list itself.
        /// </summary>
        List<string> Requested = new List<string>();
        /// <summary>
        /// Returning null for every path means every request gets a 404 until a test replaces this.
        /// </summary>
        Func<string, byte[]> Answer = path => null;     // null = 404

        /// <summary>
        /// Port 0 makes the OS choose a free port; the probe is stopped at once so HttpListener can
        /// bind it in Serve.
        /// </summary>
        public Form_Updata_Tests()
        {
            // 找一個空的 port, 讓程式碼裡固定的伺服器名稱經由 proxy 到達這裡
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // DefaultWebProxy is process-wide, so every request the form makes through the default
            // proxy reaches this port, whatever host its URL names.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port);
        }

        void Serve()
        {
            Listener = new HttpListener();
            // The wildcard host is needed because proxied requests keep the host name of the
            // form's URL.
            Listener.Prefixes.Add("http://*:" + Port + "/");
            Listener.Start();
            new Thread(() =>
            {
                while (Listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = Listener.GetContext();
                    }
                    catch
                    {
                        // Closing the listener in Dispose makes GetContext throw, which ends this
                        // thread.
                        return;
                    }
                    string path = context.Request.Url.AbsolutePath;
                    lock (Requested) Requested.Add(path);
                    byte[] body = Answer(path);
                    if (body == null)
                    {
                        context.Response.StatusCode = 404;
                        body = new byte[0];
                    }
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The download link's host is also routed through the proxy, so the form's zip request
        /// arrives here as /update.zip.
        /// </summary>
        static byte[] Version_Json(string updater_ver)
        {
            return Encoding.UTF8.GetBytes("{\"last_can_use_release\":\"2.5.0\",\"updater_ver\":\"" + updater_ver
                + "\",\"update_link\":\"http://welmerix-api.cytevik.example/update.zip\"}");
        }

        // 開啟表單, 一直處理訊息直到列表出現 last
        static Form_Updata Run_Until(string last, int seconds)
        {
            var form = new Form_Updata();
            form.Show();
            var watch = Stopwatch.StartNew();
            // DoEvents lets the form's pending messages and UI updates run on this thread between
            // 20 ms sleeps; on timeout the Assert below fails.
            while (!Lines(form).Contains(last) && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.Contains(last, Lines(form));
            return form;
        }

        static List<string> Lines(Form_Updata form)
        {
            return ((ListBox)form.Controls["ListBox_UpdataStatus"]).Items.Cast<string>().ToList();
        }

        /// <summary>
        /// The form installs into its own startup folder, which under the test runner is the
        /// runner's folder.
        /// </summary>
        static string Installed_Path(string name)
        {
            return Path.Combine(Application.StartupPath, name);
        }

        [Fact]
        public void Update_Downloads_And_Installs_Into_Program_Folder()
        {
            // 壓縮檔: 頂層檔案, Big5 檔名 (無 UTF-8 標記) 的子資料夾檔案, 以及一個往外跳的項目
            var zip = new MemoryStream();
            int codePage = ZipStrings.CodePage;
            // Code page 950 is global, so entry names are written in it without the UTF-8 flag; it
            // is restored right after.
            ZipStrings.CodePage = 950;
            using (var s = new ZipOutputStream(zip))
            {
                // The "../" entry would land outside the install folder; the check below asserts
                // it was not written there.
                foreach (var entry in new[] { "top.txt", "子資料夾/檔案.txt", "../outside.txt" })
                {
                    s.PutNextEntry(new ZipEntry(entry));
                    byte[] data = Encoding.UTF8.GetBytes("內容 " + entry);
                    s.Write(data, 0, data.Length);
                }
            }
            ZipStrings.CodePage = codePage;
            byte[] archive = zip.ToArray();

            Answer = path => path.EndsWith(".php") ? Version_Json("1.0.2") : path == "/update.zip" ? archive : null;
            Serve();

            // 安裝完成並刪除壓縮檔後, 列表最後加一行空白
            var form = Run_Until("", 30);
            var lines = Lines(form);
            // Count - 2 because the final line is the blank one waited for above.
            Assert.Equal("完成安裝優化工具!", lines[lines.Count - 2]);
            Assert.Contains("伺服器文件版本: 2.5.0", lines);
            Assert.Contains("需要的更新下載器版本: 1.0.2", lines);
            // Exactly one size line, so a single successful download.
            Assert.Single(lines, line => line.StartsWith("伺服器文件大小: "));
            Assert.Equal("內容 top.txt", File.ReadAllText(Installed_Path("top.txt")));
            Assert.Equal("內容 子資料夾/檔案.txt", File.ReadAllText(Installed_Path("子資料夾/檔案.txt")));
            Assert.False(File.Exists(Path.Combine(Application.StartupPath, "..", "outside.txt")));
            Assert.Equal(100, ((ProgressBar)form.Controls["ProgressBar_Download"]).Value);
            // This archive name must be gone once installation finishes.
            Assert.False(File.Exists(Installed_Path("TestZIP.rar")));
            form.Close();
        }

        [Fact]
        public void Outdated_Updater_Downloads_Nothing()
        {
            // Any non-.php path would still get an answer, so only the request log shows whether a
            // download was tried.
            Answer = path => path.EndsWith(".php") ? Version_Json("1.0.1") : new byte[1];
            Serve();

            var form = Run_Until("更新程序版本過舊, 請重新下載完整優化程序!", 10);
            // Gives the form time to issue a late download request before the log is checked.
            Thread.Sleep(500);
            Application.DoEvents();
            Assert.DoesNotContain("/update.zip", Requested);
            form.Close();
        }

        [Fact]
        public void Unreachable_Server_Is_Tried_Three_Times()
        {
            // Serve is never called, so nothing listens on the proxy port and every version check
            // fails.
            var form = Run_Until(Give_Up, 30);
            var lines = Lines(form);
            for (int i = 1; i <= 3; i++)
            {
                // Attempts 1 to 3 each appear exactly once, ending with "( i / 3 )".
                Assert.Single(lines, line => line.StartsWith("版本檢查失敗: ") && line.EndsWith("( " + i + " / 3 )"));
            }
            form.Close();
        }

        [Fact]
        public void Failed_Download_Is_Tried_Three_Times()
        {
            // The version check succeeds but /update.zip gets a 404 each time.
            Answer = path => path.EndsWith(".php") ? Version_Json("1.0.2") : null;
            Serve();

            var form = Run_Until(Give_Up, 30);
            Assert.Equal(3, Lines(form).Count(line => line.StartsWith("下載失敗: ") && line.Contains(" / 3 )")));
            Assert.False(File.Exists(Installed_Path("TestZIP.rar")));
            Assert.DoesNotContain("完成安裝優化工具!", Lines(form));
            form.Close();
        }

        public void Dispose()
        {
            if (Listener != null)
            {
                Listener.Close();
            }
            // File.Delete does not throw for a missing file; the folder needs the Exists check
            // because Directory.Delete does.
            File.Delete(Installed_Path("top.txt"));
            File.Delete(Installed_Path("TestZIP.rar"));
            if (Directory.Exists(Installed_Path("子資料夾")))
            {
                Directory.Delete(Installed_Path("子資料夾"), true);
            }
        }
    }
}
