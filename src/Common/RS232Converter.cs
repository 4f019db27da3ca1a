/*
 * Builds and recognizes fixed 17-byte command frames for reading or changing two kinds of rate,
 * and converts between hex ID strings, byte arrays and integers. Each frame starts from a private
 * base template. The Get...CMD methods fill the two value bytes at indices 13 and 14, then write a
 * checksum of indices 1 to 14 into index 15. The Is...CMD checks compare selected bytes of a
 * received buffer against the same templates. Several methods assume the input is long enough and
 * throw when it is not.
 */
namespace CANtoRS232.Common
{
    using System;

    public static class RS232Converter
    {
        /// <summary>
        /// Reads the first four bytes of id as a little-endian unsigned integer and returns true
        /// when the value exceeds 0x7FF, the largest 11-bit value. id needs at least four bytes or
        /// ToUInt32 throws. The method works on a copy, so the caller's array is never reversed.
        /// </summary>
        public static bool IsExtendedID(byte[] id)
        {
            byte[] data = new byte[id.Length];
            id.CopyTo(data, 0);
            // For a four-byte id, reversing the copy makes ToUInt32 read the same value on
            // big-endian machines as on little-endian ones.
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(data);
            }

            uint intid = BitConverter.ToUInt32(data, 0);
            if (intid > 0x7FFu)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool IsExtendedID(string id)
        {
            return false;
        }

        public static bool Is232Data(byte[] data)
        {
            // The non-short-circuit | always runs both checks, so data needs at least five bytes
            // even when the baud rate check alone would match.
            return RS232Converter.IsBitrateCMD(data) | RS232Converter.IsBaudrateCMD(data);
        }

        public static bool IsBitrateCMD(byte[] data)
        {
            bool success = true;

            byte[] basedata = GetBaseBitRateCMD();
            // The +7 offset aligns data[1..4] with template bytes 8 to 11, so data[0] and the
            // template's first eight bytes are never compared.
            for (int i = 1; i < 5; i++)
            {
                success = (data[i] == basedata[i + 7]);

                if (!success)
                {
                    return success;
                }
            }

            return success;
        }

        public static bool IsBaudrateCMD(byte[] data)
        {
            bool success = true;

            byte[] basedata = GetBaseBaudRateCMD();
            // Uses the same alignment as the bit rate check but over three bytes: data[1..3]
            // against template bytes 8 to 10.
            for (int i = 1; i < 4; i++)
            {
                success = (data[i] == basedata[i + 7]);

                if (!success)
                {
                    return success;
                }
            }

            return success;
        }

        /// <summary>
        /// Parses a hex ID of up to eight significant digits into four bytes, least significant
        /// first. For example, "123" pads to "00000123", splits into "00","00","01","23", is
        /// reversed, and yields 0x23,0x01,0x00,0x00. Leading zeros are trimmed before the length
        /// check, so "000012345678" still fits. More than eight significant digits clamp to
        /// "FFFFFFFF". Non-hex characters make Convert.ToByte throw.
        /// </summary>
        public static byte[] GetIDToByte(string id)
        {
            byte[] result = new byte[4];

            char[] charID = id.TrimStart('0').ToCharArray();
            if (charID.Length > 8) charID = "FFFFFFFF".ToCharArray();
            char[] resultID = new char[8] { '0', '0', '0', '0', '0', '0', '0', '0' };
            System.Array.Copy(charID, 0, resultID, resultID.Length - charID.Length, charID.Length);
            string newID = new string(resultID);

            string[] strID = new string[4];
            for (int i = 0; i < strID.Length; i++)
            {
                strID[i] = newID.Substring(i * 2, 2);
            }

            System.Array.Reverse(strID);

            for (int i = 0; i < strID.Length; i++)
            {
                result[i] = System.Convert.ToByte(strID[i], 16);
            }

            return result;
        }

        /// <summary>
        /// Adds the bytes from start up to, but not including, end and keeps only the low eight
        /// bits. For example, 0xFF plus 0x02 is 0x101, which is returned as 0x01.
        /// </summary>
        public static byte GetCheckSum(byte[] array, int start, int end)
        {
            int sum = 0;
            for (int i = start; i < end; i++)
            {
                sum += array[i];
            }

            return (byte)sum;
        }

        private static byte[] GetBaseBitRateCMD()
        {
            // Indices 13 to 15 are left zero here, so callers must fill the value bytes and the
            // checksum. The read commands keep 13 and 14 at zero.
            byte[] bitrateCMD = new byte[17];

            bitrateCMD[0] = 0xF0;
            bitrateCMD[1] = 0x84;
            bitrateCMD[2] = 12;
            bitrateCMD[3] = 0xFF;
            bitrateCMD[4] = 0x07;
            bitrateCMD[5] = 0x00;
            bitrateCMD[6] = 0x00;
            bitrateCMD[7] = 0x23;
            bitrateCMD[8] = 0x53;
            bitrateCMD[9] = 0x50;
            bitrateCMD[10] = 0x45; // speed
            bitrateCMD[11] = 0x45;
            bitrateCMD[12] = 0x44;

            bitrateCMD[16] = 0xE0;

            return bitrateCMD;
        }

