using System;

namespace SolreNor
{
    /// <summary>
    /// One notification of the sensor: byte 0 is its fp_id_t, the rest its payload.
    /// </summary>
    public class SolreNorPacket
    {
        private readonly byte[] data;

        public SolreNorPacket(byte[] notification)
        {
            Id = (fp_id_t)notification[0];
            data = new byte[notification.Length - 1];
            Array.Copy(notification, 1, data, 0, data.Length);
        }

        public fp_id_t Id { get; private set; }

        public byte[] GetData()
        {
            return data;
        }

        /// <summary>
        /// ECG sample i of an FP_ID_ECG_DATA payload: signed 16-bit little-endian.
        /// </summary>
        public float GetECGVal(int i)
        {
            return (short)(data[2 * i] | (data[2 * i + 1] << 8));
        }
    }
}
