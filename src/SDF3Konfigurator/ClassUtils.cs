/*
 * Computes the standard reflected CRC-32 (polynomial 0xEDB88320, initial and final XOR 0xFFFFFFFF)
 * bit by bit without a table; the length overload checksums only the first length bytes.
 */
namespace SDF3Konfigurator
{
    public static class ClassUtils
    {
        public static uint CalcCRC32(byte[] data)
        {
            return CalcCRC32(data, data.Length);
        }

        public static uint CalcCRC32(byte[] data, int length)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return crc ^ 0xFFFFFFFF;
        }
    }
}