        public static byte[] GetReadBitRateCMD()
        {
            byte[] bitrateCMD = GetBaseBitRateCMD();

            // The checksum covers indices 1 to 14, so the first byte and the trailing byte at
            // index 16 are excluded.
            bitrateCMD[15] = GetCheckSum(bitrateCMD, 1, 15);

            return bitrateCMD;
        }

        public static byte[] GetChangeBitRateCMD(int bitrate)
        {
            byte[] bitrateCMD = GetBaseBitRateCMD();

            // BitConverter uses machine byte order. On little-endian machines rate[0] is the low
            // byte, so 500 becomes 0xF4 then 0x01. Only the low 16 bits are kept.
            byte[] rate = System.BitConverter.GetBytes(bitrate);
            bitrateCMD[13] = rate[0];
            bitrateCMD[14] = rate[1];

            bitrateCMD[15] = GetCheckSum(bitrateCMD, 1, 15);

            return bitrateCMD;
        }

        private static byte[] GetBaseBaudRateCMD()
        {
            byte[] baudrateCMD = new byte[17];

            baudrateCMD[0] = 0xF0;
            baudrateCMD[1] = 0x84;
            baudrateCMD[2] = 12;
            baudrateCMD[3] = 0xFF;
            baudrateCMD[4] = 0x07;
            baudrateCMD[5] = 0x00;
            baudrateCMD[6] = 0x00;
            baudrateCMD[7] = 0x23;
            baudrateCMD[8] = 0x42;
            baudrateCMD[9] = 0x41;
            baudrateCMD[10] = 0x55;
            baudrateCMD[11] = 0x44;

            baudrateCMD[16] = 0xE0;

            return baudrateCMD;
        }

        public static byte[] GetReadBaudRateCMD()
        {
            byte[] baudrateCMD = GetBaseBaudRateCMD();

            baudrateCMD[15] = GetCheckSum(baudrateCMD, 1, 15);

            return baudrateCMD;
        }

        public static byte[] GetChangeBaudRateCMD(int baudrate)
        {
            byte[] baudrateCMD = GetBaseBaudRateCMD();

            // The rate is sent in hundreds using truncating division. For example, 115200 becomes
            // 1152 and is stored as 0x80, 0x04 on little-endian machines, while 9650 becomes 96.
            byte[] rate = System.BitConverter.GetBytes(baudrate / 100);
            baudrateCMD[13] = rate[0];
            baudrateCMD[14] = rate[1];

            baudrateCMD[15] = GetCheckSum(baudrateCMD, 1, 15);

            return baudrateCMD;
        }

        public static long ToInt64(byte[] putByte)
        {
            return RS232Converter.ToInt64(putByte, 0, putByte.Length);
        }

        /// <summary>
        /// Copies at most eight bytes from startIndex into a zeroed buffer and writes them into the
        /// long's memory in order. On little-endian machines the first byte is therefore least
        /// significant, and shorter input is zero-extended. For example, {0x01, 0x02} gives 0x0201,
        /// which is 513. A negative length copies nothing and returns 0.
        /// </summary>
        public static long ToInt64(byte[] putByte, int startIndex, int length)
        {
            long newVal = 0x0;

            int copyLength = 0;
            byte[] tempArray = new byte[8];
            if (length < tempArray.Length)
                copyLength = length;
            else if (length >= tempArray.Length)
                copyLength = tempArray.Length;

            for (int i = startIndex; i < startIndex + copyLength; ++i)
            {
                tempArray[i - startIndex] = putByte[i];
            }

            unsafe
            {
                byte* ptr = (byte*)&newVal;
                ptr[0] = tempArray[0];
                ptr[1] = tempArray[1];
                ptr[2] = tempArray[2];
                ptr[3] = tempArray[3];
                ptr[4] = tempArray[4];
                ptr[5] = tempArray[5];
                ptr[6] = tempArray[6];
                ptr[7] = tempArray[7];
            }

            return newVal;
        }

        /// <summary>
        /// Reads only the last two bytes. After the reverse, tempArray is [second-to-last, last, 0,
        /// 0], so on little-endian machines the result is second-to-last plus 256 times last. For
        /// example, {0x12, 0x34} gives 0x3412, which is 13330. Input with fewer than two bytes
        /// throws.
        /// </summary>
        public static uint ToUInt(byte[] putByte)
        {
            byte[] tempArray = new byte[4];
            tempArray[2] = putByte[putByte.Length - 1];
            tempArray[3] = putByte[putByte.Length - 2];

            Array.Reverse(tempArray);
            return BitConverter.ToUInt32(tempArray, 0);
        }
    }
}
