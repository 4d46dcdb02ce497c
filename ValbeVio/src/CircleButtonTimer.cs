/*
 * A System.Timers.Timer carrying two long values, set at construction and read or replaced through
 * properties.
 */
namespace ValbeVio
{
    class CircleButtonTimer : System.Timers.Timer
    {
        long m_addr1;
        long m_addr2;

        /// <summary>
        /// Only stores the values; Interval and Enabled stay at the base Timer defaults.
        /// </summary>
        public CircleButtonTimer(long addr1, long addr2)
        {
            m_addr1 = addr1;
            m_addr2 = addr2;
        }

        public long addr1
        {
            set { m_addr1 = value; }
            get { return m_addr1; }
        }
        public long addr2
        {
            set { m_addr2 = value; }
            get { return m_addr2; }
        }
    }
}
