// Stand-in for the VideoCap ActiveX control (a video-capture camera control; no COM here).
// A plain WinForms Control with the members the station calls. No capture device is attached,
// so the device and format lists are empty, Start fails and no snapshot is taken.
using System.ComponentModel;
using System.Windows.Forms;

namespace VIDEOCAPLib
{
    public interface IDevices
    {
        short Count { get; }
        short FindDevice(string name);
    }

    public interface IVideoFormats
    {
        short Count { get; }
        short FindVideoFormat(string format);
    }
}

namespace AxVIDEOCAPLib
{
    using VIDEOCAPLib;

    public class AxVideoCap : Control, ISupportInitialize
    {
        // The lists of what is attached: nothing.
        private class NameList : IDevices, IVideoFormats
        {
            private readonly string[] names = new string[0];
            public short Count { get { return (short)names.Length; } }
            public short FindDevice(string name) { return (short)System.Array.IndexOf(names, name); }
            public short FindVideoFormat(string format) { return (short)System.Array.IndexOf(names, format); }
        }

        private readonly NameList devices = new NameList();
        private readonly NameList formats = new NameList();

        public string LicenseKey { get; set; }
        public object Devices { get { return devices; } }
        public object VideoFormats { get { return formats; } }
        public short Device { get; set; } = -1;
        public short VideoFormat { get; set; } = -1;
        public bool ShowDateTime { get; set; }
        public AxHost.State OcxState { get; set; }

        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>Starts the preview of the chosen device: -1 when there is none.</summary>
        public int Start()
        {
            return Device >= 0 && Device < devices.Count ? 0 : -1;
        }

        public void Stop() { }

        /// <summary>Saves the current frame as a JPEG: false, as no device delivers frames.</summary>
        public bool SnapShotJPEG(string fileName, short quality)
        {
            return false;
        }

        public void ResizeControl(short width, short height)
        {
            Size = new System.Drawing.Size(width, height);
        }
    }
}
