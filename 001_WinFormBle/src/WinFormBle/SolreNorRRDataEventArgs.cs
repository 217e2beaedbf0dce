/*
 * Hands an RR packet to SolreNorRRDataChanged handlers; its payload bytes are not parsed here.
 */
using System;
using SolreNor;

namespace WinFormBle
{
    public class SolreNorRRDataEventArgs : EventArgs
    {
        public SolreNorPacket Packet { set; get; }

        public SolreNorRRDataEventArgs(SolreNorPacket packet)
        {
            this.Packet = packet;
        }
    }
}
