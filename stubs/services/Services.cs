// A plain stand-in of the two web services the scripts call (plain HTTP on 127.0.0.1; start.sh
// puts TLS in front with socat and maps the services' host names to 127.0.0.1):
//   - the pairing-code service (AutoGen_IPAdress), .../AutoGen_20210908/ :
//       AutoGen_NetConnectionCheck.php  answers 200 "OK";
//       AutoGenWrite.php  form field ipAddress: keeps it, answers a new 4-character code;
//       AutoGenRead.php   form fields code and ipAddress ("" or "keyCheck"): answers the address
//                         kept for that code, or 404 for an unknown code (the script's WWW then
//                         has an error and shows "Pairing Code is incorrect.");
//   - the CSV upload service (CSVFilePost), .../records/CSVTest/MultiDataRecieve2.php :
//       multipart/form-data with a field "fileName" and a file part "upfile": writes the
//       upfile's bytes unchanged to UPLOAD_DIR/<its file name>, answers 200 with a short text.
// Requests are told apart by path. Every request is logged, one line, to the log file.
// Usage: mono Services.exe PORT UPLOAD_DIR LOG_FILE
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

internal static class Services
{
    private const string CodeChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
    private static readonly Dictionary<string, string> codes = new Dictionary<string, string>();
    private static readonly Random random = new Random();
    private static string uploadDir, logFile;

    private static void Main(string[] args)
    {
        if (args.Length < 3) { Console.Error.WriteLine("usage: Services.exe PORT UPLOAD_DIR LOG_FILE"); Environment.Exit(2); }
        uploadDir = Path.GetFullPath(args[1]);
        logFile = args[2];
        Directory.CreateDirectory(uploadDir);
        var listener = new HttpListener();
        // Mono's listener takes only requests whose Host is one of its prefixes' hosts, and binds
        // each host's address: the services' names are mapped to 127.0.0.1 before it starts.
        foreach (string host in new[] { "127.0.0.1", "www.autogen-service.example", "upload.example" })
            listener.Prefixes.Add("http://" + host + ":" + args[0] + "/");
        listener.Start();
        Log("listening on 127.0.0.1:" + args[0] + ", uploads to " + uploadDir);
        while (true)
        {
            HttpListenerContext c = listener.GetContext();
            try { Handle(c); }
            catch (Exception e) { Log("error: " + e.Message); try { Answer(c, 500, "Error"); } catch (Exception) { } }
        }
    }

    private static void Handle(HttpListenerContext c)
    {
        string path = c.Request.Url.AbsolutePath;
        byte[] body;
        using (var ms = new MemoryStream()) { c.Request.InputStream.CopyTo(ms); body = ms.ToArray(); }
        string what = c.Request.HttpMethod + " " + c.Request.Headers["Host"] + path;

        if (path == "/AutoGen_20210908/AutoGen_NetConnectionCheck.php")
        {
            Log(what);
            Answer(c, 200, "OK");
        }
        else if (path == "/AutoGen_20210908/AutoGenWrite.php")
        {
            string ip = Form(body)["ipAddress"];
            if (string.IsNullOrEmpty(ip)) { Log(what + " no ipAddress"); Answer(c, 400, "Error"); return; }
            string code;
            lock (codes)
            {
                do code = new string(Enumerable.Range(0, 4).Select(i => CodeChars[random.Next(CodeChars.Length)]).ToArray());
                while (codes.ContainsKey(code));
                codes[code] = ip;
            }
            Log(what + " ipAddress=" + ip + " -> " + code);
            Answer(c, 200, code);
        }
        else if (path == "/AutoGen_20210908/AutoGenRead.php")
        {
            NameValueCollection form = Form(body);
            string code = (form["code"] ?? "").ToUpperInvariant(), ip;
            bool known;
            lock (codes) known = codes.TryGetValue(code, out ip);
            Log(what + " code=" + form["code"] + " ipAddress=" + form["ipAddress"] + " -> " + (known ? ip : "unknown"));
            if (known) Answer(c, 200, ip); else Answer(c, 404, "Error");
        }
        else if (path == "/records/CSVTest/MultiDataRecieve2.php")
        {
            string fileNameField = null, fileName = null;
            byte[] file = null;
            foreach (var part in Multipart(c.Request.ContentType, body))
            {
                if (part.Item1 == "fileName") fileNameField = Encoding.UTF8.GetString(part.Item3);
                else if (part.Item1 == "upfile") { fileName = part.Item2; file = part.Item3; }
            }
            fileName = fileName == null ? null : Path.GetFileName(fileName.Replace('\\', '/'));
            if (file == null || string.IsNullOrEmpty(fileName) || fileName == "..")
            {
                Log(what + " fileName=" + fileNameField + " no upfile with a file name");
                Answer(c, 400, "Error: no upfile");
                return;
            }
            File.WriteAllBytes(Path.Combine(uploadDir, fileName), file);
            Log(what + " fileName=" + fileNameField + " upfile=" + fileName + " " + file.Length + " bytes");
            Answer(c, 200, "Uploaded " + fileName);
        }
        else
        {
            Log(what + " not found");
            Answer(c, 404, "Not Found");
        }
    }

