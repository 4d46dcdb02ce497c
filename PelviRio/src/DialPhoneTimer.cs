using System.Timers;

namespace PelviRio
{
    /// <summary>
    /// Timer that carries the call to dial when it fires: number, whether the call was forwarded
    /// and the name of the entry it was forwarded from.
    /// </summary>
    class DialPhoneTimer : Timer
    {
        public string number = "";
        public bool forwardedCall = false;
        public string callForwardingName = "";
    }
}
