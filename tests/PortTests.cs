using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using CANtoRS232.Common;
using CANtoRS232.Common.COMSerial;
using Xunit;

namespace CANtoRS232.Tests
{
    /// <summary>
    /// Each test gets a fresh socat pseudo-terminal pair, as xUnit builds the class per test.
    /// </summary>
    public sealed class PortTests : IDisposable
    {
        private readonly string _portA;
        private readonly string _portB;
        private readonly Process _socat;
        private readonly SerialPort _other;

        // A pseudo-terminal pair: Port opens one end, the test works the other.
        public PortTests()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            _portA = Path.Combine(dir, "a");
            _portB = Path.Combine(dir, "b");
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={_portA} pty,raw,echo=0,link={_portB}");
            // Waits up to 5 s (100 × 50 ms) for socat to create both links.
            for (int i = 0; i < 100 && !(File.Exists(_portA) && File.Exists(_portB)); i++)
                Thread.Sleep(50);
            _other = new SerialPort(_portB, 115200);
            // A lost frame fails with a timeout instead of hanging.
            _other.ReadTimeout = 5000;
            _other.Open();
        }

        public void Dispose()
        {
            _other.Close();
            _socat.Kill();
            _socat.WaitForExit();
        }

        [Fact]
        public void SendWritesOneConverterFrame()
        {
            Port port = new Port(_portA, 115200);
            port.Open();
            CANMessage message = new CANMessage();
            message.PortName = port.PortName;
            message.Dir = "Tx";
            message.DLC = 3;
            message.ID = RS232Converter.GetIDToByte("123");
            message.Data = new byte[] { 0x11, 0x22, 0x33 };

            port.Send(message);

            byte[] frame = new byte[17];
            // Read may return fewer bytes than asked, so loop until all 17 arrive.
            for (int read = 0; read < frame.Length;)
                read += _other.Read(frame, read, frame.Length - read);
            // Byte 2 is 4 + DLC 3; checksum 0x15 is the low byte of
            // 0x84+0x07+0x23+0x01+0x11+0x22+0x33 = 0x115.
            Assert.Equal(new byte[] { 0xF0, 0x84, 0x07, 0x23, 0x01, 0x00, 0x00, 0x11, 0x22, 0x33, 0x00, 0x00, 0x00, 0x00, 0x00, 0x15, 0xE0 }, frame);
        }

        [Fact]
        public void ReceiveFindsValidFramesAndDropsTheRest()
        {
            Port port = new Port(_portA, 115200);
            List<CANMessage> received = new List<CANMessage>();
            // The handler runs on the port's serial thread while this thread reads the count.
            port.MessageReceived += (sender, message) => { lock (received) received.Add(message); };
            port.Open();

            // The stray bytes force a byte-by-byte resync; badChecksum sums to 0xEB, not 0xEC, so
            // only first and second arrive.
            byte[] stray = { 0xE0, 0xF0, 0x00 };
            byte[] first = { 0xF0, 0x84, 0x06, 0x23, 0x01, 0x00, 0x00, 0xAA, 0xBB, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x13, 0xE0 };
            byte[] badChecksum = { 0xF0, 0x84, 0x08, 0x55, 0x00, 0x00, 0x00, 0x01, 0x02, 0x03, 0x04, 0x00, 0x00, 0x00, 0x00, 0xEC, 0xE0 };
            byte[] second = { 0xF0, 0x84, 0x0C, 0x01, 0x00, 0xFF, 0x18, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x0C, 0xE0 };
            foreach (byte[] bytes in new[] { stray, first, badChecksum, second })
                _other.Write(bytes, 0, bytes.Length);

            for (int i = 0; i < 100 && received.Count < 2; i++)
                Thread.Sleep(50);

            Assert.Equal(2, received.Count);
            Assert.All(received, message => Assert.Equal((_portA, "Rx"), (message.PortName, message.Dir)));
            Assert.Equal(new object[] { 2u, new byte[] { 0x23, 0x01, 0x00, 0x00 }, false, new byte[] { 0xAA, 0xBB } },
                new object[] { received[0].DLC, received[0].ID, received[0].IsExtended, received[0].Data });
            // 0x18FF0001 is above 0x7FF, hence extended; DLC 8 comes from 0x0C - 4.
            Assert.Equal(new object[] { 8u, new byte[] { 0x01, 0x00, 0xFF, 0x18 }, true, new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 } },
                new object[] { received[1].DLC, received[1].ID, received[1].IsExtended, received[1].Data });
        }
    }
}
