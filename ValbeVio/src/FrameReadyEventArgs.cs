using System;
using System.Drawing;

namespace ValbeVio
{
    /// <summary>
    /// FrameReady event arguments
    /// </summary>
    public class FrameReadyEventArgs : EventArgs
    {
        /// <summary>
        /// buffer with frame content
        /// </summary>
        public byte[] FrameBuffer;

        /// <summary>
        /// bitmap of the frame
        /// </summary>
        public Bitmap Bitmap;
    }

    /// <summary>
    /// Error event arguments
    /// </summary>
    public sealed class ErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Text and numeric code describing the error; neither is checked here.
        /// </summary>
        public string Message { get; set; }
        public int ErrorCode { get; set; }
    }
}
