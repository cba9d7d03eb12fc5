/*
 * Rotates bits in 64-bit values, single bytes and byte arrays, and XORs byte arrays with a
 * repeating key. The array rotations copy the input and then rotate each byte on its own with the
 * byte overloads. The XOR methods cycle through the second array when it is shorter than the
 * first.
 */
namespace Evvovio.License
{
    internal static class BitOperations
    {
        public static ulong RotateLeft(ulong value, int shift)
        {
            shift %= 64;

            return (value << shift) | (value >> (64 - shift));
        }

        public static ulong RotateRight(ulong value, int shift)
        {
            shift %= 64;

            return (value >> shift) | (value << (64 - shift));
        }

        /// <summary>
        /// The shift is taken mod 8 and the byte is widened to int. For example, 0x81 rotated left
        /// by 1 gives (0x102 cast to byte) 0x02 OR (0x81 &gt;&gt; 7) 0x01, which is 0x03.
        /// </summary>
        public static byte RotateLeft(byte value, int shift)
        {
            shift %= 8;

            return (byte)((byte)((byte)(value << shift) & 255) | (byte)(value >> (8 - shift)));
        }

        public static byte RotateRight(byte value, int shift)
        {
            shift %= 8;

            return (byte)((byte)(value >> shift) | (byte)((byte)(value << (8 - shift)) & 255));
        }


        /// <summary>
        /// Every byte is rotated by the same amount on its own, so bits never move between bytes,
        /// and the input array is left unchanged.
        /// </summary>
        public static byte[] RotateLeft(this byte[] array, int shift)
        {
            var result = new byte[array.Length];
            Buffer.BlockCopy(array, 0, result, 0, array.Length);

            for (var i = 0; i < array.Length; i++)
            {
                result[i] = RotateLeft(result[i], shift);
            }

            return result;
        }

        public static byte[] RotateRight(this byte[] array, int shift)
        {
            var result = new byte[array.Length];
            Buffer.BlockCopy(array, 0, result, 0, array.Length);

            for (var i = 0; i < array.Length; i++)
            {
                result[i] = RotateRight(result[i], shift);
            }

            return result;
        }


        /// <summary>
        /// Changes first in place and repeats second by index modulo its length. For example, a
        /// 5-byte first with a 2-byte second uses second[0], [1], [0], [1], [0]. An empty second
        /// throws DivideByZeroException.
        /// </summary>
        public static void XorInplace(this byte[] first, byte[] second)
        {
            for (var i = 0; i < first.Length; i++)
            {
                first[i] ^= second[i % second.Length];
            }
        }

        /// <summary>
        /// Uses the same cycling as XorInplace but returns a new array as long as first.
        /// </summary>
        public static byte[] Xor(byte[] first, byte[] second)
        {
            var result = new byte[first.Length];
            for (var i = 0; i < first.Length; i++)
            {
                result[i] = (byte)(first[i] ^ second[i % second.Length]);
            }

            return result;
        }

    }
}
