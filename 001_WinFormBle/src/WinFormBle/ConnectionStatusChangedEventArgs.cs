/*
 * Carries the new connected flag that SolreNorDevice reports through its ConnectionStatusChanged
 * event.
 */
using System;

namespace WinFormBle
{
    public class ConnectionStatusChangedEventArgs : EventArgs
    {
        public bool IsConnected { set; get; }

        public ConnectionStatusChangedEventArgs(bool isConnected)
        {
            this.IsConnected = isConnected;
        }
    }
}
