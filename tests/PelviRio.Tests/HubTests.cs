/*
 * Checks that the hub's MJPEG decoder raises one FrameReady per JPEG part of a
 * multipart/x-mixed-replace response. The response comes from a background thread serving a
 * loopback listener. The test thread starts that server, subscribes to FrameReady and calls
 * ParseStream, then waits on a countdown of two before stopping both sides. TestImages encodes a
 * bitmap as JPEG bytes, disposing the bitmap, and reads screen pixels as ARGB integers.
 */
extern alias hub;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using MjpegDecoder = hub::PelviRio.MjpegDecoder;
using FrameReadyEventArgs = hub::PelviRio.FrameReadyEventArgs;

// The programs keep their settings in one registry and listen on fixed ports: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelviRio.Tests
{
    public class HubTests
    {
        [Fact]
        public void MjpegDecoderRaisesOneFrameReadyForEachJpegInTheStream()
        {
            // A blank 4x3 image. Every part announces this length in Content-Length, and each
            // FrameBuffer must have the same length.
            byte[] jpeg = TestImages.Jpeg(4, 3);
            // Port 0 lets the system choose a free loopback port, which is read back from
            // LocalEndpoint to build the stream's URL.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread server = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    // The request line is read and discarded, because the reply is the same
                    // whatever was asked.
                    new StreamReader(stream).ReadLine();
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    // Two parts, each made of a boundary line, its headers, the JPEG bytes and a
                    // closing CRLF before the next boundary.
                    for (int i = 0; i < 2; i++)
                    {
                        byte[] part = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
                        stream.Write(part, 0, part.Length);
                        stream.Write(jpeg, 0, jpeg.Length);
                        stream.Write(new byte[] { 13, 10 }, 0, 2);
                    }
                    // Holds the connection open for half a second so the decoder can take both
                    // parts before the socket closes.
                    Thread.Sleep(500);
                }
            }) { IsBackground = true };
            server.Start();

            MjpegDecoder decoder = new MjpegDecoder();
            int frames = 0;
            CountdownEvent two = new CountdownEvent(2);
            decoder.FrameReady += (s, e) =>
            {
                Assert.Equal(4, e.Bitmap.Width);
                Assert.Equal(jpeg.Length, e.FrameBuffer.Length);
                Interlocked.Increment(ref frames);
                // Signal throws when the count is already zero, so a third frame only adds to
                // frames here instead of throwing. Interlocked keeps that count exact if the
                // handler runs off the test thread.
                if (two.CurrentCount > 0) two.Signal();
            };
            decoder.ParseStream(new Uri("http://127.0.0.1:" + port + "/video.mjpg"));
            // Wait gives false after 10 seconds without two frames, which fails the test instead
            // of blocking it.
            Assert.True(two.Wait(10000));
            decoder.StopStream();
            listener.Stop();
            // Checked after StopStream, so a third frame raised before the stop would show up
            // here.
            Assert.Equal(2, frames);
        }
    }

    static class TestImages
    {
        public static byte[] Jpeg(int width, int height) => Jpeg(new System.Drawing.Bitmap(width, height));

        /// <summary>The image as a JPEG file's bytes; the image is disposed.</summary>
        public static byte[] Jpeg(System.Drawing.Bitmap image)
        {
            using (image)
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        /// <summary>The pixels (ARGB) on the screen in r, row by row.</summary>
        public static int[] OnScreen(System.Drawing.Rectangle r)
        {
            using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(r.Width, r.Height))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b)) g.CopyFromScreen(r.Location, System.Drawing.Point.Empty, b.Size);
                // Pixel p sits at column p % width and row p / width; with width 4, p = 5 is
                // column 1, row 1.
                return Enumerable.Range(0, r.Width * r.Height).Select(p => b.GetPixel(p % r.Width, p / r.Width).ToArgb()).ToArray();
            }
        }
    }
}
