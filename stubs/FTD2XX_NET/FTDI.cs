// Stand-in for FTDI's D2XX driver wrapper (FTD2XX_NET) and the oven plugged into it.
// The one device exists when OVEN_STUB_FILE names an existing memory file; opening it
// loads that file into memory, and every Modbus RTU request frame written to it is
// answered at once from that memory (see "The stand-in oven's memory file" in DESIGN.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_DEVICE_NOT_FOUND = 2,
            FT_DEVICE_NOT_OPENED = 3
        }

        public enum FT_DATA_BITS
        {
            FT_BITS_8 = 8
        }

        public enum FT_STOP_BITS
        {
            FT_STOP_BITS_2 = 2
        }

        public enum FT_PARITY
        {
            FT_PARITY_NONE = 0
        }

        [Flags]
        public enum FT_PURGE
        {
            FT_PURGE_RX = 1,
            FT_PURGE_TX = 2
        }

        private const string FILE_VARIABLE = "OVEN_STUB_FILE";
        private const byte SLAVE_ADDRESS = 247;

        private readonly object lock_ = new object();
        private bool isOpen_;
        private EventWaitHandle event_;
        private List<byte> rxQueue_ = new List<byte>();
        private Dictionary<long, ushort> registers_ = new Dictionary<long, ushort>();
        private Dictionary<long, ushort> fileRecords_ = new Dictionary<long, ushort>(); // key: file << 16 + record
        private SortedDictionary<int, string> objects_ = new SortedDictionary<int, string>();

        public bool IsOpen
        {
            get
            {
                return isOpen_;
            }
        }

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            // The real wrapper counts attached FTDI devices. This stub reports one device only
            // while OVEN_STUB_FILE names an existing file, and none otherwise.
            devcount = memoryFile() != null ? 1u : 0u;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenByIndex(uint index)
        {
            string path = memoryFile();
            if (index != 0 || path == null)
            {
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            }
            lock (lock_)
            {
                loadMemory(path);
                rxQueue_.Clear();
                isOpen_ = true;
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            lock (lock_)
            {
                FT_STATUS aStatus = status();
                isOpen_ = false;
                rxQueue_.Clear();
                return aStatus;
            }
        }

        public FT_STATUS SetDataCharacteristics(FT_DATA_BITS dataBits, FT_STOP_BITS stopBits, FT_PARITY parity)
        {
            // These Set calls ignore their arguments and only report whether the device is open.
            // The real driver applies the line settings, baud rate, latency and timeouts to the
            // chip.
            return status();
        }

        public FT_STATUS SetBaudRate(uint baudRate)
        {
            return status();
        }

        public FT_STATUS SetLatency(byte latency)
        {
            return status();
        }

        public FT_STATUS SetTimeouts(uint readTimeout, uint writeTimeout)
        {
            return status();
        }

        public FT_STATUS SetEventNotification(uint eventMask, EventWaitHandle eventHandle)
        {
            // eventMask is ignored: the handle is set after every answered write. The real driver
            // signals only for the events named in the mask.
            event_ = eventHandle;
            return status();
        }

        // The queue is empty while the device is closed.
        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            lock (lock_)
            {
                // The real driver waits up to the read timeout for numBytesToRead bytes. This
                // returns at once with whatever is queued, which may be nothing.
                int count = Math.Min((int)numBytesToRead, rxQueue_.Count);
                rxQueue_.CopyTo(0, dataBuffer, 0, count);
                rxQueue_.RemoveRange(0, count);
                numBytesRead = (uint)count;
                return status();
            }
        }

        // Takes one whole request frame and queues the oven's reply at once.
        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            lock (lock_)
            {
                if (!isOpen_)
                {
                    return FT_STATUS.FT_DEVICE_NOT_OPENED;
                }
                numBytesWritten = (uint)numBytesToWrite;
                int length = numBytesToWrite - 2;
                if (length >= 2 && dataBuffer[0] == SLAVE_ADDRESS &&
                    crc16(dataBuffer, length) == (dataBuffer[length] | (dataBuffer[length + 1] << 8)))
                {
                    List<byte> reply = answer(dataBuffer, length);
                    ushort crc = crc16(reply.ToArray(), reply.Count);
                    reply.Add((byte)crc);
                    reply.Add((byte)(crc >> 8));
                    rxQueue_.AddRange(reply);
                    if (event_ != null)
                    {
                        event_.Set();
                    }
                }
                return FT_STATUS.FT_OK;
            }
        }

        public FT_STATUS GetRxBytesAvailable(ref uint rxQueue)
        {
            lock (lock_)
            {
                rxQueue = (uint)rxQueue_.Count;
                return status();
            }
        }

        public FT_STATUS GetTxBytesWaiting(ref uint txQueue)
        {
            // Always 0, since Write never leaves bytes waiting. The real call reports what is
            // still in the transmit buffer.
            txQueue = 0;
            return status();
        }

        public FT_STATUS Purge(FT_PURGE purgemask)
        {
            lock (lock_)
            {
                // The mask is ignored, so the receive queue is cleared even for FT_PURGE_TX alone.
                // The real driver purges only the buffers named.
                rxQueue_.Clear();
                return status();
            }
        }

        private FT_STATUS status()
        {
            return isOpen_ ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        private static string memoryFile()
        {
            string path = Environment.GetEnvironmentVariable(FILE_VARIABLE);
            return !string.IsNullOrEmpty(path) && File.Exists(path) ? path : null;
        }

        private void loadMemory(string aPath)
        {
            registers_.Clear();
            fileRecords_.Clear();
            objects_.Clear();
            foreach (string rawLine in File.ReadAllLines(aPath))
            {
                int hash = rawLine.IndexOf('#');
                string line = (hash >= 0 ? rawLine.Substring(0, hash) : rawLine).Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line[0] == 'I')
                {
                    string[] idParts = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                    objects_[parseNumber(idParts[1])] = idParts.Length > 2 ? idParts[2].Trim() : "";
                    continue;
                }
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                bool isFile = parts[0] == "F";
                if (!isFile && parts[0] != "R")
                {
                    continue;
                }
                Dictionary<long, ushort> memory = isFile ? fileRecords_ : registers_;
                long key = isFile ? ((long)parseNumber(parts[1]) << 16) + parseNumber(parts[2]) : parseNumber(parts[1]);
                for (int i = isFile ? 3 : 2; i < parts.Length; i++)
                {
                    memory[key++] = (ushort)parseNumber(parts[i]);
                }
            }
        }

        private static int parseNumber(string aText)
        {
            if (aText.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return int.Parse(aText.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return int.Parse(aText, CultureInfo.InvariantCulture);
        }

        // Builds the reply (without CRC) to the request in aFrame[0..aLength).
        private List<byte> answer(byte[] aFrame, int aLength)
        {
            byte function = aFrame[1];
            List<byte> reply = new List<byte> { aFrame[0], function };
            // A file record request's byte count covers the rest of the frame.
            if ((function == 20 || function == 21) && aFrame[2] != aLength - 3)
            {
                return exception(aFrame, 3);
            }
            switch (function)
            {
                case 3:
                {
                    int address = word(aFrame, 2);
                    int count = word(aFrame, 4);
                    reply.Add((byte)(count * 2));
                    for (int i = 0; i < count; i++)
                    {
                        addWord(reply, valueAt(registers_, address + i));
                    }
                    return reply;
                }
                case 6:
                    registers_[word(aFrame, 2)] = (ushort)word(aFrame, 4);
                    return aFrame.Take(aLength).ToList();
                case 16:
                {
                    int address = word(aFrame, 2);
                    int count = word(aFrame, 4);
                    for (int i = 0; i < count; i++)
                    {
                        registers_[address + i] = (ushort)word(aFrame, 7 + 2 * i);
                    }
                    reply.AddRange(new[] { aFrame[2], aFrame[3], aFrame[4], aFrame[5] });
                    return reply;
                }
                case 20:
                {
                    List<byte> data = new List<byte>();
                    for (int p = 3; p + 7 <= aLength; p += 7)
                    {
                        long key = fileKey(aFrame, p);
                        int count = word(aFrame, p + 5);
                        data.Add((byte)(1 + 2 * count));
                        data.Add(6);
                        for (int i = 0; i < count; i++)
                        {
                            addWord(data, valueAt(fileRecords_, key + i));
                        }
                    }
                    reply.Add((byte)data.Count);
                    reply.AddRange(data);
                    return reply;
                }
                case 21:
                {
                    int p = 3;
                    while (p + 7 <= aLength)
                    {
                        long key = fileKey(aFrame, p);
                        int count = word(aFrame, p + 5);
                        for (int i = 0; i < count; i++)
                        {
                            fileRecords_[key + i] = (ushort)word(aFrame, p + 7 + 2 * i);
                        }
                        p += 7 + 2 * count;
                    }
                    return aFrame.Take(aLength).ToList();
                }
                case 43:
                    return aFrame[2] == 14 ? identification(aFrame) : exception(aFrame, 1);
                default:
                    return exception(aFrame, 1);
            }
        }

        private List<byte> identification(byte[] aFrame)
        {
            byte readCode = aFrame[3];
            byte objectId = aFrame[4];
            List<int> ids = objects_.Keys.Where(id => readCode == 4 ? id == objectId : id >= objectId).ToList();
            if (ids.Count == 0)
            {
                return exception(aFrame, 2);
            }
            List<byte> reply = new List<byte> { aFrame[0], 43, 14, readCode, 0x83, 0, 0, (byte)ids.Count };
            foreach (int id in ids)
            {
                byte[] text = Encoding.ASCII.GetBytes(objects_[id]);
                reply.Add((byte)id);
                reply.Add((byte)text.Length);
                reply.AddRange(text);
            }
            return reply;
        }

        private static List<byte> exception(byte[] aFrame, byte aCode)
        {
            return new List<byte> { aFrame[0], (byte)(aFrame[1] | 0x80), aCode };
        }

        private static ushort valueAt(Dictionary<long, ushort> aMemory, long aKey)
        {
            ushort value;
            return aMemory.TryGetValue(aKey, out value) ? value : (ushort)0;
        }

        // file and record of the file sub-request at aOffset ([ref type][file][record][length])
        private static long fileKey(byte[] aFrame, int aOffset)
        {
            return ((long)word(aFrame, aOffset + 1) << 16) + word(aFrame, aOffset + 3);
        }

        private static int word(byte[] aFrame, int aOffset)
        {
            return (aFrame[aOffset] << 8) | aFrame[aOffset + 1];
        }

        private static void addWord(List<byte> aList, ushort aValue)
        {
            aList.Add((byte)(aValue >> 8));
            aList.Add((byte)aValue);
        }

        // Modbus CRC-16: init 0xFFFF, reflected polynomial 0xA001.
        private static ushort crc16(byte[] aData, int aLength)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < aLength; i++)
            {
                crc ^= aData[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
