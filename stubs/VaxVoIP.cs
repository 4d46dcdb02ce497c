// Stand-in for the VaxVoIP SIP user agent ActiveX control (a SIP phone; no COM here).
// A plain WinForms Control with the members the station calls. Its licence check refuses every
// key, so InitializeEx fails with error 12 ("License Key is not valid") and every call after it
// fails with error 10 ("not online"), unless a test's own call to AcceptLicenceForTests lets it
// through. Online, it keeps each line's call (the number dialled or the call accepted) until the
// line is disconnected; it places no SIP traffic and has no sound devices.
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

#pragma warning disable CS0067 // the events the far end causes; nothing here raises them

namespace AxVAXSIPUSERAGENTOCXLib
{
    public class _DVaxSIPUserAgentOCXEvents_OnSuccessToConnectEvent { }
    public class _DVaxSIPUserAgentOCXEvents_OnDisconnectCallEvent { }
    public class _DVaxSIPUserAgentOCXEvents_OnProvisionalResponseEvent { public int statusCode; }
    public class _DVaxSIPUserAgentOCXEvents_OnServerFailureResponseEvent { public int lineNo; public string reasonPhrase; }
    public class _DVaxSIPUserAgentOCXEvents_OnGeneralFailureResponseEvent { public int lineNo; public string reasonPhrase; }
    public class _DVaxSIPUserAgentOCXEvents_OnRedirectionResponseEvent { public int lineNo; public string reasonPhrase; }
    public class _DVaxSIPUserAgentOCXEvents_OnRequestFailureResponseEvent { public int lineNo; public int statusCode; public string reasonPhrase; }
    public class _DVaxSIPUserAgentOCXEvents_OnFailToConnectEvent { public int lineNo; }
    public class _DVaxSIPUserAgentOCXEvents_OnDTMFDigitEvent { }
    public class _DVaxSIPUserAgentOCXEvents_OnIncomingCallEvent { public string callId; public string userName; }
    public class _DVaxSIPUserAgentOCXEvents_OnSessionLostEventEvent { }
    public class _DVaxSIPUserAgentOCXEvents_OnIncomingCallRingingStopEvent { public string callId; }

    public delegate void _DVaxSIPUserAgentOCXEvents_OnSuccessToConnectEventHandler(object sender, _DVaxSIPUserAgentOCXEvents_OnSuccessToConnectEvent e);
    public delegate void _DVaxSIPUserAgentOCXEvents_OnDisconnectCallEventHandler(object sender, _DVaxSIPUserAgentOCXEvents_OnDisconnectCallEvent e);
    public delegate void _DVaxSIPUserAgentOCXEvents_OnProvisionalResponseEventHandler(object sender, _DVaxSIPUserAgentOCXEvents_OnProvisionalResponseEvent e);
    public delegate void _DVaxSIPUserAgentOCXEvents_OnServerFailureResponseEventHandler(object sender, _DVaxSIPUserAgentOCXEvents_OnServerFailureResponseEvent e);
    public delegate void _DVaxSIPUserAgentOCXEvents_OnGeneralFailureResponseEventHandler(object sender, _DVaxSIPUserAgentOCXEvents_OnGeneralFailureResponseEvent e);
    public delegate void _DVaxSIPUserAgentOCXEvents_OnRedirectionResponseEventHandler(object sender, _DVaxSIPUserAgentOCXEvents_OnRedirectionResponseEvent e);
    public delegate void _DVaxSIPUserAgentOCXEvents_OnRequestFailureResponseEventHandler(object sender, _DVaxSIPUserAgentOCXEvents_OnRequestFailureResponseEvent e);
    public delegate void _DVaxSIPUserAgentOCXEvents_OnFailToConnectEventHandler(object sender, _DVaxSIPUserAgentOCXEvents_OnFailToConnectEvent e);
    public delegate void _DVaxSIPUserAgentOCXEvents_OnDTMFDigitEventHandler(object sender, _DVaxSIPUserAgentOCXEvents_OnDTMFDigitEvent e);
    public delegate void _DVaxSIPUserAgentOCXEvents_OnIncomingCallEventHandler(object sender, _DVaxSIPUserAgentOCXEvents_OnIncomingCallEvent e);
    public delegate void _DVaxSIPUserAgentOCXEvents_OnSessionLostEventEventHandler(object sender, _DVaxSIPUserAgentOCXEvents_OnSessionLostEventEvent e);
    public delegate void _DVaxSIPUserAgentOCXEvents_OnIncomingCallRingingStopEventHandler(object sender, _DVaxSIPUserAgentOCXEvents_OnIncomingCallRingingStopEvent e);

    public class AxVaxSIPUserAgentOCX : Control
    {
        private const int ErrNotOnline = 10;
        private const int ErrLicence = 12;
        private static bool licensed;
        private int lastError;
        private bool initialized;
        private string[] lines = new string[0];

