/*
 * Carries one CAN frame between a Port and its listeners: port name, Dir, DLC, ID bytes and
 * payload.
 */
namespace CANtoRS232.Common.COMSerial
{
    public class CANMessage
    {
        public string PortName;
        public string Dir;
        public uint DLC;
        public byte[] ID;
        public bool IsExtended;
        public byte[] Data;
    }
}
