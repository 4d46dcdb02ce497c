namespace ValbeVio
{
    static class Extensions
    {
        /// <summary>
        /// Searches the input array for the byte sequence and returns index of its first byte
        /// or -1 if not found
        /// </summary>
        public static int Find(this byte[] buff, byte[] search)
        {
            // An empty pattern gives -1, not 0, so nothing matches an empty search.
            if (search.Length == 0)
            {
                return -1;
            }
            // Stops at the last start where the whole pattern still fits, so buff[c + d] stays in
            // range. For 10 bytes and a 3-byte pattern, c runs 0 to 7.
            for (int c = 0; c <= buff.Length - search.Length; c++)
            {
                if (buff[c] == search[0])
                {
                    int d = 1;
                    for (; d < search.Length; d++)
                    {
                        if (buff[c + d] != search[d])
                        {
                            // not a match, continue
                            break;
                        }
                    }
                    // d only reaches search.Length if no byte differed.
                    if (d == search.Length)
                    {
                        // found a match
                        return c;
                    }
                }
            }
            return -1;
        }
    }
}
