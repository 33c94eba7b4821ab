/*
 * Writes and reads XDR primitives byte by byte, so the output is big-endian whatever the
 * platform's byte order. LoadInt and LoadLong undo SaveInt and SaveLong exactly, and both string
 * methods pass through Padded, so writer and reader agree on the padding.
 */
using System;
using System.IO;
using System.Text;

namespace CaldaNix.Internal.XDR.Translator
{
    /// <summary>
    /// XDR fields, big-endian: int 4 bytes, long 8 bytes, string a 4-byte byte count, then the
    /// bytes, padded with zeros to a multiple of 4. A null string is written as empty.
    /// </summary>
    public static class Serializer
    {
        public static int GetIntLength(int value)
        {
            return 4;
        }

        public static int GetLongLength(long value)
        {
            return 8;
        }

        public static int GetStringLength(string value, string encoding)
        {
            // This matches what SaveString writes: "abcde" gives 4 + 8 = 12 bytes.
            int count = value == null ? 0 : Encoding.GetEncoding(encoding).GetByteCount(value);
            return 4 + Padded(count);
        }

        public static void SaveInt(BinaryWriter stream, int value)
        {
            stream.Write(new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }

        public static void SaveLong(BinaryWriter stream, long value)
        {
            // The high half is written first, so 0x0000000100000002 becomes 00 00 00 01 00 00 00
            // 02.
            SaveInt(stream, (int)(value >> 32));
            SaveInt(stream, (int)value);
        }

        public static void SaveString(BinaryWriter stream, string value, string encoding)
        {
            byte[] bytes = value == null ? new byte[0] : Encoding.GetEncoding(encoding).GetBytes(value);
            SaveInt(stream, bytes.Length);
            stream.Write(bytes);
            stream.Write(new byte[Padded(bytes.Length) - bytes.Length]);
        }

        public static int LoadInt(BinaryReader stream)
        {
            byte[] b = ReadExactly(stream, 4);
            // The result is signed: the bytes FF FF FF FE give -2.
            return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
        }

        public static long LoadLong(BinaryReader stream)
        {
            long high = LoadInt(stream);
            // The low half is widened through uint so its top bit doesn't sign-extend into the
            // high half. Without that step, a low word of 0x80000000 would set all 32 upper bits.
            long low = (uint)LoadInt(stream);
            return (high << 32) | low;
        }

        public static string LoadString(BinaryReader stream, string encoding)
        {
            int count = LoadInt(stream);
            // This reads the padding too, so the next field starts on a 4-byte boundary, but it
            // decodes only count bytes.
            byte[] bytes = ReadExactly(stream, Padded(count));
            return Encoding.GetEncoding(encoding).GetString(bytes, 0, count);
        }

        private static int Padded(int count)
        {
            // Rounds up to a multiple of 4: 0 stays 0, 5 becomes 8 and 8 stays 8.
            return (count + 3) & ~3;
        }

        private static byte[] ReadExactly(BinaryReader stream, int count)
        {
            byte[] bytes = stream.ReadBytes(count);
            if (bytes.Length != count)
            {
                throw new XDRException("Serializer - Unexpected end of message");
            }
            return bytes;
        }
    }
}
