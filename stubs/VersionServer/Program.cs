// 替身 (stand-in): 更新程序的版本檢查與下載伺服器在此無法取得, 由這個小伺服器代替。
// 用法: mono VersionServer.exe PORT FOLDER RELEASE [UPDATER_VER]
// .php 請求回應版本 JSON, update.zip 請求回應當下打包的 FOLDER。
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using ICSharpCode.SharpZipLib.Zip;

namespace VersionServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            string Folder = Path.GetFullPath(args[1]);
            string Release = args[2];
            string Updater_Ver = args.Length > 3 ? args[3] : "1.0.2";
            ZipStrings.UseUnicode = true;   // 檔名以 UTF-8 標記存入

            // 請求經由 proxy 而來, 帶著原本的主機名, 所以聽所有主機名
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("VersionServer: http://*:" + args[0] + "/ " + Folder);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url);
                byte[] body;

                if (path.EndsWith(".php"))
                {
                    JObject json = new JObject();
                    json["last_can_use_release"] = Release;
                    json["updater_ver"] = Updater_Ver;
                    json["update_link"] = "http://" + context.Request.UserHostName + "/update.zip";
                    body = Encoding.UTF8.GetBytes(json.ToString());
                    context.Response.ContentType = "application/json";
                }
                else if (path == "/update.zip")
                {
                    MemoryStream zip = new MemoryStream();
                    new FastZip().CreateZip(zip, Folder, true, null, null);
                    body = zip.ToArray();
                    context.Response.ContentType = "application/zip";
                }
                else
                {
                    context.Response.StatusCode = 404;
                    body = new byte[0];
                }

                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
