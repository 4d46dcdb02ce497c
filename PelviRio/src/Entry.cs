namespace PelviRio
{
    /// <summary>
    /// One row of Entries: the entry (zone) id, a smallint, and its name.
    /// </summary>
    class Entry
    {
        public short id { get; set; }
        public string name { get; set; } = "";
    }
}
