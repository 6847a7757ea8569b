// Stand-in for the base platform, the PersonDisk service and the resource file server of the real product,
// for tests and local runs. This file is the HTTP listener and the routing; all three servers share one port,
// and the discovery answers point back to it (see shared/server-contract.md §2).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;

namespace StandIn
{
    public sealed class StandInServer : IDisposable
    {
        readonly int port;
        readonly Disk disk;
        HttpListener listener;
        Thread loop;

        // users: "id:type:name,id:type:name"; folder: where files' bytes are kept (created if missing)
        public StandInServer(int port, string folder, string users, long capacity = 10737418240L)
        {
            this.port = port;
            disk = new Disk(folder, users, capacity);
        }

        public string BaseAddress { get { return "http://127.0.0.1:" + port + "/"; } }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add(BaseAddress);
            listener.Start();
            var l = listener;
            loop = new Thread(() => Loop(l)) { IsBackground = true, Name = "StandInServer" };
            loop.Start();
        }

        public void Dispose()
        {
            var l = listener;
            listener = null;
            if (l == null) return;
            try { l.Stop(); l.Close(); } catch (Exception) { }
            if (loop != null) loop.Join(5000);
        }

        public static int FreePort()
        {
            var t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int p = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            return p;
        }

        void Loop(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch (Exception) { continue; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            try { Route(ctx.Request, ctx.Response); }
            catch (Exception e)
            {
                Console.Error.WriteLine("StandInServer: " + ctx.Request.HttpMethod + " " + ctx.Request.RawUrl + ": " + e);
                try { Send(ctx.Response, 500, "text/plain; charset=utf-8", "stand-in error"); } catch (Exception) { }
            }
            finally { try { ctx.Response.Close(); } catch (Exception) { } }
        }

        void Route(HttpListenerRequest req, HttpListenerResponse res)
        {
            string path = req.Url.AbsolutePath, raw = req.RawUrl ?? "";
            string query = raw.IndexOf('?') < 0 ? "" : raw.Substring(raw.IndexOf('?') + 1);
            bool post = string.Equals(req.HttpMethod, "POST", StringComparison.OrdinalIgnoreCase);
            byte[] body = new byte[0];
            if (post) using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
            string ctype = req.ContentType ?? "";
            bool multipart = ctype.IndexOf("multipart/form-data", StringComparison.OrdinalIgnoreCase) >= 0;
            var q = Form(post && !multipart ? Encoding.UTF8.GetString(body) : query);
            string prm = Get(q, "params"), json = "application/json; charset=utf-8", text = "text/plain; charset=utf-8";

            if (Is(path, "/Base/WS/Service_Basic.asmx/WS_G_GetLoginServer"))
                Send(res, 200, "text/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"utf-8\"?><string xmlns=\"http://tempuri.org/\">"
                    + Encode("127.0.0.1|" + port) + "</string>");
            else if (Is(path, "/BaseApi/Global/GetSubSystemsMainServerBySubjectID"))
                Send(res, 200, json, JsonConvert.SerializeObject(new { StatusCode = "200", Msg = "", ErrCode = 0,
                    Data = new[] { new { SysID = "261", SubjectID = "", WebSvrAddr = BaseAddress, WsSvrAddr = "" } } }));
            else if (Is(path, "/SysMgr/PersonDisk/Api/Service_PersonDisk.ashx"))
                Send(res, 200, json, Get(q, "method") == "GetResHttpServerAddr"
                    ? JsonConvert.SerializeObject(new { error = "0", data = BaseAddress })
                    : disk.Call(Get(q, "method"), Get(q, "token"), Uri.UnescapeDataString(prm ?? "")));
            else if (Is(path, "/LgCsLogin/Login"))
            {
                string token;
                var u = disk.Login(Get(q, "user"), out token);
                if (u == null) Send(res, 403, null, "");
                else Send(res, 200, json, JsonConvert.SerializeObject(new { UserID = u.Id, UserName = u.Name, UserType = u.Type,
                    PhotoPath = BaseAddress + "LgCsLogin/Photo?user=" + Uri.EscapeDataString(u.Id), Token = token }));
            }
            else if (Is(path, "/LgCsLogin/Photo"))   // every user's photo: a blank 1x1 GIF placeholder
                Send(res, 200, "image/gif", Convert.FromBase64String("R0lGODlhAQABAIAAAP///wAAACH5BAEAAAAALAAAAAABAAEAAAICRAEAOw=="));
            else if (Is(path, "/LgCsLogin/Check"))
                Send(res, 200, text, disk.Check(Get(q, "token")) ? "true" : "false");
            else if (Is(path, "/LgCsLogin/Logout"))
            {
                disk.Logout(Get(q, "token"));
                Send(res, 200, text, "true");
            }
            else if (Is(path, "/WebUploadHandler.ashx"))
                FileServer(res, q, prm, multipart ? Multipart(body, ctype) : null);
            else if (Is(path, "/SysMgr/PersonDisk/Preview.aspx"))
            {
                string info = Get(q, "fileinfo") ?? "";
                int bar = info.IndexOf('|');
                var n = bar < 0 ? null : disk.FindForPreview(Get(q, "lg_tk"), info.Substring(0, bar));
                Send(res, n == null ? 404 : 200, "text/html; charset=utf-8", n == null ? "<html><body>No such file.</body></html>"
                    : "<html><head><meta charset=\"utf-8\"><title>Preview</title></head><body><h1>" + WebUtility.HtmlEncode(n.Name)
                      + "</h1><p>" + n.Size + " bytes, updated " + n.Time.ToString("yyyy-MM-dd HH:mm:ss") + "</p></body></html>");
            }
            else
                Send(res, 404, text, "not found");
        }

        // /WebUploadHandler.ashx: doUpload (multipart), downLoadFile (GET), doDelete (POST form)
        void FileServer(HttpListenerResponse res, Dictionary<string, string> q, string prm, Dictionary<string, ArraySegment<byte>> parts)
        {
            string json = "application/json; charset=utf-8";
            if (parts != null)
            {
                Func<string, string> f = k => parts.ContainsKey(k) ? Encoding.UTF8.GetString(parts[k].Array, parts[k].Offset, parts[k].Count) : "";
                string error = "missing file part or method is not doUpload", path = null;
                if (f("method") == "doUpload" && parts.ContainsKey("file"))
                    path = disk.StoreChunk(f("userid"), f("Guid"), f("name"), f("chunkSize"), f("chunk"), f("chunks"), parts["file"], out error);
                Send(res, 200, json, JsonConvert.SerializeObject(new { Result = path == null ? "false" : "true", Message = error ?? "", FilePath = path ?? "" }));
            }
            else if (Get(q, "method") == "downLoadFile")
            {   // params = FtpPath|name|offset (the name is informative only)
                var f = Uri.UnescapeDataString(prm ?? "").Split('|');
                long offset = 0;
                if (f.Length >= 3 && !long.TryParse(f[f.Length - 1].Trim(), out offset) || offset < 0) { Send(res, 400, null, ""); return; }
                using (var fs = disk.OpenStored(f[0]))
                {
                    if (fs == null) { Send(res, 404, null, ""); return; }
                    long length = fs.Length;
                    if (offset > length) { Send(res, 416, null, ""); return; }
                    res.StatusCode = 200;
                    res.ContentType = "application/octet-stream";
                    res.ContentLength64 = length - offset;
                    fs.Seek(offset, SeekOrigin.Begin);
                    var buf = new byte[81920];
                    for (long left = length - offset; left > 0; )
                    {
                        int got = fs.Read(buf, 0, (int)Math.Min(buf.Length, left));
                        if (got <= 0) throw new IOException("stored file shrank while being sent");
                        res.OutputStream.Write(buf, 0, got);
                        left -= got;
                    }
                }
            }
            else if (Get(q, "method") == "doDelete")
            {   // params arrive unescaped from the client: use them raw
                disk.DeleteUploads(prm);
                Send(res, 200, json, "{\"Result\":\"true\"}");
            }
            else
                Send(res, 400, json, "{\"Result\":\"false\",\"Message\":\"unknown method\"}");
        }

        // Lenient multipart: split on "--"+boundary; the client's closing delimiter follows the last value without a CRLF
        static Dictionary<string, ArraySegment<byte>> Multipart(byte[] body, string ctype)
        {
            var parts = new Dictionary<string, ArraySegment<byte>>();
            var m = Regex.Match(ctype, "boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
            if (!m.Success) return parts;
            byte[] delim = Encoding.ASCII.GetBytes("--" + m.Groups[1].Value.Trim()), crlf2 = { 13, 10, 13, 10 };
            var starts = new List<int>();
            for (int i = IndexOf(body, delim, 0, body.Length); i >= 0; i = IndexOf(body, delim, i + delim.Length, body.Length)) starts.Add(i);
            for (int k = 0; k < starts.Count; k++)
            {
                int a = starts[k] + delim.Length, b = k + 1 < starts.Count ? starts[k + 1] : body.Length;
                if (b - a >= 2 && body[a] == '-' && body[a + 1] == '-') break;
                if (b - a >= 2 && body[a] == 13 && body[a + 1] == 10) a += 2;
                int h = IndexOf(body, crlf2, a, b);
                if (h < 0) continue;
                int c = h + 4, e = b;
                if (e - c >= 2 && body[e - 2] == 13 && body[e - 1] == 10) e -= 2;
                var name = Regex.Match(Encoding.UTF8.GetString(body, a, h - a), "(?<![A-Za-z])name=\"([^\"]*)\"", RegexOptions.IgnoreCase);
                if (name.Success) parts[name.Groups[1].Value] = new ArraySegment<byte>(body, c, e - c);
            }
            return parts;
        }

        static int IndexOf(byte[] hay, byte[] needle, int from, int to)
        {
            for (int i = from; i <= to - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && hay[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }

        // Query or form text → fields. "params" is always last: it is kept raw (the text after "params="), the caller decodes it.
        static Dictionary<string, string> Form(string s)
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int i = s.StartsWith("params=", StringComparison.Ordinal) ? 0 : s.IndexOf("&params=", StringComparison.Ordinal);
            if (i >= 0)
            {
                d["params"] = s.Substring(i == 0 && s.StartsWith("params=", StringComparison.Ordinal) ? 7 : i + 8);
                s = s.Substring(0, i);
            }
            foreach (var kv in s.Split('&'))
            {
                int e = kv.IndexOf('=');
                string k = Uri.UnescapeDataString(e < 0 ? kv : kv.Substring(0, e));
                if (k != "" && !d.ContainsKey(k)) d[k] = e < 0 ? "" : Uri.UnescapeDataString(kv.Substring(e + 1));
            }
            return d;
        }

        static string Get(Dictionary<string, string> d, string k) { string v; return d.TryGetValue(k, out v) ? v : null; }
        static bool Is(string path, string route) { return string.Equals(path.TrimEnd('/'), route, StringComparison.OrdinalIgnoreCase); }

        static void Send(HttpListenerResponse res, int status, string type, string body) { Send(res, status, type, Encoding.UTF8.GetBytes(body)); }

        static void Send(HttpListenerResponse res, int status, string type, byte[] b)
        {
            res.StatusCode = status;
            if (type != null) res.ContentType = type;
            res.ContentLength64 = b.Length;
            res.OutputStream.Write(b, 0, b.Length);
        }

        // The inverse of the client's PublicClass.LgMgr_ParamDecrypt (contract §2.1):
        // [D][L] + payload with the decimal length N (D digits) inserted at L; payload = numbers (char+offset, natural width) + key (width,offset pairs)
        internal static string Encode(string plain)
        {
            var numbers = new StringBuilder();
            var key = new StringBuilder();
            for (int i = 0; i < plain.Length; i++)
            {
                int offset = (i * 7 + 3) % 10;
                string num = ((int)plain[i] + offset).ToString();
                numbers.Append(num);
                key.Append(num.Length).Append(offset);
            }
            string payload = numbers.ToString() + key, n = plain.Length.ToString();
            int at = Math.Min(3, payload.Length);
            return n.Length.ToString() + at + payload.Insert(at, n);
        }
    }
}
