using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using CANtoRS232.Common;
using CANtoRS232.Common.COMSerial;
using Xunit;

namespace CANtoRS232.Tests
{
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
            for (int i = 0; i < 100 && !(File.Exists(_portA) && File.Exists(_portB)); i++)
                Thread.Sleep(50);
            _other = new SerialPort(_portB, 115200);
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
            for (int read = 0; read < frame.Length;)
                read += _other.Read(frame, read, frame.Length - read);
            Assert.Equal(new byte[] { 0xF0, 0x84, 0x07, 0x23, 0x01, 0x00, 0x00, 0x11, 0x22, 0x33, 0x00, 0x00, 0x00, 0x00, 0x00, 0x15, 0xE0 }, frame);
        }
    }
}
