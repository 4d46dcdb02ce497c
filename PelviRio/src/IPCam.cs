namespace PelviRio
{
    /// <summary>
    /// A resident's IP camera: its label and its image or stream URL.
    /// </summary>
    class IPCam
    {
        public IPCam(string name, string url)
        {
            this.name = name;
            this.url = url;
        }

        public string name { get; set; }
        public string url { get; set; }
    }
}
