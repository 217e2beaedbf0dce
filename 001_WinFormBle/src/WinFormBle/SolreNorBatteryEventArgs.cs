/*
 * Carries a gauge packet's first payload byte, 0 to 255, as the battery value.
 */
using System;

namespace WinFormBle
{
    public class SolreNorBatteryEventArgs : EventArgs
    {
        public int Battery { set; get; }

        public SolreNorBatteryEventArgs(int battery)
        {
            this.Battery = battery;
        }
    }
}
