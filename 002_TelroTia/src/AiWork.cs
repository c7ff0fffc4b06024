using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace TelroTia
{
    // Long-running AI setup work, run away from the window's thread: installing Ollama and Python,
    // pulling models, and turning the bots' AI on, off or removing it.
    public class AiWork
    {
        readonly string root;

        // The worker and the window share this object, so everything they read must be safe to read
        // concurrently: value types and complete string references only.
        public volatile string Step = "";
        public volatile string Detail = "";
        public volatile string Error = "";
        public volatile float Progress = -1f; // -1 means no measurement to show
        public volatile bool Cancel;
        // What the worker is talking to right now. Close aborts it rather than waiting.
        volatile HttpWebRequest current;
        volatile Process installer;

        public AiWork(string root) { this.root = root; }

        /// <summary>
        /// Passed as the callback to WaitAnswering, so a wait ends early when Close sets Cancel.
        /// </summary>
        bool Cancelled() { return Cancel; }

        // Called when the user closes while this is running.
        public void Abort()
        {
            Cancel = true;
            // The volatile field is copied once, so the null check and the call act on the same
            // object. A request already finished may throw on Abort, and that is ignored.
            try { HttpWebRequest r = current; if (r != null) r.Abort(); } catch (Exception) { }
            // The process may exit between the HasExited check and Kill. The resulting exception
            // is ignored.
            try { Process p = installer; if (p != null && !p.HasExited) p.Kill(); } catch (Exception) { }
        }

        public void TurnOn(AiChoice c, out List<string> laterOff)
        {
            laterOff = new List<string>();
            Step = Lang.T("ai.step.check");
            if (AiBots.Other(root) != null) { Error = Lang.T("ai.other.ask"); return; }

            // Get a serving Ollama, installing it first when it is missing.
            if (!BotChat.Answering())
            {
                if (BotChat.ExePath() == null) InstallOllama();
                if (Cancel || Error.Length > 0) return;
                Step = Lang.T("ai.step.starting");
                Progress = -1f; Detail = "";
                // An Ollama that is already starting gets a first wait before a second serve is
                // started here.
                if (!BotChat.WaitAnswering(15, Cancelled))
                {
                    if (Cancel) return; // Close while it was starting: no file written after that
                    BotChat.StartServe(c.Workers);
                    if (!BotChat.WaitAnswering(45, Cancelled))
                    { if (!Cancel) Error = Lang.T("ai.err.noserve"); return; }
                }
            }
            if (!BotChat.Has(BotChat.Models(), c.Model)) PullWithRetries(c.Model);
            if (Cancel || Error.Length > 0) return;
            if (!AiBots.PythonReady(root)) InstallPython();
            if (Cancel || Error.Length > 0) return;

            // Everything that can fail is done; only now is the choice saved and the realm rewritten.
            Step = Lang.T("ai.step.saving");
            Progress = -1f; Detail = "";
            c.On = true;
            // Saved only after every download and install above has succeeded, so a failure or
            // Cancel leaves the saved choice unchanged.
            AiBots.Save(root, c);
            laterOff = AiBots.WriteRealm(root, c);
            // The bots are stopped before any restart, so they are only started again with the
            // file just written.
            AiBots.Stop(root);
            if (ServerOps.WorldRunning())
            {
                // Restart the serve this launcher owns so it picks up the newly pulled model, then
                // start the bots with the file just written.
                if (BotChat.Managed(root))
                {
                    Step = Lang.T("ai.step.starting");
                    BotChat.StopOllama();
                    System.Threading.Thread.Sleep(1500);
                    BotChat.StartServe(c.Workers);
                    BotChat.WaitAnswering(45, Cancelled);
                }
                AiBots.Start(root); // reads the file just written
                return;
            }
            // The server is down: nothing needs the chat serve running now.
            Rest();
        }

        public void TurnOff(AiChoice c, out List<string> laterOff)
        {
            Step = Lang.T("ai.step.saving");
            c.On = false;
            AiBots.Save(root, c);
            laterOff = AiBots.WriteRealm(root, c);
            AiBots.Stop(root);
            Rest();
        }

        // Stops the Ollama this launcher manages, unless the world server is still running.
        void Rest()
        {
            // The Managed check means an Ollama this launcher does not manage is never stopped
            // here.
            if (BotChat.Managed(root) && !ServerOps.WorldRunning()) BotChat.StopOllama();
        }

        public void RemoveAll(AiChoice c, List<AiTier> tiers, out List<string> laterOff)
        {
            // Turning off first saves the choice, rewrites the realm and stops the bots before
            // their models are deleted.
            TurnOff(c, out laterOff);

            Step = Lang.T("ai.step.check");
            if (!BotChat.Answering())
            {
                BotChat.StartServe(0);
                if (!BotChat.WaitAnswering(45, Cancelled))
                {
                    if (!Cancel) Error = Lang.T("ai.err.noserve");
                    return;
                }
            }
            List<string> have = BotChat.Models();
            var gone = new List<string>();
            foreach (AiTier t in tiers) gone.Add(t.Model);
            gone.Add(BotChat.Better);
            gone.Add(BotChat.Small);
            foreach (string m in gone)
            {
                if (Cancel || !BotChat.Has(have, m)) continue;
                Step = Lang.T("ai.step.remove", m);
                HttpWebRequest r = BotChat.Local("/api/delete", "DELETE", 30000);
                BotChat.SendJson(r, "{\"model\":" + BotChat.Quote(m) + "}");
                using (r.GetResponse()) { }
                // Dropping the name from `have` means a model listed twice in `gone` is deleted
                // only once.
                have.Remove(m);
            }
            try
            {
                string py = Path.GetDirectoryName(AiBots.PythonExe(root));
                // A Python folder that cannot be deleted is left in place without failing the
                // removal.
                if (Directory.Exists(py)) Directory.Delete(py, true);
            }
            catch (Exception) { }
            Rest();
        }

        // --- one mechanism, used by both downloads below ---

        // Downloads to `file` via `.part` and renames on success, so a download that dies never
        // leaves something that looks finished. Returns the file, or null after Cancel.
        string Download(string url, string file, string stepText)
        {
            Step = stepText; Progress = 0f; Detail = "";
            // This assigns rather than adds, so every later connection in this process offers only
            // TLS 1.2. The .NET Framework 4.5 default does not include it.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            string part = file + ".part";
            string id = part + ".id";
            int attempt = 1;
            while (true)
            {
                if (Cancel) return null;
                string tag; long size;
                ReadId(id, out tag, out size);

                // A part with no recorded tag, or longer than the recorded size, cannot be resumed:
                // delete it and start over.
                long fileHave = File.Exists(part) ? new FileInfo(part).Length : 0;
                // Size is only checked when it is known (greater than zero). With a recorded 100
                // MB and a 120 MB part, the part is thrown away. A part of 60 MB against an
                // unknown size is kept.
                if (fileHave > 0 && (tag == null || (size > 0 && fileHave > size)))
                {
                    DeletePart(part);
                    fileHave = 0;
                    tag = null;
                    size = 0;
                }

                string why; bool done;
                try
                {
                    done = DownloadOnce(url, part, id, fileHave, tag);
                    if (Cancel) return null;
                    if (done) break;
                    why = "-"; // came in SHORT with no error -- still a connection that died
                }
                catch (WebException w)
                {
                    if (Cancel) return null;
                    HttpWebResponse hr = w.Response as HttpWebResponse;
                    int code = hr != null ? (int)hr.StatusCode : 0;
                    // Already complete: nothing left to resume.
                    if (code == 416 && fileHave > 0 && size > 0 && fileHave == size) break;
                    // Offered range past the end: never going to join, and retrying can never be
                    // anything but this error.
                    if (code == 416) { DeletePart(part); why = "HTTP 416"; }
                    // A client error will not change on retry, so it is thrown; 408 and 429 are
                    // waited out.
                    else if (code >= 400 && code < 500 && code != 408 && code != 429) throw;
                    else if (attempt >= 8) throw;
                    else why = code > 0 ? "HTTP " + code : w.Status + ": " + w.Message;
                }
                catch (IOException ie)
                {
                    if (Cancel) return null;
                    if (attempt >= 8) throw;
                    why = ie.Message;
                }
                // The 416 branch does not throw, so after the eighth attempt it ends here with the
                // last reason.
                if (attempt >= 8) throw new IOException(why);
                current = null;
                if (why.Length > 90) why = why.Substring(0, 90) + "...";
                // Waits 2, 4, 8 and 16 seconds, then 30 for each later retry, so up to 120 seconds
                // across the 8 attempts. Cancel is checked every second.
                for (int s = Math.Min(30, 1 << attempt); s > 0 && !Cancel; s--)
                { Detail = Lang.T("ai.retry", attempt + 1, 8, s, why); System.Threading.Thread.Sleep(1000); }
                attempt++;
            }
            current = null;
            // File.Move on the .NET Framework throws when the destination exists.
            if (File.Exists(file)) File.Delete(file);
            File.Move(part, file);
            // Removed only after the move, so a crash before it still leaves the part resumable.
            try { File.Delete(id); } catch (Exception) { }
            return file;
        }

        static void DeletePart(string part)
        {
            try { File.Delete(part); } catch (Exception) { }
            try { File.Delete(part + ".id"); } catch (Exception) { }
        }

        // Whatever the server last said about the file being got, still there if this copy died.
        // Absent when it said nothing, and then a part file is never resumed at all.
        static void ReadId(string id, out string tag, out long size)
        {
            tag = null; size = -1;
            try
            {
                if (!File.Exists(id)) return;
                string[] l = File.ReadAllLines(id);
                if (l.Length > 0 && l[0].Trim().Length > 0) tag = l[0].Trim();
                // A second line that does not parse sets size to 0 and a missing one leaves it at
                // -1. Callers test size > 0, so both mean unknown.
                if (l.Length > 1) long.TryParse(l[1].Trim(), out size);
            }
            catch (Exception) { }
        }

        // One connection, appended to the .part file.
        bool DownloadOnce(string url, string part, string id, long have, string tag)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.UserAgent = "wow-forever-launcher";
            req.Timeout = 30000;
            req.ReadWriteTimeout = 60000;
            if (have > 0) { req.AddRange(have); req.Headers["If-Range"] = tag; }
            current = req;
            long done;
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            {
                // A server is free to answer 200 to a range request, and then these bytes are the
                // whole file and appending them would corrupt it. Only 206 says it sent the rest.
                bool resumed = have > 0 && resp.StatusCode == HttpStatusCode.PartialContent;
                // A server may answer a range request with 200 and the whole file (also what
                // If-Range asks for when the tag no longer matches). Counting from zero then makes
                // `Create` overwrite the part instead of appending to it.
                if (!resumed) have = 0;
                // Looked at BEFORE the body, where a dead connection cannot get in the way of it.
                long total = resp.ContentLength >= 0 ? have + resp.ContentLength : -1;
                done = have;
                if (!resumed)
                {
                    // The file the server has NOW, so a later part of it is asked for against the file
                    // being read rather than hoped at; nothing said, nothing trusted.
                    string tg = resp.Headers["ETag"];
                    if (String.IsNullOrEmpty(tg)) tg = resp.Headers["Last-Modified"];
                    try
                    {
                        // Written only on a fresh start, so the tag and size always describe the
                        // copy the part was begun from. Total can be -1 here when the server gave
                        // no length.
                        if (!String.IsNullOrEmpty(tg)) File.WriteAllText(id, tg + "\r\n" + total + "\r\n", Encoding.ASCII);
                        else if (File.Exists(id)) File.Delete(id); // this part is not resumable
                    }
                    catch (Exception) { }
                }
                using (Stream stream = resp.GetResponseStream())
                using (FileStream outS = new FileStream(part, resumed ? FileMode.Append : FileMode.Create, FileAccess.Write))
                {
                    byte[] buf = new byte[65536];
                    int n;
                    while ((n = stream.Read(buf, 0, buf.Length)) > 0)
                    {
                        if (Cancel) { req.Abort(); return false; }
                        outS.Write(buf, 0, n);
                        done += n;
                        if (total > 0) Progress = (float)done / total;
                        Detail = Lang.T("ai.mb", done >> 20, total > 0 ? (total >> 20).ToString() : "?");
                    }
                }
                // A connection that ends without a complaint has produced a short file; throwing
                // lets Download retry instead of publishing it.
                if (total > 0 && done < total)
                    throw new IOException(Lang.T("ai.short", done >> 20, total >> 20));
            }
            return true;
        }

        // The official installer, checked for Ollama's Authenticode signature and run silently.
        void InstallOllama()
        {
            // Under %TEMP%, not beside the launcher: an installer that fails partway leaves its
            // debris where it can be swept.
            string tempDir = Path.Combine(Path.GetTempPath(), "TelroTia-ollama");
            Directory.CreateDirectory(tempDir);
            // A file with the wrong signer is downloaded once more; a second failure is reported
            // rather than installed.
            string setup = null;
            for (int attempt = 0; attempt < 2; attempt++)
            {
                setup = Download(BotChat.SetupUrl,
                                 Path.Combine(tempDir, "OllamaSetup.exe"), Lang.T("ai.step.download"));
                if (setup == null) return;
                Step = Lang.T("ai.step.verify"); Progress = -1f; Detail = "";
                string cert = Authenticode.Signer(setup);
                // Only an exact match of the certificate's simple name counts. A null (unsigned or
                // untrusted) never matches.
                if (cert == Authenticode.OllamaSigner) break;
                try { File.Delete(setup); } catch (Exception) { }
                if (attempt == 1)
                {
                    Error = Lang.T("ai.err.signed", cert ?? Lang.T("ai.err.unsigned"));
                    return;
                }
            }
            Step = Lang.T("ai.step.install"); Progress = -1f; Detail = "";
            // /VERYSILENT: /SILENT still shows the list of applications still running.
            Process p = Process.Start(new ProcessStartInfo(setup,
                "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART /SP-") { UseShellExecute = false });
            try
            {
                installer = p;
                // Polling every 500 ms lets Cancel stop the installer within half a second.
                while (!p.WaitForExit(500)) if (Cancel) { try { p.Kill(); } catch (Exception) { } return; }
                installer = null;
                if (p.ExitCode != 0) { Error = Lang.T("ai.err.install", p.ExitCode); return; }
            }
            finally { p.Dispose(); }
            try { File.Delete(setup); } catch (Exception) { }
            // Exit code 0 is not trusted alone: the executable has to be found afterwards.
            if (BotChat.ExePath() == null) { Error = Lang.T("ai.err.install", "-"); return; }
            BotChat.TakeOver(root);
        }

        // A pull can break off part way; it is tried up to five times with a capped wait between.
        void PullWithRetries(string m)
        {
            for (int attempt = 1; ; attempt++)
            {
                // Cleared on every attempt, so the checks below see only this attempt's failure.
                Error = "";
                string why = "";
                try { Pull(m); }
                catch (WebException w) { if (Cancel || attempt >= 5) throw; Error = why = w.Status + ": " + w.Message; }
                catch (IOException io) { if (Cancel || attempt >= 5) throw; Error = why = io.Message; }
                if (Cancel || Error.Length == 0) return;
                // A model that does not exist, or one this client is too old for: those repeat
                // identically and waiting between them changes nothing.
                if (attempt >= 5 || Regex.IsMatch(Error, "not found|does not exist|newer version|requires",
                                                  RegexOptions.IgnoreCase)) return;
                // Empty when Pull reported the failure through Error rather than by throwing.
                if (why.Length == 0) why = Error;
                if (why.Length > 90) why = why.Substring(0, 90) + "...";
                // Light at first and capped, so a busy library is not hit while it is recovering.
                for (int s = Math.Min(30, 5 << (attempt - 1)); s > 0 && !Cancel; s--)
                { Detail = Lang.T("ai.retry", attempt + 1, 5, s, why); System.Threading.Thread.Sleep(1000); }
                Step = Lang.T("ai.step.model", m);
            }
        }

        void Pull(string m)
        {
            Step = Lang.T("ai.step.model", m);
            Progress = 0f; Detail = "";
            HttpWebRequest req = BotChat.Local("/api/pull", "POST", 30000);
            req.ReadWriteTimeout = 300000; // one layer can take minutes to come down
            current = req;
            BotChat.SendJson(req, "{\"model\":" + BotChat.Quote(m) + ",\"stream\":true}");
            var layers = new Dictionary<string, long[]>();
            var json = new JavaScriptSerializer();
            bool ok = false;
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            using (StreamReader r = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
            {
                string line;
                while ((line = r.ReadLine()) != null)
                {
                    if (Cancel) { req.Abort(); return; }
                    if (line.Trim().Length == 0) continue;
                    Dictionary<string, object> o = json.DeserializeObject(line) as Dictionary<string, object>;
                    if (o == null) continue;
                    object v;
                    // An error line from the server ends this attempt. PullWithRetries decides
                    // whether it is worth repeating.
                    if (o.TryGetValue("error", out v)) { Error = Lang.T("ai.err.pull", m, Convert.ToString(v)); return; }
                    string st = o.TryGetValue("status", out v) ? Convert.ToString(v) : "";
                    if (st == "success") ok = true;
                    object dg, tot, cp;
                    if (o.TryGetValue("digest", out dg) && o.TryGetValue("total", out tot))
                    {
                        long total = Convert.ToInt64(tot);
                        long comp = o.TryGetValue("completed", out cp) ? Convert.ToInt64(cp) : 0;
                        // Layers are keyed by digest and progress is summed over all of them. One
                        // layer at 100 of 200 MB and one at 0 of 50 MB gives 100/250 = 0.4.
                        layers[Convert.ToString(dg)] = new long[] { comp, total };
                        long have = 0, all = 0;
                        foreach (long[] p in layers.Values) { have += p[0]; all += p[1]; }
                        if (all > 0)
                        {
                            Progress = (float)have / all;
                            Detail = Lang.T("ai.mb", have >> 20, (all >> 20).ToString());
                        }
                    }
                    else if (st.StartsWith("verifying") || st.StartsWith("writing"))
                    {
                        Detail = Lang.T("ai.step.verify");
                    }
                }
            }
            current = null;
            if (!ok && !Cancel) Error = Lang.T("ai.err.pull", m, "-");
        }

        // python.org's embeddable build, checked against the SHA-256 its manifest publishes.
        void InstallPython()
        {
            Step = Lang.T("ai.step.python"); Progress = -1f; Detail = "";
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            string url, good;
            // The download address and hash are taken from python.org's own manifest rather than
            // typed here.
            url = null; good = null;
            {
                HttpWebRequest hr = (HttpWebRequest)WebRequest.Create(AiBots.PythonIndex);
                hr.UserAgent = "wow-forever-launcher";
                hr.Timeout = 30000; hr.ReadWriteTimeout = 60000;
                current = hr;
                using (HttpWebResponse resp = (HttpWebResponse)hr.GetResponse())
                using (StreamReader r = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                {
                    Dictionary<string, object> m = new JavaScriptSerializer().DeserializeObject(r.ReadToEnd())
                                                   as Dictionary<string, object>;
                    object vs;
                    if (m != null && m.TryGetValue("versions", out vs) && vs is object[])
                        foreach (object e in (object[])vs)
                        {
                            Dictionary<string, object> d = e as Dictionary<string, object>;
                            object id;
                            if (d == null || !d.TryGetValue("id", out id) || Convert.ToString(id) != AiBots.PythonId) continue;
                            object u;
                            if (d.TryGetValue("url", out u)) url = Convert.ToString(u);
                            object h;
                            if (d.TryGetValue("hash", out h) && h is Dictionary<string, object>)
                            { object s; if (((Dictionary<string, object>)h).TryGetValue("sha256", out s)) good = Convert.ToString(s); }
                        }
                }
                current = null;
            }
            // The address must be on python.org even though it came from python.org's manifest.
            // Both the address and the hash must be present.
            if (url == null || good == null || !url.StartsWith("https://www.python.org/"))
            { Error = Lang.T("ai.err.python", "index"); return; }

            string tempDir = Path.Combine(Path.GetTempPath(), "TelroTia-python");
            Directory.CreateDirectory(tempDir);
            string zip = Download(url, Path.Combine(tempDir, "python-embed.zip"), Lang.T("ai.step.python"));
            if (zip == null) return; // Cancel
            Step = Lang.T("ai.step.verify"); Progress = -1f; Detail = "";
            using (SHA256 sha = SHA256.Create())
            using (FileStream fs = File.OpenRead(zip))
            {
                // BitConverter gives "AB-01" for bytes 0xAB, 0x01. This turns it into "ab01" to
                // compare with the manifest's hex.
                string have = BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
                if (have != good.ToLowerInvariant())
                {
                    try { File.Delete(zip); } catch (Exception) { }
                    Error = Lang.T("ai.err.python", "SHA-256");
                    return;
                }
            }
            string py = Path.GetDirectoryName(AiBots.PythonExe(root));
            // Extract into a sibling, and only swap it in once it holds python.exe.
            string fresh = py + ".new";
            // A leftover from an earlier failed extraction is cleared first. ExtractToDirectory
            // throws when a file it would write already exists.
            if (Directory.Exists(fresh)) Directory.Delete(fresh, true);
            ZipFile.ExtractToDirectory(zip, fresh);
            if (!File.Exists(Path.Combine(fresh, "python.exe")))
            { Error = Lang.T("ai.err.python", "python.exe"); return; }
            // The old Python is removed only once the new one is known to hold python.exe.
            if (Directory.Exists(py)) Directory.Delete(py, true);
            Directory.Move(fresh, py);
            try { File.Delete(zip); } catch (Exception) { }
        }
    }

    // Who signed a file, for one call.
    public static class Authenticode
    {
        public const string OllamaSigner = "Ollama Inc.";
        static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid action, TrustData data);

        // The signer's name, or null when the file is not signed or not trusted.
        public static string Signer(string path)
        {
            FileData f = new FileData();
            f.pcwszFilePath = path;
            // TrustData holds a pointer to FileData, so FileData is marshalled into unmanaged
            // memory that stays alive for the call.
            IntPtr fp = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FileData)));
            try
            {
                Marshal.StructureToPtr(f, fp, false);
                TrustData td = new TrustData();
                td.pFile = fp;
                // Any nonzero result means the signature is missing or not trusted.
                if (WinVerifyTrust(IntPtr.Zero, GenericVerifyV2, td) != 0) return null;
                using (var cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(path)))
                    return cert.GetNameInfo(X509NameType.SimpleName, false);
            }
            catch (Exception) { return null; }
            finally { Marshal.DestroyStructure(fp, typeof(FileData)); Marshal.FreeHGlobal(fp); }
        }

        // One file to verify, opened by path (hFile stays null).
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        class FileData
        {
            /// <summary>
            /// WinVerifyTrust reads the structure's size from this first field.
            /// </summary>
            public uint cbStruct = (uint)Marshal.SizeOf(typeof(FileData));
            public string pcwszFilePath;
            public IntPtr hFile = IntPtr.Zero;
            public IntPtr pgKnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        class TrustData
        {
            public uint cbStruct = (uint)Marshal.SizeOf(typeof(TrustData));
            public IntPtr pPolicyCallbackData = IntPtr.Zero;
            public IntPtr pSIPClientData = IntPtr.Zero;
            public uint dwUIChoice = 2;                   // WTD_UI_NONE
            public uint fdwRevocationChecks;              // WTD_REVOKE_NONE
            public uint dwUnionChoice = 1;                // WTD_CHOICE_FILE
            public IntPtr pFile;
            public uint dwStateAction;                    // WTD_STATEACTION_IGNORE
            public IntPtr hWVTStateData = IntPtr.Zero;
            public IntPtr pwszURLReference = IntPtr.Zero;
            public uint dwProvFlags = 0x00000040;         // WTD_REVOCATION_CHECK_CHAIN
            public uint dwUIContext;
            public IntPtr pSignatureSettings = IntPtr.Zero;
        }
    }
}
