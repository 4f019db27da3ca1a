/*
 * Converts CANMessage objects to and from the fixed 17-byte frames a SerialPort carries: 0xF0,
 * 0x84, a length byte of 4 plus DLC, four ID bytes, eight data bytes, a checksum from
 * RS232Converter, and 0xE0. Open must be called before Send. Received bytes collect in a buffer
 * that is scanned for valid frames, and each one found is raised through MessageReceived on the
 * serial port's event thread.
 */
namespace CANtoRS232.Common.COMSerial
{
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;

    public class Port
    {
        private SerialPort _serialPort;
        /// <summary>
        /// Holds received bytes not yet consumed, since one frame may arrive split over several
        /// DataReceived calls.
        /// </summary>
        private List<byte> _buffer = new List<byte>();

        public event EventHandler<CANMessage> MessageReceived = null;

        public Port(string portName, int baudrate)
        {
            _serialPort = new SerialPort(portName, baudrate);
            _serialPort.DataReceived += SerialPort_DataReceived;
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
            // Data must hold at least DLC bytes, and the data slots past DLC stay zero.
            Array.Copy(message.Data, 0, frame, 7, message.DLC);
            frame[15] = RS232Converter.GetCheckSum(frame, 1, 15);
            frame[16] = 0xE0;

            _serialPort.Write(frame, 0, frame.Length);
        }

        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            lock (_buffer)
            {
                // Read may return fewer bytes than BytesToRead reported, so only the first length
                // bytes are kept.
                byte[] data = new byte[_serialPort.BytesToRead];
                int length = _serialPort.Read(data, 0, data.Length);
                _buffer.AddRange(data[..length]);

                while (_buffer.Count >= 17)
                {
                    byte[] frame = _buffer.GetRange(0, 17).ToArray();
                    if (frame[0] != 0xF0 || frame[16] != 0xE0 || frame[15] != RS232Converter.GetCheckSum(frame, 1, 15))
                    {
                        // On a bad start, end or checksum byte, drop one byte and retry, sliding
                        // along until a frame lines up.
                        _buffer.RemoveAt(0);
                        continue;
                    }
                    _buffer.RemoveRange(0, 17);

                    CANMessage message = new CANMessage();
                    message.PortName = PortName;
                    message.Dir = "Rx";
                    message.DLC = (uint)(frame[2] - 4);
                    message.ID = frame[3..7];
                    message.Data = frame[7..(7 + (int)message.DLC)];
                    message.IsExtended = RS232Converter.IsExtendedID(message.ID);

                    // Raised while the lock is held and off the UI thread, so handlers must
                    // marshal any UI work themselves.
                    if (MessageReceived != null)
                        MessageReceived(this, message);
                }
            }
        }
    }
}
