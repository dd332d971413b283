using System;

namespace Modbus
{
    public enum ModbusFunctions
    {
        READ_MULTIPLE_REGISTERS = 3,
        WRITE_SINGLE_REGISTER = 6,
        WRITE_MULTIPLE_REGISTERS = 16,
        READ_FILE_RECORD = 20,
        WRITE_FILE_RECORD = 21,
        READ_DEVICE_IDENTIFICATION = 43
    }

    public enum ServerReply
    {
        NONE,
        NORMAL_REPLY,
        UNMATCHED_REPLY,
        EXCEPTION_REPLY
    }

    /// <summary>
    /// Exception codes 0..8 of a reply are cast into it.
    /// </summary>
    public enum ServerException
    {
        UNKNOWN
    }

    public class TransactionInfo
    {
        public ServerReply reply_ = ServerReply.NONE;
        public ServerException serverException_;
        public byte exceptionCode_;
        public uint retries_;
        public uint Id_;
        public byte serverAddress_;
    }

    /// <summary>
    /// One request frame and its reply, as the connection thread sends and receives them.
    /// </summary>
    public class ModbusTransaction
    {
        private const int MODBUS_BUFFER_SIZE = 256;

        public byte[] txBuf_ = new byte[MODBUS_BUFFER_SIZE];
        public byte[] rxBuf_ = new byte[MODBUS_BUFFER_SIZE];
        public uint txCount_;
        public uint rxCount_;
        public TransactionInfo info_ = new TransactionInfo();
        public ModbusClient sender_;
    }

    /// <summary>
    /// Modbus RTU CRC of the first count bytes. The value holds the CRC with its two bytes
    /// swapped, so its high byte, written first, is the CRC's low byte, as Modbus RTU sends it.
    /// </summary>
    public class Crc16
    {
        private UInt16 value_;

        public Crc16(byte[] aData, uint aCount)
        {
            UInt16 crc = 0xFFFF;
            for (uint i = 0; i < aCount; i++)
            {
                crc ^= aData[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (UInt16)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
                }
            }
            value_ = (UInt16)((crc << 8) | (crc >> 8));
        }

        public static explicit operator UInt16(Crc16 aCrc)
        {
            return aCrc.value_;
        }
    }

    public class ModbusFileRecord
    {
        public UInt16 fileID;
        public UInt16 startReg;
        public UInt16[] regValues;
        private UInt16 regCount_;

        public ModbusFileRecord(UInt16 aFileID, UInt16 aStartReg, UInt16[] aRegValues, UInt16 aRegCount)
        {
            fileID = aFileID;
            startReg = aStartReg;
            regValues = aRegValues;
            regCount_ = aRegCount;
        }

        public UInt16 getRegCount()
        {
            return regCount_;
        }
    }

    public class ModbusFileRecordList : System.Collections.Generic.List<ModbusFileRecord>
    {
    }
}
