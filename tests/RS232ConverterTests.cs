/*
 * Checks RS232Converter's framed converter commands, its recognition of converter replies and
 * their rate values, and its ID and byte helpers against fixed expected byte arrays. The command
 * frames share the 17-byte layout that Port.Send builds.
 */
using CANtoRS232.Common;
using Xunit;

namespace CANtoRS232.Tests
{
    public class RS232ConverterTests
    {
        [Fact]
        public void BitrateCommandsAreFramedWithChecksum()
        {
            // The read and change commands differ only in the two rate bytes and the checksum, and
            // 500 appears as F4 01, low byte first.
            Assert.Equal(new byte[] { 0xF0, 0x84, 0x0C, 0xFF, 0x07, 0x00, 0x00, 0x23, 0x53, 0x50, 0x45, 0x45, 0x44, 0x00, 0x00, 0x2A, 0xE0 },
                RS232Converter.GetReadBitRateCMD());
            Assert.Equal(new byte[] { 0xF0, 0x84, 0x0C, 0xFF, 0x07, 0x00, 0x00, 0x23, 0x53, 0x50, 0x45, 0x45, 0x44, 0xF4, 0x01, 0x1F, 0xE0 },
                RS232Converter.GetChangeBitRateCMD(500));
        }

        [Fact]
        public void BaudrateCommandsAreFramedWithChecksumInHundreds()
        {
            Assert.Equal(new byte[] { 0xF0, 0x84, 0x0C, 0xFF, 0x07, 0x00, 0x00, 0x23, 0x42, 0x41, 0x55, 0x44, 0x00, 0x00, 0x00, 0xD5, 0xE0 },
                RS232Converter.GetReadBaudRateCMD());
            // 115200 is sent in hundreds as 1152, which is the bytes 80 04.
            Assert.Equal(new byte[] { 0xF0, 0x84, 0x0C, 0xFF, 0x07, 0x00, 0x00, 0x23, 0x42, 0x41, 0x55, 0x44, 0x00, 0x80, 0x04, 0x59, 0xE0 },
                RS232Converter.GetChangeBaudRateCMD(115200));
        }

        [Fact]
        public void ConverterRepliesAreRecognisedAndTheirRateRead()
        {
            byte[] bitrate = { 0x23, 0x53, 0x50, 0x45, 0x45, 0x44, 0xF4, 0x01 };
            byte[] baudrate = { 0x23, 0x42, 0x41, 0x55, 0x44, 0x00, 0x80, 0x04 };
            byte[] payload = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

            // Bitrate and baudrate replies are told apart, and a plain payload is not taken as
            // converter data.
            Assert.True(RS232Converter.IsBitrateCMD(bitrate) && RS232Converter.Is232Data(bitrate));
            Assert.False(RS232Converter.IsBaudrateCMD(bitrate));
            Assert.True(RS232Converter.IsBaudrateCMD(baudrate) && RS232Converter.Is232Data(baudrate));
            Assert.False(RS232Converter.IsBitrateCMD(baudrate));
            Assert.False(RS232Converter.Is232Data(payload));
            Assert.Equal(500u, RS232Converter.ToUInt(bitrate));
            // ToUInt returns the baudrate in hundreds, 1152, not 115200.
            Assert.Equal(1152u, RS232Converter.ToUInt(baudrate));
        }

        [Fact]
        public void IDHelpers()
        {
            // IDs become four bytes, low byte first.
            Assert.Equal(new byte[] { 0xFF, 0x07, 0x00, 0x00 }, RS232Converter.GetIDToByte("7FF"));
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0x1F }, RS232Converter.GetIDToByte("1FFFFFFF"));
            // Leading zeros beyond eight digits are accepted, while a nine-digit value too large
            // for 32 bits yields all 0xFF.
            Assert.Equal(new byte[] { 0x01, 0x00, 0x00, 0x00 }, RS232Converter.GetIDToByte("000000001"));
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, RS232Converter.GetIDToByte("123456789"));
            Assert.False(RS232Converter.IsExtendedID(new byte[] { 0xFF, 0x07, 0x00, 0x00 }));
            // 0x7FF is the largest standard ID, and 0x800 counts as extended.
            Assert.True(RS232Converter.IsExtendedID(new byte[] { 0x00, 0x08, 0x00, 0x00 }));
            Assert.Equal(0x0201L, RS232Converter.ToInt64(new byte[] { 0x01, 0x02 }));
            // ToInt64 reads low byte first and ignores bytes past the eighth.
            Assert.Equal(0x0807060504030201L, RS232Converter.ToInt64(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }));
        }
    }
}
