/*
 * Holds one call record as plain get/set properties over private fields: call name and number,
 * call time, returned status, resId, display name, suite, building, location, two address strings,
 * forwardedCallLogId, voipCallId and strTT33Id. Nothing is validated or derived. Strings start
 * empty, numbers start at zero, and the time starts at DateTime.MinValue.
 */
namespace PelviRio
{
    using System;

    class QwikID
    {
        private int m_id = 0;
        private string m_callName = "";
        private string m_callNumber = "";
        /// <summary>
        /// default(DateTime) equals DateTime.MinValue, so an unset call time can be detected by
        /// comparing against it.
        /// </summary>
        private DateTime m_callTime = new DateTime();
        private string m_callReturned = "";
        private long m_resId = 0;
        private string m_displayName = "";
        private string m_suite = "";
        private string m_building = "";
        private string m_location = "";
        private string m_strCallAddr1 = "";
        private string m_strCallAddr2 = "";
        private long m_forwardedCallLogId = 0;
        private string m_voipCallId = "";

        /// <summary>
        /// Typed long despite its str prefix, like the matching property.
        /// </summary>
        private long m_strTT33Id = 0;

        /// <summary>
        /// Unlike resId, forwardedCallLogId and strTT33Id, this id is an int.
        /// </summary>
        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }
        public string callName
        {
            get { return m_callName; }
            set { m_callName = value; }
        }
        public string callNumber
        {
            get { return m_callNumber; }
            set { m_callNumber = value; }
        }
        public DateTime callTime
        {
            get { return m_callTime; }
            set { m_callTime = value; }
        }
        public string callReturned
        {
            get { return m_callReturned; }
            set { m_callReturned = value; }
        }
        public long resId
        {
            get { return m_resId; }
            set { m_resId = value; }
        }
        public string displayName
        {
            get { return m_displayName; }
            set { m_displayName = value; }
        }
        public string suite
        {
            get { return m_suite; }
            set { m_suite = value; }
        }
        public string building
        {
            get { return m_building; }
            set { m_building = value; }
        }
        public string location
        {
            get { return m_location; }
            set { m_location = value; }
        }
        public string strCallAddr1
        {
            get { return m_strCallAddr1; }
            set { m_strCallAddr1 = value; }
        }
        public string strCallAddr2
        {
            get { return m_strCallAddr2; }
            set { m_strCallAddr2 = value; }
        }
        public long forwardedCallLogId
        {
            get { return m_forwardedCallLogId; }
            set { m_forwardedCallLogId = value; }
        }
        public string voipCallId
        {
            get { return m_voipCallId; }
            set { m_voipCallId = value; }
        }

        public long strTT33Id
        {
            get { return m_strTT33Id; }
            set { m_strTT33Id = value; }
        }
    }
}
