/*
 * Tails a log file by keeping a byte position between calls and decoding only newly appended bytes
 * as UTF-8. The first call starts near the end of the file, and each later call continues where
 * the previous one stopped.
 */
using System;
using System.IO;
using System.Text;

namespace ForeverLauncher
{
    /// <summary>
    /// 增量读日志：保留文件读取位置，只返回新写进来的部分（最多一次读 1 MB）
    /// </summary>
    public sealed class LogTail
    {
        private readonly string path;
        public string Path { get { return path; } }
        private long position = -1; // -1 = 尚未读过，取决于 firstReadBytes
        // Keeps a character whose bytes are split between two reads until the rest arrives.
        private readonly Decoder utf8 = Encoding.UTF8.GetDecoder();

        public LogTail(string path)
        {
            this.path = path;
        }

        /// <summary>读出文件里位置之后的新文本。文件被截断/轮转时自动归零</summary>
        public string ReadNew(int firstReadBytes)
        {
            try
            {
                // A missing file resets the position to 0, so when the file reappears it is read
                // from its start.
                if (!File.Exists(path)) { position = 0; utf8.Reset(); return ""; }
                // Sharing read, write and delete lets the writing process keep appending to the
                // file, or rotate it, while it is open here.
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    // First-read example: a 5000-byte file with firstReadBytes 2000 starts at byte
                    // 3000; a smaller file starts at 0.
                    if (position < 0) position = Math.Max(0, fs.Length - firstReadBytes);
                    if (fs.Length < position) { position = 0; utf8.Reset(); } // 轮转或被清空
                    if (fs.Length == position) return "";
                    fs.Position = position;
                    // A single read is capped at 1 MiB, and later calls return the rest; position
                    // advances only by the bytes actually read.
                    int n = (int)Math.Min(fs.Length - position, 1 << 20);
                    var buf = new byte[n];
                    int got = fs.Read(buf, 0, n);
                    position += got;
                    var chars = new char[utf8.GetCharCount(buf, 0, got)];
                    return new string(chars, 0, utf8.GetChars(buf, 0, got, chars, 0));
                }
            }
            catch { return ""; }
        }
    }
}
