/*
 * Exercises ModbusClientExt over a ModbusConnection, against the oven that TestOven.use describes.
 * It covers holding register reads and writes, file record and whole-file transfers, device
 * identification, exception replies, and queueing while the link is closed or the queue is full.
 * Each request is queued on the connection and sent by its connection thread. Its reply is raised
 * as an event, which the test captures in a local and waits for with TestOven.pumpUntil. The
 * constructor creates the form's handle, then calls init() to start that thread, and calls open()
 * before any request.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Modbus;
using Xunit;

namespace OvenCommander.Tests
{
    /// <summary>
    /// The Modbus client through ModbusConnection and the stand-in oven, replies pumped on the
    /// owner window's thread.
    /// </summary>
    public class ModbusTests : IDisposable
    {
        private Form form_ = new Form();
        private ModbusConnection connection_;
        private ModbusClientExt client_ = new ModbusClientExt();

        public ModbusTests()
        {
            // Registers from 0x2000 hold 2345 and 10000, and the identification text is 4711.
            // Addresses past the script read as zero, as the three-register read below shows.
            TestOven.use("R 0x2000 2345 10000\nI 0x80 4711\n");
            IntPtr handle = form_.Handle;
            connection_ = new ModbusConnection(form_);
            connection_.init();
            client_.assignModbusConnection(connection_);
            connection_.setDeviceId(0);
            Assert.True(connection_.open());
        }

        public void Dispose()
        {
            connection_.close();
            connection_.exit();
            form_.Dispose();
        }

        private UInt16[] readRegisters(UInt16 aAddress, UInt16 aCount)
        {
            MultipleRegistersAccessEventArgs reply = null;
            // Handlers added here stay subscribed for the rest of the test, and each one writes
            // only its own local.
            client_.onHoldingRegistersRead += (s, e) => reply = e;
            client_.readHoldingRegisters(aAddress, aCount);
            TestOven.pumpUntil(() => reply != null);
            Assert.Equal(ServerReply.NORMAL_REPLY, reply.Info_.reply_);
            return reply.registers_;
        }

        [Fact]
        public void ReadHoldingRegistersGivesTheOvenMemory()
        {
            Assert.Equal(new UInt16[] { 2345, 10000, 0 }, readRegisters(0x2000, 3));
        }

        [Fact]
        public void WrittenRegistersAreReadBack()
        {
            FakeEventArgs single = null;
            client_.onSingleRegisterWrite += (s, e) => single = e;
            client_.writeSingleRegister(0x2001, 7);
            // Neither write is awaited. The read is queued after them and shows register 0x2001
            // overwritten with 7, and 0x2002 and 0x2003 set to 8 and 9.
            client_.writeMultipleRegisters(0x2002, new UInt16[] { 8, 9 }, 2);
            Assert.Equal(new UInt16[] { 2345, 7, 8, 9 }, readRegisters(0x2000, 4));
            Assert.Equal(ServerReply.NORMAL_REPLY, single.info_.reply_);
        }

        [Fact]
        public void TransactionQueuedWhileClosedIsSentAfterReopening()
        {
            ModbusTransaction transaction = new ModbusTransaction { sender_ = client_, txCount_ = 8 };
            // This is a read-holding-registers request built by hand: unit 247, function 3, start
            // 0x2000 and count 1. The CRC of those six bytes goes into bytes 6 and 7, high byte
            // first, which gives txCount_ 8.
            new byte[] { 247, 3, 0x20, 0, 0, 1 }.CopyTo(transaction.txBuf_, 0);
            UInt16 crc = (UInt16)new Crc16(transaction.txBuf_, 6);
            transaction.txBuf_[6] = (byte)(crc >> 8);
            transaction.txBuf_[7] = (byte)crc;
            MultipleRegistersAccessEventArgs reply = null;
            client_.onHoldingRegistersRead += (s, e) => reply = e;

            connection_.close();
            // The transaction enqueued while the link is closed is kept in the queue and sent once
            // open() succeeds.
            connection_.enqueueTransaction(transaction);
            Thread.Sleep(200); // the connection thread wakes while the link is closed
            Assert.True(connection_.open());
            TestOven.pumpUntil(() => reply != null);
            Assert.Equal(new UInt16[] { 2345 }, reply.registers_);
        }

        [Fact]
        public void FileRecordsOfDifferentLengthsAreWrittenAndReadInOneRequest()
        {
            // Two records of different lengths, 2 and 3 registers at records 10 and 20 of file
            // 12288, go in one request each way. Both replies list them exactly as written.
            ModbusFileRecordList records = new ModbusFileRecordList
            {
                new ModbusFileRecord(12288, 10, new UInt16[] { 1, 2 }, 2),
                new ModbusFileRecord(12288, 20, new UInt16[] { 3, 4, 5 }, 3)
            };
            FileRecordAccessEventArgs written = null, read = null;
            client_.onFileRecordWrite += (s, e) => written = e;
            client_.onFileRecordRead += (s, e) => read = e;
            client_.writeFileRecord(records);
            TestOven.pumpUntil(() => written != null);
            client_.readFileRecord(records);
            TestOven.pumpUntil(() => read != null);

            foreach (FileRecordAccessEventArgs reply in new[] { written, read })
            {
                Assert.Equal(ServerReply.NORMAL_REPLY, reply.info_.reply_);
                Assert.Equal(new[] { "12288 10: 1 2", "12288 20: 3 4 5" },
                    reply.fileList_.Select(r => r.fileID + " " + r.startReg + ": " + string.Join(" ", r.regValues)));
            }
        }

        [Fact]
        public void SentFileIsReadBackWhole()
        {
            // MAX_PROGRAM_SIZE counts bytes, so the program has half as many registers. Each value
            // i*3+1 is different, so a chunk read back in the wrong place would fail the
            // comparison.
            UInt16[] program = Enumerable.Range(0, OvenTools.MAX_PROGRAM_SIZE / 2).Select(i => (UInt16)(i * 3 + 1)).ToArray();
            ModbusClientExt.FileEventArgs written = null, read = null;
            client_.onFileWriteDone += (s, e) => written = e;
            client_.onFileReadDone += (s, e) => read = e;

            client_.sendFile(12288, 0, program, OvenTools.MAX_PROGRAM_SIZE);
            TestOven.pumpUntil(() => written != null);
            client_.readFile(12288, 0, OvenTools.MAX_PROGRAM_SIZE);
            TestOven.pumpUntil(() => read != null);

            Assert.Equal(ServerReply.NORMAL_REPLY, written.info_.reply_);
            Assert.Equal(ServerReply.NORMAL_REPLY, read.info_.reply_);
            Assert.Equal(program, read.regValues);
        }

        [Fact]
        public void FileTransferThatFailsToStartLetsTheNextOneRun()
        {
            // A second link whose connection thread is not started yet, so its queue fills up.
            ModbusConnection idle = new ModbusConnection(form_);
            ModbusClientExt client = new ModbusClientExt();
            client.assignModbusConnection(idle);
            idle.setDeviceId(0);
            Assert.True(idle.open());
            try
            {
                int replies = 0;
                ModbusClientExt.FileEventArgs read = null;
                client.onHoldingRegistersRead += (s, e) => replies++;
                client.onFileReadDone += (s, e) => read = e;
                for (int i = 0; i < 50; i++)
                    client.readHoldingRegisters(0x2000, 1);
                // The idle link's thread never runs, so 50 queued reads fill the queue and
                // starting a file read throws "Queue is full".
                Assert.Equal("Queue is full", Assert.Throws<Exception>(() => client.readFile(12288, 0, 4)).Message);

                // Once init() starts the thread, the 50 reads are answered and a new file read
                // succeeds, so the failed start left no transfer in progress.
                idle.init();
                TestOven.pumpUntil(() => replies == 50);
                client.readFile(12288, 0, 4);
                TestOven.pumpUntil(() => read != null);
                Assert.Equal(ServerReply.NORMAL_REPLY, read.info_.reply_);
            }
            finally
            {
                idle.close();
                idle.exit();
            }
        }

        [Fact]
        public void ClosingDuringAFileWriteEndsItAsAWrite()
        {
            ModbusClientExt.FileEventArgs written = null, read = null;
            client_.onFileWriteDone += (s, e) => written = e;
            client_.onFileReadDone += (s, e) => read = e;
            client_.sendFile(12288, 0, new UInt16[4], 8);
            // Closing before any message is pumped ends the pending write at once. onFileWriteDone
            // is raised with reply NONE during close, and no read-done event follows.
            connection_.close();

            Assert.Equal(ServerReply.NONE, written.info_.reply_);
            Assert.Null(read);
        }

        [Fact]
        public void DeviceIdentificationGivesTheObjectText()
        {
            ReadDeviceIdentificationEventArgs reply = null;
            client_.onReadDeviceIdentification += (s, e) => reply = e;
            client_.readDeviceIdentification(DeviceId.SPECIFIC, ObjectId.SERIAL_NUMBER);
            TestOven.pumpUntil(() => reply != null);

            ModbusObjectIdent serial = reply.objectList_.Single();
            Assert.Equal(ObjectId.SERIAL_NUMBER, serial.id_);
            // string_ is a char buffer, and only its first size_ characters are the text.
            Assert.Equal("4711", new string(serial.string_, 0, serial.size_));
        }

        [Fact]
        public void ExceptionReplyIsTranslated()
        {
            ReadDeviceIdentificationEventArgs reply = null;
            string text = null;
            client_.onReadDeviceIdentification += (s, e) => reply = e;
            client_.onTranslateExceptionCode += (s, e) => text = e.text_;
            // Requesting this object gets an exception reply, whose code onTranslateExceptionCode
            // turns into text.
            client_.readDeviceIdentification(DeviceId.SPECIFIC, (ObjectId)0x81);
            TestOven.pumpUntil(() => reply != null);

            Assert.Equal(ServerReply.EXCEPTION_REPLY, reply.info_.reply_);
            Assert.Equal("ILLEGAL DATA ADDRESS", text);
        }
    }
}
