/*
 * Adds plain settable id, resId, action, data, entryId and logNextImage properties to
 * MjpegDecoder, without added logic.
 */
using Chilkat;

namespace ValbeVio
{
    class MjpegDecoder_Log : MjpegDecoder
    {
        public long id { get; set; }
        public long resId { get; set; }
        public string action { get; set; }
        public string data { get; set; }
        public int entryId { get; set; }
        public bool logNextImage { get; set; }
    }
}
