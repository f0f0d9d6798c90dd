// Stand-in for the Velnoto design server, which is not to be had here. An HttpListener on 127.0.0.1 answers
// exactly the requests Velnoto's programs send (one [Route] method each, in the Routes*.cs files) and keeps what
// it is sent in its data folder; every request is written to <data>/server.log. Connection design is the real
// server's and is not rebuilt: the design sessions it serves are the files put in <data>/sessions.
// Start: mono VelnotoServer.exe [port] [dataFolder]   (defaults from VelnotoServer.exe.config)
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;

namespace VelnotoServer
{
    [AttributeUsage(AttributeTargets.Method)]
    public class RouteAttribute : Attribute
    {
        public string Path;
        public RouteAttribute(string path) { Path = path; }
    }

    /// <summary>One request: its query, body and form fields, and the reply the route gives.</summary>
    public class Request
    {
        public HttpListenerRequest Http;
        public string Body;
        public string DataDir;
        public int Status = 200;
        public string ContentType = "text/plain; charset=utf-8";
        public byte[] Reply = new byte[0];

        public string Query(string key) => Http.QueryString[key];
        /// <summary>A field of a form-encoded body ("a=1&amp;b=2"), or of the query when the body lacks it.</summary>
        public string Form(string key)
        {
            foreach (string pair in (Body ?? "").Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && Uri.UnescapeDataString(pair.Substring(0, eq)) == key)
                    return Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return Query(key);
        }
        public void Text(string text, string contentType = null)
        {
            Reply = Encoding.UTF8.GetBytes(text);
            if (contentType != null) ContentType = contentType;
        }
        public string DataPath(params string[] parts)
        {
            string path = Path.Combine(new[] { DataDir }.Concat(parts).ToArray());
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }
    }

    public static partial class Routes { }

    public static class Program
    {
        public static int Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["port"] ?? "8765";
            string data = Path.GetFullPath(args.Length > 1 ? args[1] : ConfigurationManager.AppSettings["data"] ?? "server-data");
            Directory.CreateDirectory(data);

            var routes = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (MethodInfo m in typeof(Routes).GetMethods(BindingFlags.Public | BindingFlags.Static))
                foreach (RouteAttribute r in m.GetCustomAttributes(typeof(RouteAttribute), false))
                    routes[r.Path] = m;

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Velnoto server stand-in on http://127.0.0.1:" + port + "/, data in " + data);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                var req = new Request { Http = ctx.Request, DataDir = data };
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    req.Body = reader.ReadToEnd();
                string path = ctx.Request.Url.AbsolutePath;
                try
                {
                    if (routes.TryGetValue(path, out MethodInfo m)) m.Invoke(null, new object[] { req });
                    else { req.Status = 404; req.Text("no such page: " + path); }
                }
                catch (Exception ex)
                {
                    req.Status = 500;
                    req.Text((ex.InnerException ?? ex).Message);
                }
                lock (routes)
                    File.AppendAllText(Path.Combine(data, "server.log"), string.Format("{0:s}\t{1}\t{2}\t{3}\t{4}\n",
                        DateTime.Now, ctx.Request.HttpMethod, ctx.Request.Url.PathAndQuery, req.Status, req.Body.Replace("\n", " ")));
                ctx.Response.StatusCode = req.Status;
                ctx.Response.ContentType = req.ContentType;
                ctx.Response.ContentLength64 = req.Reply.Length;
                ctx.Response.OutputStream.Write(req.Reply, 0, req.Reply.Length);
                ctx.Response.Close();
            }
        }
    }
}
