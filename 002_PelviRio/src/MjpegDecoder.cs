namespace PelviRio
{
    using System;
    using System.Drawing;
    using System.IO;

    /// <summary>
    /// Carries one frame both as its byte buffer and as a Bitmap.
    /// </summary>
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
