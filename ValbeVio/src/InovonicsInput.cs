/*
 * Holds settings for one input as plain auto-properties with no validation or defaults beyond the
 * language's. The settings fall into general, email, CS, pager and family-notification groups.
 * Beside it, a System.Timers.Timer subclass carries a device id and a call type, so a handler can
 * read them by casting the sender back to that type.
 */
using System.Timers;

namespace ValbeVio
{
    class InovonicsInput
    {
        public long deviceTypeId { get; set; }
        public bool disable { get; set; }
        public string displayAtEntries { get; set; }
        public int delaySeconds { get; set; }
        public string contactType { get; set; }
        public string logEvent { get; set; }
        public string descr { get; set; }

        /// <summary>
        /// The wait-second values are plain integers with no range check, so zero or negative
        /// values pass through unchanged.
        /// </summary>
        public bool sendToEmails { get; set; }
        public string email { get; set; }
        public bool emailWait { get; set; }
        public int emailWaitSec { get; set; }
        public bool emailAck { get; set; }
        public bool emailReset { get; set; }

        public bool sendToCS { get; set; }
        public bool csWait { get; set; }
        public int csWaitSec { get; set; }
        public bool csDaysTimes { get; set; }
        public int csDaysTimesWaitSec { get; set; }

        public bool sendToPagers { get; set; }
        public string capcode { get; set; }
        public bool pagerWait { get; set; }
        public int pagerWaitSec { get; set; }
        public bool pagerAck { get; set; }
        public bool pagerReset { get; set; }

        public bool notifyFamily { get; set; }
	}

    class InovonicsInputCallTimer : Timer
    {
        /// <summary>
        /// Stores only the two carried values, so Interval, AutoReset and Enabled keep the Timer
        /// defaults until the caller sets them and starts the timer.
        /// </summary>
        public InovonicsInputCallTimer(long deviceId, string callType)
        {
            m_deviceId = deviceId;
            m_callType = callType;
        }

        private long m_deviceId;
        public long deviceId
        {
            get { return m_deviceId; }
            set { m_deviceId = value; }
        }

        private string m_callType;
        public string callType
        {
            get { return m_callType; }
            set { m_callType = value; }
        }
    }
}
