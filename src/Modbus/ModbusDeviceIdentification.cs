using System;

namespace Modbus
{
    /// <summary>
    /// Read device ID code of function 43 / MEI type 14.
    /// </summary>
    public enum DeviceId
    {
        SPECIFIC = 4
    }

    public enum ObjectId
    {
        SERIAL_NUMBER = 0x80
    }

    public struct ObjectResponseInfo
    {
        public byte MEI_type;
        public byte DeviceIdCode;
        public byte ConformityLevel;
        public byte MoreFollows;
        public byte NextObjectId;
        public byte NumberOfObjects;
    }

    public class ModbusObjectIdent
    {
        public ObjectId id_;
        public byte size_;
        /// <summary>
        /// size_ characters and a closing '\0'.
        /// </summary>
        public char[] string_;
    }

    public class ObjectList : System.Collections.Generic.List<ModbusObjectIdent>
    {
    }
}
