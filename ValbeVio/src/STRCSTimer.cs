/*
 * A System.Timers.Timer carrying an input number and a resId, both set at construction and read or
 * replaced through properties.
 */
namespace ValbeVio
{
    class STRCSTimer : System.Timers.Timer
    {
        long m_inputNum;
        long m_resId;

        /// <summary>
        /// Interval stays at the base Timer default until set.
        /// </summary>
        public STRCSTimer(long inputNum, long resId)
        {
            m_inputNum = inputNum;
            m_resId = resId;
        }

        public long inputNum
        {
            set { m_inputNum = value; }
            get { return m_inputNum; }
        }
        public long resId
        {
            set { m_resId = value; }
            get { return m_resId; }
        }
    }
}
