namespace PelviRio
{
    static class Extensions
    {
        /// <summary>
        /// Returns the first index where search occurs in buff, or -1. For example, buff
        /// {5,2,3,2,3} with search {2,3} gives 1. search must not be empty: when buff has bytes,
        /// search[0] is read and would throw.
        /// </summary>
        public static int Find(this byte[] buff, byte[] search)
        {
            // enumerate the bytes in our array
            //    ending at the first index where
            //    there won't be enough remaining buffer
            //    for our search pattern
            for (int start = 0; start <= buff.Length - search.Length && start < buff.Length; start++)
            {
                // first byte matching
                if (buff[start] == search[0])
                {
                    int next;
                    // start enumerating from here
                    for (next = 1; next < search.Length; next++) // start checking from the next byte in the search pattern
                    {
                        if (buff[start + next] != search[next]) break; // bail if we don't match
                    }
                    // at the end of the search pattern, must be a match!
                    if (next == search.Length) { return start; } // return the base index where our search pattern was found in the data
                }
            }
            // never found the array, return -1 as not found
            return -1;
        }
    }
}
