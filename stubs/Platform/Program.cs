// Installment-platform stand-in: the remote financing service, with its own sign-in, can't be
// had here. It serves /api/User/Login and /api/RalroRiaOrder/Apply over HTTP on loopback, checks
// users against a small file and keeps each application received as a JSON file.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformStub
{
    public class Platform
    {
        readonly HttpListener listener = new HttpListener();
        readonly string users;
        readonly string applications;
        readonly HashSet<string> tokens = new HashSet<string>();

        static void Main()
        {
            var s = ConfigurationManager.AppSettings;
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            Platform p = new Platform(int.Parse(s["Port"]), Path.Combine(dir, s["Users"]), Path.Combine(dir, s["Applications"]));
            Console.WriteLine("installment-platform stand-in on http://127.0.0.1:" + s["Port"] + "/api");
            p.Run();
        }

        public Platform(int port, string users, string applications)
        {
            this.users = users;
            this.applications = applications;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
        }

        public void RunInBackground()
        {
            new Thread(Run) { IsBackground = true }.Start();
        }

        public void Run()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (HttpListenerException) { return; }
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JObject answer = Answer(context.Request.Url.AbsolutePath, body);
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        JObject Answer(string path, string body)
        {
            JObject request;
            try { request = JObject.Parse(body); }
            catch (JsonReaderException) { return Refuse(400, "请求不是JSON"); }
            if (path.EndsWith("/User/Login")) return Login(request);
            if (path.EndsWith("/RalroRiaOrder/Apply")) return Apply(request);
            return Refuse(404, "未知接口");
        }

        static JObject Refuse(int code, string message)
        {
            return new JObject { ["ErrorCode"] = code, ["ErrorMessage"] = message };
        }

        JObject Login(JObject request)
        {
            string name = (string)request["LoginUserName"], password = (string)request["Password"];
            string[] user = File.ReadAllLines(users).Where(l => !l.StartsWith("#")).Select(l => l.Split('|'))
                .FirstOrDefault(u => u.Length == 5 && u[0] == name && Md5(u[1]) == password);
            if (user == null) return Refuse(1001, "用户名或密码错误");
            string token = Guid.NewGuid().ToString("N");
            lock (tokens) tokens.Add(token);
            return new JObject
            {
                ["ErrorCode"] = 0, ["ErrorMessage"] = "", ["AccessToken"] = token, ["UID"] = user[0],
                ["HospitalCode"] = user[2], ["WorkerCode"] = user[3], ["WorkerName"] = user[4]
            };
        }

        JObject Apply(JObject request)
        {
            bool known;
            lock (tokens) known = tokens.Contains((string)request["AccessToken"] ?? "");
            if (!known) return Refuse(1002, "AccessToken无效，请重新登录");
            Directory.CreateDirectory(applications);
            File.WriteAllText(Path.Combine(applications, (string)request["CostCode"] + ".json"), request.ToString(), Encoding.UTF8);
            return new JObject { ["ErrorCode"] = 0, ["ErrorMessage"] = "" };
        }

        static string Md5(string s)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));
        }
    }
}
