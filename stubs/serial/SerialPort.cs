// Stand-in for the part of the serial-port driver that Mono lacks: Mono 6.8's System.IO.Ports.SerialPort
// never raises DataReceived (nothing in its System.dll calls OnDataReceived). Declared in the hub's own
// namespace, this class is the SerialPort that the hub's `new SerialPort()` finds (the station, whose files also
// import System.IO.Ports, takes it by a global alias in its csproj): the framework's port plus a reader thread
// that raises DataReceived while bytes wait to be read, as .NET Framework does.
using System;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

namespace ValbeVio
{
    class SerialPort : System.IO.Ports.SerialPort
    {
        private int opens;

        public new event SerialDataReceivedEventHandler DataReceived;

        public SerialPort() { }
        public SerialPort(System.ComponentModel.IContainer container) : base(container) { }

        public new void Open()
        {
            base.Open();
            int open = Interlocked.Increment(ref opens);
            SerialDataReceivedEventArgs chars = (SerialDataReceivedEventArgs)Activator.CreateInstance(typeof(SerialDataReceivedEventArgs),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { SerialData.Chars }, null);
            new Thread(() =>
            {
                try
                {
                    while (open == opens && IsOpen)
                    {
                        Thread.Sleep(20);
                        if (open == opens && IsOpen && BytesToRead > 0 && DataReceived != null)
                            DataReceived(this, chars);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true, Name = "DataReceived " + PortName }.Start();
        }
    }
}
