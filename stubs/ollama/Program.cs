// Stand-in for Ollama, the local model server; not the real one. `ollama serve` answers the part
// of Ollama's local API (127.0.0.1:11434) that the launcher calls: GET /api/version, GET /api/tags,
// POST /api/pull (streamed lines) and DELETE /api/delete. It runs no model. Its store is the folder
// OLLAMA_MODELS names, else "models" beside the exe: a pull makes the model's layer (bytes drawn
// from its name, as no registry can be reached), writes it to blobs/ in steps while it reports
// the progress, checks its SHA-256 and records the model in manifests/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

static class Program
{
    const int Layer = 8 << 20, Step = 256 << 10;
    static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
    static string store;

    static int Main(string[] args)
    {
        if (args.Length == 0 || args[0] != "serve") { Console.Error.WriteLine("usage: ollama serve"); return 2; }
        store = Environment.GetEnvironmentVariable("OLLAMA_MODELS");
        if (string.IsNullOrEmpty(store)) store = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "models");
        Directory.CreateDirectory(Path.Combine(store, "blobs"));
        Directory.CreateDirectory(Path.Combine(store, "manifests"));
        HttpListener l = new HttpListener();
        l.Prefixes.Add("http://127.0.0.1:11434/");
        try { l.Start(); }
        catch (Exception ex) { Console.Error.WriteLine("Error: listen tcp 127.0.0.1:11434: " + ex.Message); return 1; }
        Console.Error.WriteLine("Listening on 127.0.0.1:11434 (models in " + store + ")");
        while (true)
        {
            HttpListenerContext c = l.GetContext();
            ThreadPool.QueueUserWorkItem(delegate { Answer(c); });
        }
    }

    static void Answer(HttpListenerContext c)
    {
        string path = c.Request.Url.AbsolutePath, method = c.Request.HttpMethod;
        try
        {
            // The version here is a fixed string, where Ollama reports the version of its own
            // build.
            if (method == "GET" && path == "/api/version") Send(c, 200, new Dictionary<string, object> { { "version", "0.0.0-standin" } });
            else if (method == "GET" && path == "/api/tags") Send(c, 200, new Dictionary<string, object> { { "models", Tags() } });
            else if (method == "POST" && path == "/api/pull") Pull(c, Model(c));
            else if (method == "DELETE" && path == "/api/delete")
            {
                string m = Model(c), f = Manifest(m);
                if (!File.Exists(f)) { Send(c, 404, Error("model '" + m + "' not found")); return; }
                File.Delete(f);
                Send(c, 200, new Dictionary<string, object>());
            }
            else Send(c, 404, Error("not found"));
        }
        catch (Exception ex) { Console.Error.WriteLine(method + " " + path + ": " + ex.Message); try { c.Response.Abort(); } catch (Exception) { } }
    }

    static string Model(HttpListenerContext c)
    {
        using (StreamReader r = new StreamReader(c.Request.InputStream, Encoding.UTF8))
        {
            var o = Json.DeserializeObject(r.ReadToEnd()) as Dictionary<string, object>;
            object m;
            return o != null && (o.TryGetValue("model", out m) || o.TryGetValue("name", out m)) ? Full(Convert.ToString(m)) : "";
        }
    }

    // "llama3.2" is "llama3.2:latest", as Ollama names it.
    static string Full(string m) { return m.Contains(":") ? m : m + ":latest"; }
    static string Manifest(string m) { return Path.Combine(store, "manifests", m.Replace(':', '_').Replace('/', '_')); }
    static Dictionary<string, object> Error(string e) { return new Dictionary<string, object> { { "error", e } }; }

    static List<object> Tags()
    {
        var list = new List<object>();
        foreach (string f in Directory.GetFiles(Path.Combine(store, "manifests")))
        {
            string[] l = File.ReadAllLines(f);
            // Each entry has only name, model, digest and size. Ollama's list also gives fields
            // such as modified_at and details.
            list.Add(new Dictionary<string, object> { { "name", l[0] }, { "model", l[0] }, { "digest", l[1] }, { "size", long.Parse(l[2]) } });
        }
        return list;
    }

    static void Pull(HttpListenerContext c, string m)
    {
        if (!Regex.IsMatch(m, @"^[a-z0-9][a-z0-9._/-]*:[a-z0-9._-]+$")) { Send(c, 400, Error("invalid model name")); return; }
        c.Response.StatusCode = 200;
        c.Response.ContentType = "application/x-ndjson";
        c.Response.SendChunked = true;
        using (StreamWriter w = new StreamWriter(c.Response.OutputStream, new UTF8Encoding(false)))
        {
            Action<Dictionary<string, object>> say = delegate (Dictionary<string, object> o) { w.Write(Json.Serialize(o) + "\n"); w.Flush(); };
            say(new Dictionary<string, object> { { "status", "pulling manifest" } });
            // The layer: SHA-256 blocks chained from the model's name.
            byte[] data = new byte[Layer];
            using (SHA256 sha = SHA256.Create())
            {
                byte[] block = sha.ComputeHash(Encoding.UTF8.GetBytes(m));
                for (int at = 0; at < Layer; at += block.Length) { Buffer.BlockCopy(block, 0, data, at, block.Length); block = sha.ComputeHash(block); }
            }
            string digest = "sha256:" + Sha256Hex(data);
            string blob = Path.Combine(store, "blobs", digest.Replace(':', '-'));
            using (FileStream f = new FileStream(blob + ".partial", FileMode.Create))
                for (int done = 0; done < Layer; done += Step)
                {
                    f.Write(data, done, Step);
                    say(new Dictionary<string, object> { { "status", "pulling " + digest.Substring(7, 12) }, { "digest", digest }, { "total", Layer }, { "completed", done + Step } });
                    Thread.Sleep(60);
                }
            say(new Dictionary<string, object> { { "status", "verifying sha256 digest" } });
            if ("sha256:" + Sha256Hex(File.ReadAllBytes(blob + ".partial")) != digest) { say(Error("digest mismatch")); return; }
            if (File.Exists(blob)) File.Delete(blob);
            File.Move(blob + ".partial", blob);
            say(new Dictionary<string, object> { { "status", "writing manifest" } });
            File.WriteAllLines(Manifest(m), new[] { m, digest.Substring(7), Layer.ToString() });
            say(new Dictionary<string, object> { { "status", "success" } });
        }
    }

    static string Sha256Hex(byte[] b)
    {
        using (SHA256 sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(b)).Replace("-", "").ToLowerInvariant();
    }

    static void Send(HttpListenerContext c, int code, object body)
    {
        byte[] b = Encoding.UTF8.GetBytes(Json.Serialize(body));
        c.Response.StatusCode = code;
        c.Response.ContentType = "application/json";
        c.Response.ContentLength64 = b.Length;
        c.Response.OutputStream.Write(b, 0, b.Length);
        c.Response.Close();
    }
}
