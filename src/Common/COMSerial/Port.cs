namespace CANtoRS232.Common.COMSerial
{
    using System;
    using System.IO.Ports;

    public class Port
    {
        private SerialPort _serialPort;

        public Port(string portName, int baudrate)
        {
            _serialPort = new SerialPort(portName, baudrate);
        }

        public string PortName
        {
            get { return _serialPort.PortName; }
        }

        public void Open()
        {
            _serialPort.Open();
        }

        public void Send(CANMessage message)
        {
            byte[] frame = new byte[17];

            frame[0] = 0xF0;
            frame[1] = 0x84;
            frame[2] = (byte)(4 + message.DLC);
            message.ID.CopyTo(frame, 3);
            Array.Copy(message.Data, 0, frame, 7, message.DLC);
            frame[15] = RS232Converter.GetCheckSum(frame, 1, 15);
            frame[16] = 0xE0;

            _serialPort.Write(frame, 0, frame.Length);
        }
    }
}
