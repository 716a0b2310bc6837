// A plain stand-in for the game's server: answers NetManager's posted forms in the key=value&key=value form, keeping its state in memory per device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace Solrenix.GameServer
{
    public static class GameServer
    {
        static readonly Dictionary<string, string> _progress = new Dictionary<string, string>();
        static readonly Dictionary<string, int> _bonuses = new Dictionary<string, int>();

        /// <summary>
        /// Usage: GameServer <URL prefix> <latest app version>
        /// </summary>
        static void Main(string[] args)
        {
            Start(args[0], args[1]);
            Console.WriteLine("GameServer: listening on " + args[0] + ", latest version " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening on the prefix and answers each request on a background thread
        /// </summary>
        public static void Start(string prefix, string latestVersion)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                    Answer(listener.GetContext(), latestVersion);
            }) { IsBackground = true }.Start();
        }

        static void Answer(HttpListenerContext context, string latestVersion)
        {
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream))
                body = reader.ReadToEnd();
            var form = HttpUtility.ParseQueryString(body);
            string imei = form["imei"];
            string answer = "";

            switch (form["action"])
            {
                case "set":
                    _progress[imei] = form["data"];
                    answer = "result=ok";
                    break;
                case "get":
                    _progress.TryGetValue(imei, out answer);
                    break;
                case "everydaybonus":
                    _bonuses[imei] = _bonuses.GetValueOrDefault(imei) + 1;
                    answer = "bonus=" + _bonuses[imei];
                    break;
                case "everydaybonusreset":
                    _bonuses[imei] = 0;
                    answer = "bonus=0";
                    break;
                case "version":
                    answer = form["version"] == latestVersion ? "update=0" : "os=" + form["os"] + "&update=1";
                    break;
                case "upload":
                    byte[] picture = Convert.FromBase64String(form["texture"]);
                    string file = imei + ".jpg";
                    File.WriteAllBytes(file, picture);
                    answer = "file=" + file + "&bytes=" + picture.Length;
                    break;
            }

            byte[] output = Encoding.UTF8.GetBytes(answer ?? "");
            context.Response.OutputStream.Write(output, 0, output.Length);
            context.Response.Close();
        }
    }
}
