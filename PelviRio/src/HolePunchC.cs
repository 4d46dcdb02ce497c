using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Timers;

namespace PelviRio
{
    /// <summary>
    /// One video feed to the mobile app through a UDP hole. link is the app's public end point
    /// ("host:port") that the AM server passed on. Sending to it opens the hole in this side's
    /// NAT (one byte: Mono sends no empty datagram); each second a JPEG of the camera (cameraID 0:
    /// the entry camera) goes through it. Every datagram from the app marks activity; frmMain
    /// closes feeds idle for a minute.
    /// </summary>
    class HolePunchC
    {
        private const int MaxDatagram = 65507;

        public UdpClient client;
        public Timer hole;
        public DateTime activity = DateTime.Now;

        private readonly long cameraID;
        private readonly frmMain form;

        public HolePunchC(string link, long cameraID, frmMain form)
        {
            this.cameraID = cameraID;
            this.form = form;

            int sep = link.LastIndexOf(':');
            client = new UdpClient();
            client.Connect(link.Substring(0, sep), Convert.ToInt32(link.Substring(sep + 1)));
            client.Send(new byte[1], 1);
            client.BeginReceive(Received, null);

            hole = new Timer(1000);
            hole.Elapsed += SendFrame;
            hole.Enabled = true;
        }

        private void Received(IAsyncResult ar)
        {
            try
            {
                IPEndPoint from = null;
                client.EndReceive(ar, ref from);
                activity = DateTime.Now;
                client.BeginReceive(Received, null);
            }
            catch { }   // closed
        }

        private void SendFrame(object sender, ElapsedEventArgs e)
        {
            try
            {
                string file = form.TakePhoto(70, cameraID);
                if (file != "")
                {
                    byte[] jpeg = File.ReadAllBytes(file);
                    GlobalClass.KillFile(file);
                    if (jpeg.Length <= MaxDatagram)
                        client.Send(jpeg, jpeg.Length);
                }
                else
                {
                    client.Send(new byte[1], 1);   // keeps the hole open
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("HolePunchC Error - " + ex.Message);
            }
        }
    }
}
