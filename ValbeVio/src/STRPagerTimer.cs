/*
 * Extends System.Timers.Timer with an input number, capcode, resId and message, set in the
 * constructor and exposed as read-write properties.
 */
using System.Timers;

namespace ValbeVio
{
    class STRPagerTimer : Timer
    {
        /// <summary>
        /// Stores the four values as given, including a null capcode or msg, while Interval,
        /// AutoReset and Enabled stay at the Timer defaults.
        /// </summary>
        public STRPagerTimer(long inputNum, string capcode, long resId, string msg)
        {
            m_inputNum = inputNum;
            m_capcode = capcode;
            m_resId = resId;
            m_msg = msg;
        }

        private long m_inputNum;
        public long inputNum
        {
            get { return m_inputNum; }
            set { m_inputNum = value; }
        }

        private string m_capcode;
        public string capcode
        {
            get { return m_capcode; }
            set { m_capcode = value; }
        }

        private long m_resId;
        public long resId
        {
            get { return m_resId; }
            set { m_resId = value; }
        }

        private string m_msg;
        public string msg
        {
            get { return m_msg; }
            set { m_msg = value; }
        }
    }
}
