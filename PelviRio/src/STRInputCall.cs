using System;

namespace PelviRio
{
    /// <summary>
    /// One STR input call (hub INPU/INPP, or a row of STRInputCalls). The addresses are the
    /// station's hex strings; callType is the input number; contactType, logEvent and turnOnAudio
    /// come from the input's STRInputs row when the call is displayed.
    /// </summary>
    class STRInputCall
    {
        public long id { get; set; }
        public string strCallAddr1 { get; set; } = "";
        public string strCallAddr2 { get; set; } = "";
        public long resId { get; set; }
        public long callType { get; set; }
        public DateTime callTime { get; set; }
        public bool active { get; set; }
        public bool acknowledged { get; set; }
        public bool turnOnAudio { get; set; }
        public string contactType { get; set; } = "";
        public string logEvent { get; set; } = "";
    }
}
