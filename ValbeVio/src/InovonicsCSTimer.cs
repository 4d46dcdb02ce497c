/*
 * A System.Timers.Timer that carries a device id, a call-type string and a resId value, all set by
 * the constructor and read or replaced through properties.
 */
namespace ValbeVio
{
    class InovonicsCSTimer : System.Timers.Timer
    {
        long m_deviceId;
        string m_callType;
        long m_resId;

        /// <summary>
        /// callType is stored as given, including null.
        /// </summary>
        public InovonicsCSTimer(long deviceId, string callType, long resId)
        {
            m_deviceId = deviceId;
            m_callType = callType;
            m_resId = resId;
        }

        public long deviceId
        {
            set { m_deviceId = value; }
            get { return m_deviceId; }
        }
        public string callType
        {
            set { m_callType = value; }
            get { return m_callType; }
        }
        public long resId
        {
            set { m_resId = value; }
            get { return m_resId; }
        }
    }
}
