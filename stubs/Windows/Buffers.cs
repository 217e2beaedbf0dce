// Stand-in for the Windows Runtime's IBuffer and CryptographicBuffer: a buffer is a copy of a byte array.
namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
    }
}

namespace Windows.Security.Cryptography
{
    using Windows.Storage.Streams;

    public static class CryptographicBuffer
    {
        private class ByteBuffer : IBuffer
        {
            public byte[] Bytes;
        }

        public static IBuffer CreateFromByteArray(byte[] value)
        {
            return new ByteBuffer { Bytes = (byte[])value.Clone() };
        }

        public static void CopyToByteArray(IBuffer buffer, out byte[] value)
        {
            value = (byte[])((ByteBuffer)buffer).Bytes.Clone();
        }
    }
}