    private static NameValueCollection Form(byte[] body) =>
        HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body), Encoding.UTF8);

    /// <summary>The parts of a multipart/form-data body: (name, file name or null, bytes).</summary>
    private static IEnumerable<Tuple<string, string, byte[]>> Multipart(string contentType, byte[] body)
    {
        string boundary = Param(contentType ?? "", "boundary");
        if (string.IsNullOrEmpty(boundary)) yield break;
        byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
        int pos = IndexOf(body, delimiter, 0);
        while (pos >= 0)
        {
            int start = pos + delimiter.Length;
            if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-') yield break;
            int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
            int next = IndexOf(body, Encoding.ASCII.GetBytes("\r\n--" + boundary), start);
            if (headersEnd < 0 || next < 0 || headersEnd > next) yield break;
            string disposition = Encoding.UTF8.GetString(body, start, headersEnd - start).Split('\n')
                .Select(h => h.Trim()).FirstOrDefault(h => h.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase)) ?? "";
            var content = new byte[next - headersEnd - 4];
            Array.Copy(body, headersEnd + 4, content, 0, content.Length);
            string fileName = Param(disposition, "filename*");
            fileName = fileName != null && fileName.Contains("''") ? Uri.UnescapeDataString(fileName.Substring(fileName.IndexOf("''") + 2)) : Param(disposition, "filename");
            // A name outside ASCII comes as one MIME encoded word from .NET: =?utf-8?B?<base64>?=
            string[] word = fileName != null && fileName.StartsWith("=?") && fileName.EndsWith("?=") ? fileName.Split('?') : null;
            if (word != null && word.Length == 5 && word[2].Equals("B", StringComparison.OrdinalIgnoreCase))
                fileName = Encoding.GetEncoding(word[1]).GetString(Convert.FromBase64String(word[3]));
            yield return Tuple.Create(Param(disposition, "name"), fileName, content);
            pos = next + 2;
        }
    }

    /// <summary>A header parameter's value (quoted or not), or null.</summary>
    private static string Param(string header, string name)
    {
        foreach (string p in header.Split(';').Skip(1))
        {
            int eq = p.IndexOf('=');
            if (eq < 0 || !p.Substring(0, eq).Trim().Equals(name, StringComparison.OrdinalIgnoreCase)) continue;
            string v = p.Substring(eq + 1).Trim();
            return v.Length >= 2 && v[0] == '"' && v[v.Length - 1] == '"' ? v.Substring(1, v.Length - 2) : v;
        }
        return null;
    }

    private static int IndexOf(byte[] data, byte[] what, int from)
    {
        for (int i = from; i <= data.Length - what.Length; i++)
        {
            int j = 0;
            while (j < what.Length && data[i + j] == what[j]) j++;
            if (j == what.Length) return i;
        }
        return -1;
    }

    private static void Answer(HttpListenerContext c, int status, string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        c.Response.StatusCode = status;
        c.Response.ContentType = "text/plain; charset=utf-8";
        c.Response.ContentLength64 = bytes.Length;
        c.Response.OutputStream.Write(bytes, 0, bytes.Length);
        c.Response.Close();
    }

    private static void Log(string line)
    {
        lock (codes) File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + line + Environment.NewLine);
    }
}
