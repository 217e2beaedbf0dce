/*
 * Hands an ECG packet to SolreNorDataChanged handlers, which read its samples themselves.
 */
using System;
using SolreNor;

namespace WinFormBle
{
    public class SolreNorDataEventArgs : EventArgs
    {
        public SolreNorPacket Packet { set; get; }

        public SolreNorDataEventArgs(SolreNorPacket packet)
        {
            this.Packet = packet;
        }
    }
}
