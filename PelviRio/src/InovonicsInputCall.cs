using System;

namespace PelviRio
{
    /// <summary>
    /// One Inovonics input call (hub IN2U/IN2P, or a row of InovonicsInputCalls). callType is
    /// "1" or "2" (inputs), "T" (tamper) or "B" (low battery); contactType, logEvent and
    /// turnOnAudio come from the device's InovonicsDeviceTypes row when the call is displayed.
    /// </summary>
    class InovonicsInputCall
    {
        public long id { get; set; }
        public long deviceId { get; set; }
        public string callType { get; set; } = "";
        public long resId { get; set; }
        public DateTime callTime { get; set; }
        public bool active { get; set; }
        public bool acknowledged { get; set; }
        public bool turnOnAudio { get; set; }
        public string contactType { get; set; } = "";
        public string logEvent { get; set; } = "";
    }
}
