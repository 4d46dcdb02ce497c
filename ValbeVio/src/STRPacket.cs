/*
 * Pairs a byte array with a mustWaitForOK flag. The one-argument constructor leaves the flag
 * false, and the array is stored by reference, not copied.
 */
using System.IO.Ports;

namespace ValbeVio
{
    class STRPacket
    {
        public STRPacket(byte[] bs) { m_bs = bs; }
        public STRPacket(byte[] bs, bool mustWaitForOK) { m_bs = bs; m_mustWaitForOK = mustWaitForOK; }

        private byte[] m_bs;
        public byte[] bs
        {
            get { return m_bs; }
            set { m_bs = value; }
        }

        private bool m_mustWaitForOK;
        public bool mustWaitForOK
        {
            get { return m_mustWaitForOK; }
            set { m_mustWaitForOK = value; }
        }
	}
}
