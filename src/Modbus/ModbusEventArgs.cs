/*
 * Event argument types for Modbus transactions, each set once in its constructor and read straight
 * from its public fields by handlers. Most carry the transaction's TransactionInfo, whose reply_ a
 * handler compares with ServerReply.NORMAL_REPLY before it trusts the rest. The rest is what the
 * transaction brought back: registers, file records, identification objects or an exception text.
 */
using System;

namespace Modbus
{
    public class MultipleRegistersAccessEventArgs : EventArgs
    {
        public TransactionInfo Info_;
        public UInt32 regCount_;
        public UInt16[] registers_;

        public MultipleRegistersAccessEventArgs(TransactionInfo aInfo, UInt32 aAddress, UInt32 aCount, UInt16[] aRegisters)
        {
            Info_ = aInfo;
            regCount_ = aCount;
            registers_ = aRegisters;
        }
    }

    public class FileRecordAccessEventArgs : EventArgs
    {
        public TransactionInfo info_;
        public ModbusFileRecordList fileList_;

        public FileRecordAccessEventArgs(TransactionInfo aInfo, ModbusFileRecordList aFileList)
        {
            info_ = aInfo;
            fileList_ = aFileList;
        }
    }

    public class ReadDeviceIdentificationEventArgs : EventArgs
    {
        public TransactionInfo info_;
        public ObjectList objectList_;

        /// <summary>
        /// MainForm takes entry 0 of objectList_ as the oven's serial number, so a normal reply
        /// with an empty list still fails its license check.
        /// </summary>
        public ReadDeviceIdentificationEventArgs(TransactionInfo aInfo, ObjectList aObjectList, ObjectResponseInfo aResponseInfo)
        {
            info_ = aInfo;
            objectList_ = aObjectList;
        }
    }

    public class TranslateExceptionCodeEventArgs : EventArgs
    {
        /// <summary>
        /// MainForm shows this text on the status line after "Oven: ".
        /// </summary>
        public string text_;

        public TranslateExceptionCodeEventArgs(TransactionInfo aInfo, byte aExceptionCode, string aText)
        {
            text_ = aText;
        }
    }

    // These only type events that nothing raises.
    public class TransactionDoneEventArgs : EventArgs { }
    public class MultipleBitsAccessEventArgs : EventArgs { }
    public class DiagnosticsEventArgs : EventArgs { }

    /// <summary>
    /// The reply to a single write; of the events it types only onSingleRegisterWrite is raised.
    /// </summary>
    public class FakeEventArgs : EventArgs
    {
        public TransactionInfo info_;

        public FakeEventArgs(TransactionInfo aInfo)
        {
            info_ = aInfo;
        }
    }
}
