/*
 * Extends the MJPEG decoder with settable id, resId, action and data values and a logNextImage
 * flag; none of these changes how decoding works.
 */
namespace PelviRio
{
    class MjpegDecoder_Log : MjpegDecoder
    {
        public long id { get; set; }
        public long resId { get; set; }
        public string action { get; set; }
        public string data { get; set; }
        public bool logNextImage { get; set; }
    }
}
