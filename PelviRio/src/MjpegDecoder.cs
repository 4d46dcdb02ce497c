/*
 * Reads an HTTP response on a background thread and collects its bytes in a buffer. Each span from
 * an FFD8 marker through the next FFD9 marker is cut out as one frame, then decoded and handed to
 * FrameReady. The request field links the calling thread and the reader: ParseStream and
 * StopStream replace or clear it. A reader stops as soon as its own request is no longer current
 * or streamActive is false. Network, I/O and disposal errors end the reader without any event.
 */
namespace PelviRio
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Threading;

    /// <summary>
    /// Reads an MJPEG stream over HTTP and raises FrameReady once for each JPEG frame in it, on the
    /// synchronization context of the thread that created it or started the stream (a form's), else
    /// on its reader thread (a service has none).
    /// </summary>
    public class MjpegDecoder
    {
        // JPEG start and end of image markers
        private static readonly byte[] JpegHeader = new byte[] { 0xff, 0xd8 };
        private static readonly byte[] JpegFooter = new byte[] { 0xff, 0xd9 };
        /// <summary>
        /// Bytes asked for per Read; a Read may return fewer.
        /// </summary>
        private const int ChunkSize = 4096;

        /// <summary>
        /// Volatile so the reader thread sees a change made by StopStream on another thread.
        /// </summary>
        private volatile bool streamActive;
        private HttpWebRequest request;
        /// <summary>
        /// Captured on the thread that runs the constructor; when that thread has none, ParseStream
        /// takes the context of its own caller.
        /// </summary>
        private SynchronizationContext context = SynchronizationContext.Current;

        public event EventHandler<FrameReadyEventArgs> FrameReady;

        /// <summary>
        /// Starts reading the stream at uri on a thread of its own; StopStream ends it.
        /// </summary>
        public void ParseStream(Uri uri)
        {
            // Aborts any earlier reader's request first, so that reader sees request != req and
            // quits.
            StopStream();
            context = context ?? SynchronizationContext.Current;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
            if (!string.IsNullOrEmpty(uri.UserInfo))
            {
                // Percent escapes are decoded, then the text is split at the first colon only. For
                // example, "cam:a:b" gives user "cam" and password "a:b"; with no colon the
                // password is empty.
                string[] user = Uri.UnescapeDataString(uri.UserInfo).Split(new[] { ':' }, 2);
                req.Credentials = new NetworkCredential(user[0], user.Length > 1 ? user[1] : "");
            }
            // Set before the thread starts, or the reader's check request == req would fail and it
            // would exit at once.
            request = req;
            streamActive = true;
            Thread reader = new Thread(() => ReadStream(req)) { IsBackground = true };
            reader.Start();
        }

        public void StopStream()
        {
            // Clears the flag, then detaches and aborts the request. The abort makes a blocked
            // GetResponse or Read throw, and ReadStream absorbs that error.
            streamActive = false;
            HttpWebRequest req = request;
            request = null;
            if (req != null)
            {
                try { req.Abort(); } catch { }
            }
        }

        private void ReadStream(HttpWebRequest req)
        {
            try
            {
                using (WebResponse response = req.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    // Holds bytes not yet used by a frame, kept across reads so that a marker or
                    // frame split between two chunks is still found.
                    byte[] buffer = new byte[0];
                    byte[] chunk = new byte[ChunkSize];
                    while (streamActive && request == req)
                    {
                        int read = stream.Read(chunk, 0, chunk.Length);
                        // A read of zero bytes means the server closed the stream, and the thread
                        // ends.
                        if (read <= 0) { break; }
                        byte[] joined = new byte[buffer.Length + read];
                        Buffer.BlockCopy(buffer, 0, joined, 0, buffer.Length);
                        Buffer.BlockCopy(chunk, 0, joined, buffer.Length, read);
                        buffer = joined;

                        int start;
                        while ((start = buffer.Find(JpegHeader)) >= 0)
                        {
                            // Bytes before the header are discarded.
                            byte[] rest = new byte[buffer.Length - start];
                            Buffer.BlockCopy(buffer, start, rest, 0, rest.Length);
                            // For example, a footer at index 10 of rest gives a 12-byte frame, and
                            // rest.Length - 12 bytes stay in buffer for the next search.
                            int end = rest.Find(JpegFooter);
                            // The frame is incomplete, so it is kept from its header onward until
                            // more data arrives.
                            if (end < 0)
                            {
                                buffer = rest;
                                break;
                            }
                            byte[] frame = new byte[end + JpegFooter.Length];
                            Buffer.BlockCopy(rest, 0, frame, 0, frame.Length);
                            buffer = new byte[rest.Length - frame.Length];
                            Buffer.BlockCopy(rest, frame.Length, buffer, 0, buffer.Length);
                            OnFrameReady(frame);
                            // Checked after every frame, so a stop or a new ParseStream takes
                            // effect without draining the rest of the buffer.
                            if (!streamActive || request != req) { return; }
                        }
                    }
                }
            }
            catch (WebException) { }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        private void OnFrameReady(byte[] frame)
        {
            // A local copy, so a handler removed on another thread between the check and the call
            // cannot leave a null to invoke.
            EventHandler<FrameReadyEventArgs> handler = FrameReady;
            if (handler == null) { return; }
            Bitmap bitmap;
            try
            {
                // a 32-bit copy: Mono paints a 24-bit picture drawn at its own size black
                using (Bitmap decoded = new Bitmap(new MemoryStream(frame))) { bitmap = new Bitmap(decoded); }
            }
            catch (ArgumentException)
            {
                // Bytes that cannot be decoded as an image are dropped without raising the event.
                return;
            }
            // Each event carries a new Bitmap; the decoder keeps no reference to it afterwards.
            FrameReadyEventArgs e = new FrameReadyEventArgs { FrameBuffer = frame, Bitmap = bitmap };
            // Post does not wait, so reading continues and handlers may still run after
            // StopStream.
            if (context != null) { context.Post(_ => handler(this, e), null); }
            else { handler(this, e); }
        }
    }

    public class FrameReadyEventArgs : EventArgs
    {
        public byte[] FrameBuffer;
        public Bitmap Bitmap;
    }

    public sealed class ErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
        public int ErrorCode { get; set; }
    }
}
