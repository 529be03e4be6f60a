/*
 * Reads and writes variable-length unsigned integers in which the high bits of the first byte
 * select a size of 1, 2, 5 or 9 bytes.
 */
namespace ColabClient
{
    public class MumbleNum
    {
        public ulong Value;

        /// <summary>
        /// Returns the number of bytes the value occupies and puts the value in seq. The 2-byte
        /// form takes 6 bits from the first byte and 8 from the second, so 81 05 gives 0x105, or
        /// 261. The 5- and 9-byte forms report their length with seq set to 0.
        /// </summary>
        public static int getValue(byte[] buf, int offset, out ulong seq)
        {
            byte b = buf[offset];
            if ((b & 0x80) == 0)
            {
                seq = b;
                return 1;
            }
            if ((b & 0x40) == 0)
            {
                b -= 0x80;
                seq = (ulong)(buf[offset + 1] + (b << 8));
                return 2;
            }
            else if ((b & 0xF0) == 0xF0)
            {
                seq = 0;
                return 5;
            }
            else
            {
                seq = 0;
                return 9;
            }
        }

        /// <summary>
        /// Values below 128 take one byte and values below 16384 take two, so 300 becomes 81 2C.
        /// Larger values yield a 5- or 9-byte header pattern with zeroed value bytes.
        /// </summary>
        public static byte[] getBytes(ulong Value, bool IncludeHeaderSpace)
        {
            if (Value < 0x80ul)
            {
                return new byte[] { (byte)Value };
            }
            else if (Value < 0x4000ul)
            {
                return new byte[] {
                    (byte)(0x80ul | ((Value & 0x3f00ul) >> 8)),
                    (byte)(Value & 0xfful)
                };
            }
            else if (Value < 0x100000000ul)
            {
                return new byte[] {
                    0xf0, 0, 0, 0, 0
                };
            }
            return new byte[] { 0xf4, 0, 0, 0, 0, 0, 0, 0, 0 };
        }
    }
}
