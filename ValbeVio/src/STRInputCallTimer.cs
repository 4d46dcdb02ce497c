/*
 * Extends System.Timers.Timer with two address values, a numeric call type and a device type
 * string, all set by the constructor and changeable through matching properties.
 */
using System.Timers;

namespace ValbeVio
{
    class STRInputCallTimer : Timer
    {
        /// <summary>
        /// Sets only the carried values, so Interval, AutoReset and Enabled keep the Timer defaults
        /// and the caller must configure and start it.
        /// </summary>
        public STRInputCallTimer(long addr1, long addr2, long callType, string deviceType)
        {
            m_addr1 = addr1;
            m_addr2 = addr2;
            m_callType = callType;
            m_deviceType = deviceType;
        }

        private long m_addr1;
        public long addr1
        {
            get { return m_addr1; }
            set { m_addr1 = value; }
        }

        private long m_addr2;
        public long addr2
        {
            get { return m_addr2; }
            set { m_addr2 = value; }
        }

        private long m_callType;
        public long callType
        {
            get { return m_callType; }
            set { m_callType = value; }
        }

        private string m_deviceType;
        public string deviceType
        {
            get { return m_deviceType; }
            set { m_deviceType = value; }
        }
    }
}