        // Raised by a phone for what the far end does; nothing answers this one, so only a test raises them.
        public event _DVaxSIPUserAgentOCXEvents_OnSuccessToConnectEventHandler OnSuccessToConnect;
        public event _DVaxSIPUserAgentOCXEvents_OnDisconnectCallEventHandler OnDisconnectCall;
        public event _DVaxSIPUserAgentOCXEvents_OnProvisionalResponseEventHandler OnProvisionalResponse;
        public event _DVaxSIPUserAgentOCXEvents_OnServerFailureResponseEventHandler OnServerFailureResponse;
        public event _DVaxSIPUserAgentOCXEvents_OnGeneralFailureResponseEventHandler OnGeneralFailureResponse;
        public event _DVaxSIPUserAgentOCXEvents_OnRedirectionResponseEventHandler OnRedirectionResponse;
        public event _DVaxSIPUserAgentOCXEvents_OnRequestFailureResponseEventHandler OnRequestFailureResponse;
        public event _DVaxSIPUserAgentOCXEvents_OnFailToConnectEventHandler OnFailToConnect;
        public event _DVaxSIPUserAgentOCXEvents_OnDTMFDigitEventHandler OnDTMFDigit;
        public event _DVaxSIPUserAgentOCXEvents_OnIncomingCallEventHandler OnIncomingCall;
        public event _DVaxSIPUserAgentOCXEvents_OnSessionLostEventEventHandler OnSessionLostEvent;
        public event _DVaxSIPUserAgentOCXEvents_OnIncomingCallRingingStopEventHandler OnIncomingCallRingingStop;

        /// <summary>For tests only.</summary>
        public static void AcceptLicenceForTests(bool state = true) { licensed = state; }

        /// <summary>
        /// The key is ignored here, so only AcceptLicenceForTests decides whether InitializeEx
        /// succeeds, whereas the real control checks the key it is given.
        /// </summary>
        public void SetLicenceKey(string key) { }

        public int GetVaxObjectError() { return lastError; }

        /// <summary>This machine's first IPv4 address (loopback when it has none).</summary>
        public string GetMyIP()
        {
            try
            {
                foreach (IPAddress a in Dns.GetHostAddresses(Dns.GetHostName()))
                    if (a.AddressFamily == AddressFamily.InterNetwork) return a.ToString();
            }
            catch { }
            return "127.0.0.1";
        }

        public bool InitializeEx(bool bindToListenIP, string listenIP, int listenPort, string loginId, string loginPwd,
            string authPwd, string displayName, string domainRealm, string sipProxy, string outboundProxy,
            bool useSoundDevice, int totalLines)
        {
            initialized = licensed;
            lastError = licensed ? 0 : ErrLicence;
            lines = new string[licensed ? totalLines : 0];
            return licensed;
        }

        public void UnInitialize() { initialized = false; }

        private bool Online()
        {
            if (!initialized) lastError = ErrNotOnline;
            return initialized;
        }

        public bool OpenLine(int lineNo, bool bindToRTPRxIP, string rtpRxIP, int rtpRxPort) { return Online(); }
        public bool RegisterToProxy(int expire) { return Online(); }
        public bool DialCall(int lineNo, string callTo, int inputDeviceId, int outputDeviceId) { return Take(lineNo, callTo); }
        public bool Disconnect(int lineNo)
        {
            if (!Online() || !IsLineBusy(lineNo)) return false;
            lines[lineNo] = null;
            return true;
        }
        public bool AcceptCall(int lineNo, string callId, int inputDeviceId, int outputDeviceId) { return Take(lineNo, callId); }
        public bool RejectCall(string callId) { return Online(); }
        public bool IsLineBusy(int lineNo) { return lineNo < lines.Length && lines[lineNo] != null; }

        private bool Take(int lineNo, string call)
        {
            if (!Online() || IsLineBusy(lineNo)) return false;
            lines[lineNo] = call;
            return true;
        }
        public bool EnableAGC(int level) { return Online(); }
        public void DisableAGC() { }
        public bool EnableMicBoost() { return Online(); }
        public void DisableMicBoost() { }
        /// <summary>
        /// Gives false even after EnableMicBoost has succeeded, unlike the real control, which
        /// reports whether the boost is on.
        /// </summary>
        public bool IsMicBoostEnable() { return false; }
        public void EnableEchoNoiseCancellation() { }
        public void DisableEchoNoiseCancellation() { }
        public void DeselectAllVoiceCodec() { }
        public void SelectVoiceCodec(int codecNo) { }
        public void EnableKeepAlive(int seconds) { }
        public void MuteSpk(bool mute) { }
        public void MuteMic(bool mute) { }
        public void SetSpkVolume(int volume) { }
        public void SetMicVolume(int volume) { }
        public int GetAudioInDevTotal() { return 0; }
        public int GetAudioOutDevTotal() { return 0; }
        public string GetAudioInDevName(int deviceId) { return ""; }
        public string GetAudioOutDevName(int deviceId) { return ""; }
    }
}
