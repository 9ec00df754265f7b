// Stands in for the print server: the login, slips, card event and update calls of APIClient (JSON over
// HTTP POST), the slips' pages and the update package (GET). Usage: PrintServer.exe <port> <datafile>;
// the data file (see server-data.json) is read anew on each request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace PrintServer
{
    public sealed class Account
    {
        public int AccountId { get; set; }
        public int OfficeId { get; set; }
        public string Password { get; set; }
        public string Uuid { get; set; }
        public bool IsCardEnabled { get; set; }
    }

    public sealed class Slip
    {
        public ulong Id { get; set; }
        public int OfficeId { get; set; }
        public ulong TimeStamp { get; set; }
        public bool IsReprint { get; set; }
        public bool IsScale { get; set; }
        public string Text { get; set; }
    }

    public sealed class Update
    {
        public string Version { get; set; }
        public string Type { get; set; }
        public string Package { get; set; }
    }

    public sealed class Data
    {
        public List<Account> Accounts { get; set; }
        public List<Slip> Slips { get; set; }
        public Update Update { get; set; }
    }

    /// <summary>
    /// The body of a POST: the fields of every call.
    /// </summary>
    public sealed class Request
    {
        public string Method { get; set; }
        public int AccountId { get; set; }
        public int OfficeId { get; set; }
        public string Password { get; set; }
        public string Uuid { get; set; }
        public ulong TimeStamp { get; set; }
        public string Session { get; set; }
        public byte[] Data { get; set; }
        public string Version { get; set; }
    }

    public static class Program
    {
        private static string mDataFile;
        private static readonly Dictionary<string, Account> mSessions = new Dictionary<string, Account>();

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: PrintServer.exe <port> <datafile>");
                Environment.Exit(2);
            }
            mDataFile = Path.GetFullPath(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("PrintServer listening on http://127.0.0.1:" + args[0] + "/ with " + mDataFile);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    handle(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error " + ex.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private static void handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            var host = context.Request.Url.GetLeftPart(UriPartial.Authority);
            var data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(mDataFile));
            if (context.Request.HttpMethod == "GET")
            {
                if (path == "/package" && data.Update != null)
                {
                    var file = Path.Combine(Path.GetDirectoryName(mDataFile), data.Update.Package);
                    Console.WriteLine("GET package " + file);
                    send(context, "application/octet-stream", File.ReadAllBytes(file));
                    return;
                }
                var slip = data.Slips.FirstOrDefault(s => path == "/slips/" + s.Id);
                Console.WriteLine("GET " + path + (slip == null ? " not found" : ""));
                if (slip == null)
                    context.Response.StatusCode = 404;
                else
                    send(context, "text/html; charset=utf-8", Encoding.UTF8.GetBytes("<html><body><pre>" +
                        WebUtility.HtmlEncode(slip.Text) + "</pre></body></html>"));
                return;
            }

            Request request;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                request = JsonConvert.DeserializeObject<Request>(reader.ReadToEnd());
            object answer;
            if (path == "/api" && request.Method == "login")
                answer = login(data, request);
            else if (path == "/api" && request.Method == "slips")
                answer = slips(data, request, host);
            else if (path == "/card/in" || path == "/card/out")
                answer = card(data, request, path == "/card/in");
            else if (path == "/updates")
                answer = update(data, request, host);
            else
            {
                Console.WriteLine("POST " + path + " unknown");
                context.Response.StatusCode = 404;
                return;
            }
            send(context, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer)));
        }

        private static object login(Data data, Request request)
        {
            var account = string.IsNullOrEmpty(request.Uuid)
                ? data.Accounts.FirstOrDefault(a => a.AccountId == request.AccountId && a.OfficeId == request.OfficeId &&
                                                    a.Password == request.Password)
                : data.Accounts.FirstOrDefault(a => a.Uuid == request.Uuid);
            Console.WriteLine("login " + (request.Uuid ?? "account " + request.AccountId + " office " + request.OfficeId) +
                              (account == null ? " failed" : " ok"));
            if (account == null)
                return new { IsSuccess = false };
            var session = Guid.NewGuid().ToString("N");
            lock (mSessions)
                mSessions[session] = account;
            return new
            {
                IsSuccess = true, IsCardEnabled = account.IsCardEnabled, AccountId = account.AccountId,
                OfficeId = account.OfficeId, TimeStamp = (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Session = session
            };
        }

        private static object slips(Data data, Request request, string host)
        {
            Account account;
            lock (mSessions)
                mSessions.TryGetValue(request.Session ?? string.Empty, out account);
            if (account == null || account.OfficeId != request.OfficeId)
            {
                Console.WriteLine("slips for office " + request.OfficeId + ": unknown session");
                return new { IsSuccess = false };
            }
            var found = data.Slips.Where(s => s.OfficeId == request.OfficeId && s.TimeStamp > request.TimeStamp).ToList();
            Func<bool, object> items = reprint => found.Where(s => s.IsReprint == reprint)
                .Select(s => new { s.Id, s.IsScale, Url = host + "/slips/" + s.Id }).ToList();
            Console.WriteLine("slips for office " + request.OfficeId + " newer than " + request.TimeStamp + ": " + found.Count);
            return new { IsSuccess = true, Slips = items(false), ReprintSlips = items(true) };
        }

        private static bool card(Data data, Request request, bool isInserted)
        {
            var ok = data.Accounts.Any(a => a.AccountId == request.AccountId && a.OfficeId == request.OfficeId &&
                                            a.Password == request.Password);
            Console.WriteLine("card " + (isInserted ? "in" : "out") + " account " + request.AccountId + " office " +
                              request.OfficeId + " data " + BitConverter.ToString(request.Data ?? new byte[0]) +
                              (ok ? " ok" : " refused"));
            return ok;
        }

        private static object update(Data data, Request request, string host)
        {
            Version client;
            var current = data.Update == null || !Version.TryParse(request.Version, out client) ||
                          new Version(data.Update.Version) <= client;
            Console.WriteLine("updates for " + request.Version + ": " + (current ? "none" : data.Update.Version));
            if (current)
                return null;
            return new { RemoteVersion = data.Update.Version, RemotePath = host + "/package", UpdateType = data.Update.Type };
        }

        private static void send(HttpListenerContext context, string type, byte[] body)
        {
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
