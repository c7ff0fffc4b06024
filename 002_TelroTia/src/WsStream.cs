/*
 * Turns a byte stream into a WebSocket in both directions, so raw game traffic can be copied over
 * the TLS tunnel. Read parses frame headers itself, unmasks data in place and answers pings. It
 * treats a close frame or the end of input as end of stream. Write sends each call as one final
 * binary frame, masked when this is the client end. Sends take a lock because Read may send a pong
 * while another thread writes. Pipe.Both copies each direction on its own thread and disposes both
 * streams when either stops.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

namespace TelroTia
{
    // One WebSocket as a Stream: writes go out as binary frames, masked from the client's end,
    // and reads give the data of the frames that come in. A close frame ends the stream.
    public class WsStream : Stream
    {
        readonly Stream inner;
        readonly bool mask;
        readonly object writeGate = new object();
        readonly RandomNumberGenerator rnd = RandomNumberGenerator.Create();
        long left;          // data bytes still to come in the current frame
        byte[] key;         // the current frame's mask, or null
        /// <summary>
        /// The position within the mask, kept across reads so a frame split over several Read calls
        /// unmasks with the right byte.
        /// </summary>
        int keyAt;
        bool ended;

        public WsStream(Stream inner, bool mask)
        {
            this.inner = inner;
            this.mask = mask;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Header-only work repeats until a data frame with bytes left is found. An empty data
            // frame leaves left at 0, and the next header is read.
            while (left == 0)
            {
                if (ended) return 0;
                byte[] h = Full(2);
                if (h == null) { ended = true; return 0; }
                // The low 7 bits give the length. 126 means a 16-bit length follows and 127 a
                // 64-bit one, both big-endian, so the bytes 01 2C give 300.
                long n = h[1] & 127;
                if (n >= 126)
                {
                    byte[] l = Full(n == 126 ? 2 : 8);
                    if (l == null) { ended = true; return 0; }
                    n = 0;
                    foreach (byte b in l) n = (n << 8) | b;
                }
                key = (h[1] & 128) != 0 ? Full(4) : null;
                keyAt = 0;
                // Opcodes below 8 (continuation, text and binary) are all passed on as data.
                int op = h[0] & 15;
                if (op >= 8)
                {
                    // Control frames: close ends the stream, a ping is answered, a pong ignored.
                    byte[] p = Full((int)n);
                    if (p == null || op == 8) { ended = true; return 0; }
                    Unmask(p, 0, p.Length);
                    // The ping's payload goes back in a pong, opcode 10.
                    if (op == 9) Send(10, p, 0, p.Length);
                    continue;
                }
                left = n;
            }
            // Never reads past the current frame, so the next header stays in inner.
            int got = inner.Read(buffer, offset, (int)Math.Min(count, left));
            if (got <= 0) { ended = true; return 0; }
            Unmask(buffer, offset, got);
            left -= got;
            return got;
        }

        public override void Write(byte[] buffer, int offset, int count) { Send(2, buffer, offset, count); }

        void Send(int op, byte[] data, int offset, int count)
        {
            // The header is 2 bytes for up to 125 data bytes, 4 with a 16-bit length up to 65535,
            // and 10 with a 64-bit length. 300 bytes give 126 followed by 01 2C.
            int hl = count < 126 ? 2 : count < 65536 ? 4 : 10;
            byte[] f = new byte[hl + (mask ? 4 : 0) + count];
            // 0x80 marks every frame as final, so a message is never split over frames.
            f[0] = (byte)(0x80 | op);
            if (hl == 2) f[1] = (byte)count;
            else if (hl == 4) { f[1] = 126; f[2] = (byte)(count >> 8); f[3] = (byte)count; }
            else { f[1] = 127; for (int i = 0; i < 8; i++) f[9 - i] = (byte)((long)count >> (8 * i)); }
            Buffer.BlockCopy(data, offset, f, f.Length - count, count);
            if (mask)
            {
                f[1] |= 128;
                byte[] k = new byte[4];
                rnd.GetBytes(k);
                Buffer.BlockCopy(k, 0, f, hl, 4);
                // Each frame gets a fresh random 4-byte mask, which is XORed over the data in
                // turn.
                for (int i = 0; i < count; i++) f[hl + 4 + i] ^= k[i & 3];
            }
            // One whole frame is written under the lock, so a pong from Read never interleaves
            // with a data frame from Write.
            lock (writeGate)
            {
                inner.Write(f, 0, f.Length);
                inner.Flush();
            }
        }

        void Unmask(byte[] b, int offset, int count)
        {
            if (key == null) return;
            for (int i = 0; i < count; i++) b[offset + i] ^= key[keyAt++ & 3];
        }

        // Exactly n bytes, or null when the connection ends first.
        byte[] Full(int n)
        {
            byte[] b = new byte[n];
            for (int got = 0, r; got < n; got += r)
                if ((r = inner.Read(b, got, n - got)) <= 0) return null;
            return b;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // An empty close frame (opcode 8) goes out first. A failure there still lets inner
                // be disposed.
                try { Send(8, new byte[0], 0, 0); } catch (Exception) { }
                inner.Dispose();
            }
            base.Dispose(disposing);
        }

        public override bool CanRead { get { return true; } }
        public override bool CanWrite { get { return true; } }
        public override bool CanSeek { get { return false; } }
        /// <summary>
        /// Send already flushes every frame, so Flush has nothing to do.
        /// </summary>
        public override void Flush() { }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }

    public static class Pipe
    {
        // Copies both ways until one side ends, then closes both.
        public static void Both(Stream a, Stream b)
        {
            // b to a runs on a background thread and a to b on this one. Whichever ends first
            // disposes both streams, which makes the other's blocked read fail and end. Join then
            // waits for that thread.
            Thread back = new Thread(delegate () { Copy(b, a); Close(a, b); }) { IsBackground = true };
            back.Start();
            Copy(a, b);
            Close(a, b);
            back.Join();
        }

        static void Copy(Stream from, Stream to)
        {
            byte[] buf = new byte[16384];
            try
            {
                int n;
                // Flushed after every chunk so small game packets are not held back. A failed read
                // or write ends the copy, just like end of stream.
                while ((n = from.Read(buf, 0, buf.Length)) > 0) { to.Write(buf, 0, n); to.Flush(); }
            }
            catch (Exception) { }
        }

        static void Close(Stream a, Stream b)
        {
            // Both directions call this, so each stream may be disposed twice. Errors are ignored.
            try { a.Dispose(); } catch (Exception) { }
            try { b.Dispose(); } catch (Exception) { }
        }
    }
}
