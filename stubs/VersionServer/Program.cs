// Stand-in for the app's version/web server (AppInfoManager's serverURL and connectivityTestURL).
//
// Usage: VersionServer PORT [APPS_JSON] [LOG_FILE]
//   PORT       port to listen on at http://127.0.0.1:PORT/ (required)
//   APPS_JSON  apps file, default: apps.json beside the program.
//              Shape: { "NAME": { "version": "1.4", "build": "yyyyMMddHHmmss" }, ... } (// comments allowed)
//   LOG_FILE   access log, default: $VERSIONSERVER_LOG if set, else access_infos.log in the
//              working directory.
// Prints "VersionServer listening on http://127.0.0.1:PORT" once ready.
//
// Routes:
//   GET  /api/version?name=NAME  200 {"version": "...", "build": "..."} for NAME in the apps file, else 404
//   GET  /generate_204           204 (connectivity test)
//   POST /access_infos           appends the form's fields (application/x-www-form-urlencoded,
//                                as WWWForm sends) as one JSON object line to the log, 200 "OK"
//   anything else                404
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Web;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: VersionServer PORT [APPS_JSON] [LOG_FILE]");
            return 2;
        }
        string appsPath = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "apps.json");
        string logPath = args.Length > 2 ? args[2]
            : Environment.GetEnvironmentVariable("VERSIONSERVER_LOG") ?? "access_infos.log";
        var apps = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(appsPath),
            new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });

        string prefix = $"http://127.0.0.1:{port}/";
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Console.WriteLine($"VersionServer listening on http://127.0.0.1:{port}");

        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            try { Handle(ctx, apps, logPath); }
            catch (Exception e) { Console.Error.WriteLine(e); Reply(ctx, 500, "text/plain", e.Message); }
        }
    }

    static void Handle(HttpListenerContext ctx, Dictionary<string, Dictionary<string, string>> apps, string logPath)
    {
        HttpListenerRequest req = ctx.Request;
        string path = req.Url.AbsolutePath;
        Console.WriteLine($"{req.HttpMethod} {req.Url.PathAndQuery}");

        if (req.HttpMethod == "GET" && path == "/api/version")
        {
            string name = req.QueryString["name"] ?? "";
            if (apps.TryGetValue(name, out var app))
            {
                string json = JsonSerializer.Serialize(new Dictionary<string, string>
                {
                    ["version"] = app.GetValueOrDefault("version", ""),
                    ["build"] = app.GetValueOrDefault("build", ""),
                });
                Reply(ctx, 200, "application/json", json);
            }
            else Reply(ctx, 404, "application/json", "{\"error\": \"unknown app\"}");
        }
        else if (req.HttpMethod == "GET" && path == "/generate_204")
        {
            Reply(ctx, 204, null, null);
        }
        else if (req.HttpMethod == "POST" && path == "/access_infos")
        {
            string body;
            using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            var form = HttpUtility.ParseQueryString(body);
            var fields = new Dictionary<string, string>();
            foreach (string key in form.AllKeys) fields[key ?? ""] = form[key];
            var opts = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            File.AppendAllText(logPath, JsonSerializer.Serialize(fields, opts) + "\n");
            Reply(ctx, 200, "text/plain", "OK");
        }
        else Reply(ctx, 404, "text/plain", "Not Found");
    }

    static void Reply(HttpListenerContext ctx, int status, string contentType, string body)
    {
        HttpListenerResponse res = ctx.Response;
        res.StatusCode = status;
        if (body != null)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            res.ContentType = contentType + "; charset=utf-8";
            res.ContentLength64 = bytes.Length;
            res.OutputStream.Write(bytes, 0, bytes.Length);
        }
        res.Close();
    }
}
