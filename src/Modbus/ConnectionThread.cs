/*
 * Runs Modbus request/reply exchanges over an FTDI serial device on one dedicated high-priority
 * thread. Callers put transactions on a bounded send queue and release a semaphore. The worker
 * wakes once per release, takes one transaction, writes it, collects the reply, retries on
 * failure, then moves the transaction to a receive queue and posts a notification to the owner
 * form's UI thread. The serialDevice_ lock serializes open, close and each whole exchange, and
 * each queue is guarded by locking the queue itself. init starts the thread, open must succeed
 * before queued work is sent, and terminate or Dispose stops it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;


namespace Modbus
{

    /// <summary>
    /// Timing values in milliseconds: minReadInterval_ and writeTotalConstant_ become the read and
    /// write timeouts set in open, and maxReadInterval_ is how long waitForData waits for the data
    /// event.
    /// </summary>
    class Timeouts
    {
        public Timeouts()
        {
            minReadInterval_ = 1;
            maxReadInterval_ = 25;
            writeTotalConstant_ = 100;
        }
        public uint minReadInterval_ { get; set; }
        public uint maxReadInterval_ { get; set; }
        public uint writeTotalConstant_ { get; set; }
    } // class Timeouts



    /// <summary>
    /// Thin wrapper over FTD2XX_NET.FTDI; the query and setting methods turn every non-OK status
    /// into an exception whose message is the status name.
    /// </summary>
    class SerialDevice
    {
        /// <summary>
        /// Opens the device chosen by setDeviceId with 8 data bits, 2 stop bits and no parity, then
        /// applies the stored baud rate and latency. ConnectionThread.open checks isOpen afterwards
        /// to learn whether the device actually opened.
        /// </summary>
        public void open()
        {
            device_.OpenByIndex(deviceId_);
            device_.SetDataCharacteristics(FTD2XX_NET.FTDI.FT_DATA_BITS.FT_BITS_8,
                                           FTD2XX_NET.FTDI.FT_STOP_BITS.FT_STOP_BITS_2,
                                           FTD2XX_NET.FTDI.FT_PARITY.FT_PARITY_NONE);
            setBaudRate(boudRate_);
            setLatency(latency_);
            
        }
        public uint getNumberOfDevices()
        {
            uint numDevices = 0;
            FTD2XX_NET.FTDI.FT_STATUS aStatus = device_.GetNumberOfDevices(ref numDevices);
            if (aStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                throw new System.Exception(aStatus.ToString());
            }
            return numDevices;
        }
        public void setDeviceId(uint aDeviceId)
        {
            deviceId_ = aDeviceId;
        }
        public void close()
        {
            device_.Close();
        }
        /// <summary>
        /// Returns the count actually read, which may be fewer than aBufferSize.
        /// </summary>
        public uint read(byte[] aBuffer, uint aBufferSize)
        {
            uint numBytesRead = 0;
            FTD2XX_NET.FTDI.FT_STATUS aStatus = device_.Read(aBuffer, aBufferSize, ref numBytesRead);
            if (aStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                throw new System.Exception(aStatus.ToString());
            }
            return numBytesRead;
        }
        /// <summary>
        /// A partial write throws, so callers see either all bytes accepted or an exception.
        /// </summary>
        public void write(byte[] aBuffer, uint aSize)
        {
            uint numBytesWritten = 0;
            FTD2XX_NET.FTDI.FT_STATUS aStatus = device_.Write(aBuffer, (int)aSize, ref numBytesWritten);
            if (aStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                throw new System.Exception(aStatus.ToString());
            }
            if (numBytesWritten != aSize)
            {
                throw new System.Exception("numBytesWritten != aSize");
            }
        }
        /// <summary>
        /// Reflects the driver's state; assignments are ignored.
        /// </summary>
        public bool isOpen
        {
            get
            {
                return device_.IsOpen;
            }
            set { }
        }
        public void setTimeouts(uint aReadTimeouts, uint aWriteTimeouts)
        {
            FTD2XX_NET.FTDI.FT_STATUS aStatus = device_.SetTimeouts(aReadTimeouts, aWriteTimeouts);
            if (aStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                throw new System.Exception(aStatus.ToString());
            }

        }
        /// <summary>
        /// Changes only the read timeout, pairing it with the stored 1000 write timeout rather than
        /// any write timeout passed to setTimeouts.
        /// </summary>
        public void setReadTimeout(uint aReadTimeouts)
        {
            FTD2XX_NET.FTDI.FT_STATUS aStatus = device_.SetTimeouts(aReadTimeouts, writeTimeOut_);
            if (aStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                throw new System.Exception(aStatus.ToString());
            }
        }
        public void setBaudRate(uint aBoudRate)
        {
            FTD2XX_NET.FTDI.FT_STATUS aStatus = device_.SetBaudRate(aBoudRate);
            if (aStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                throw new System.Exception(aStatus.ToString());
            }
        }
        public void setLatency(byte aLatency)
        {
            FTD2XX_NET.FTDI.FT_STATUS aStatus = device_.SetLatency(aLatency);
            if (aStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                throw new System.Exception(aStatus.ToString());
            }
        }
        public void SetEventNotification(uint aMask, EventWaitHandle aEvent)
        {
            FTD2XX_NET.FTDI.FT_STATUS aStatus = device_.SetEventNotification(aMask, aEvent);
            if (aStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                throw new System.Exception(aStatus.ToString());
            }
        }
        public uint rxBytesAvailable()
        {
            uint numBytesAvailable = 0;
            FTD2XX_NET.FTDI.FT_STATUS aStatus = device_.GetRxBytesAvailable(ref numBytesAvailable);
            if (aStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                throw new System.Exception(aStatus.ToString());
            }
            return numBytesAvailable;
        }
        public uint txBytesInQueue()
        {
            uint numBytesInQueue = 0;
            FTD2XX_NET.FTDI.FT_STATUS aStatus = device_.GetTxBytesWaiting(ref numBytesInQueue);
            if (aStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                throw new System.Exception(aStatus.ToString());
            }
            return numBytesInQueue;
        }
        /// <summary>
        /// Drops both receive and transmit buffers; used between retries so stale reply bytes do
        /// not join the next reply.
        /// </summary>
        public void Purge()
        {
            FTD2XX_NET.FTDI.FT_STATUS aStatus = device_.Purge(FTD2XX_NET.FTDI.FT_PURGE.FT_PURGE_RX | FTD2XX_NET.FTDI.FT_PURGE.FT_PURGE_TX);
            if (aStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                throw new System.Exception(aStatus.ToString());
            }
        }
        private FTD2XX_NET.FTDI device_ = new FTD2XX_NET.FTDI();
        /// <summary>
        /// Line settings applied by open to every device opened through this wrapper.
        /// </summary>
        private uint boudRate_ = 57600;
        private uint deviceId_;
        private uint writeTimeOut_ = 1000;
        private byte latency_ = 2;
    } // class SerialDevice


    class ConnectionThread : IDisposable
    {
        public delegate void FrameEvent();

        private bool isRunning_;
        private const uint DEFAULT_QUEUE_DEPTH = 50;
        private const uint MODBUS_BUFFER_SIZE = 256;
        /// <summary>
        /// Shared by all instances: counts sends by attempt number, index 0 for first sends and 1
        /// and 2 for the first two resends; later attempts are not counted.
        /// </summary>
        private static int[] counters = new int[3];
        /// <summary>
        /// Set only by terminate; the worker loop, the retry loop and the read loop all check it so
        /// they stop early.
        /// </summary>
        private bool termiated_;
        private Queue<ModbusTransaction> rxTransactionQueue_ = new Queue<ModbusTransaction>();
        private Queue<ModbusTransaction> txTransactionQueue_ = new Queue<ModbusTransaction>();
        private SerialDevice serialDevice_;
        private Thread transactionthread_;
        /// <summary>
        /// Caps both queues and the semaphore's maximum count at 50.
        /// </summary>
        private int queueDepth_ = (int)DEFAULT_QUEUE_DEPTH;
        /// <summary>
        /// Total attempts per transaction including the first, because sendCommand increments
        /// retries_ before every write.
        /// </summary>
        private uint maxRetries_ = 6;
        private Timeouts timeouts_ = new Timeouts();
        /// <summary>
        /// Counts queued sends; the worker blocks on it until a release arrives.
        /// </summary>
        private Semaphore transactionQueueSemaphore_;
        /// <summary>
        /// AutoReset, so each wait consumes one signal; open registers it with the driver.
        /// </summary>
        private System.Threading.EventWaitHandle dataInBufferEvent_ =
            new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);

        /// <summary>
        /// Invoked on the owner form's thread through BeginInvoke, so handlers run on the UI thread
        /// while the worker carries on.
        /// </summary>
        internal FrameEvent onFrameSend_;
        internal FrameEvent onFrameRecive_;

        public Form ownerForm_;

        
        
        
        /// <summary>
        /// Stops the worker before closing the device and handles, so the thread is not left
        /// waiting on a closed semaphore or using a closed device.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                terminate();
                serialDevice_.close();
                transactionQueueSemaphore_.Close();
                dataInBufferEvent_.Close();
            }
        }

        public virtual void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// The thread is created but not started; init starts it. The semaphore starts at zero, so
        /// the worker waits until something is queued.
        /// </summary>
        public ConnectionThread(SerialDevice aSerialDevice, Form aOwnerForm)
        {
            ownerForm_ = aOwnerForm;
            transactionthread_ = new Thread(new ThreadStart(threadMain));
            transactionthread_.Priority = ThreadPriority.Highest;
            transactionthread_.Name = "Transaction thread";
            serialDevice_ = aSerialDevice;
            transactionQueueSemaphore_ = new Semaphore(0, queueDepth_);
        }
        /// <summary>
        /// Each pass consumes one semaphore count. A null pop happens when the device is closed or
        /// the queue is empty and that count is then used up, which is why open releases again for
        /// items still queued.
        /// </summary>
        private void threadMain()
        {
            while (true)
            {
                transactionQueueSemaphore_.WaitOne();
                if (isTerminated())
                {
                    return;
                }
                ModbusTransaction aTransaction = popTxTransaction();
                if (aTransaction == null)
                {
                    continue;
                }
                executeTransaction(aTransaction);
            }
        }
        /// <summary>
        /// Sets info_.reply_ from the first rxCount_ bytes: NONE for under 3 bytes, UNMATCHED_REPLY
        /// on a CRC mismatch, EXCEPTION_REPLY when the function byte has bit 0x80 set, else
        /// NORMAL_REPLY.
        /// </summary>
        private void checkReciveFrame(ModbusTransaction aTransaction)
        {
            // validated lenght of last recive frame
            if (aTransaction.rxCount_ < 3)
            {
                aTransaction.info_.reply_ = ServerReply.NONE;
                return;
            }
            // validate crc in last frame
            int crc = (aTransaction.rxBuf_[aTransaction.rxCount_ - 1] +
                       (aTransaction.rxBuf_[aTransaction.rxCount_ - 2] << 8));
            // crc above takes the last two bytes with the second-to-last as the high byte and is
            // compared with a Crc16 over every byte before them; a 5-byte frame checks bytes 0 to
            // 2 against (b3 << 8) + b4.
            Crc16 rxCrc = new Crc16(aTransaction.rxBuf_, aTransaction.rxCount_ - 2);
            if (crc != (int)rxCrc)
            {
                aTransaction.info_.reply_ = ServerReply.UNMATCHED_REPLY;
                return;
            }
            // check if exception frame
            if ((aTransaction.rxBuf_[1] & 0x80) != 0)
            {
                aTransaction.info_.reply_ = ServerReply.EXCEPTION_REPLY;

                // Byte 2 holds the exception code; codes 0 to 8 are also mapped to
                // ServerException, while exceptionCode_ keeps the raw value for every code.
                byte exception_code = aTransaction.rxBuf_[2];
                if (exception_code >= 0 &&
                    exception_code <= 8)
                {
                    aTransaction.info_.serverException_ = (ServerException)aTransaction.rxBuf_[2];
                }
                aTransaction.info_.exceptionCode_ = exception_code;
                return;
            }
            aTransaction.info_.reply_ = ServerReply.NORMAL_REPLY;
        }
        /// <summary>
        /// isRunning_ is cleared before taking the lock so an exchange holding it stops retrying at
        /// its next check and lets the lock go.
        /// </summary>
        public void close()
        {
            isRunning_ = false;
            lock (serialDevice_)
            {
                serialDevice_.close();
            }
        }
        /// <summary>
        /// Returns false when the device did not open. On success it sets read timeout 1 and write
        /// timeout 100 from timeouts_, ties dataInBufferEvent_ to the driver and marks the link
        /// running.
        /// </summary>
        public bool open()
        {
            lock (serialDevice_)
            {
                serialDevice_.open();
                if (!serialDevice_.isOpen)
                {
                    return false;
                }
                serialDevice_.setTimeouts(timeouts_.minReadInterval_, timeouts_.writeTotalConstant_);
                serialDevice_.SetEventNotification(1, dataInBufferEvent_);
                isRunning_ = true;
            }
            // The thread passed over what was queued while the link was closed: wake it for each.
            lock (txTransactionQueue_)
            {
                if (txTransactionQueue_.Count > 0)
                {
                    transactionQueueSemaphore_.Release(txTransactionQueue_.Count);
                }
            }
            return true;
        }
        /// <summary>
        /// Counts the attempt and increments retries_ before writing, so a write that throws still
        /// uses up one attempt.
        /// </summary>
        private void sendCommand(ModbusTransaction aTransaction)
        {
            if (aTransaction.info_.retries_ < counters.Length)
            {
                counters[aTransaction.info_.retries_]++;
            }
            aTransaction.info_.retries_++;
            serialDevice_.write(aTransaction.txBuf_, aTransaction.txCount_);
        }
        /// <summary>
        /// Appends at most 256 minus rxCount_ bytes to rxBuf_ at rxCount_ and advances rxCount_;
        /// returns the number read, 0 when nothing came.
        /// </summary>
        private uint readResponse(ModbusTransaction aTransaction)
        {
            byte[] buffer = new byte[MODBUS_BUFFER_SIZE];
            uint ammount = serialDevice_.read(buffer, MODBUS_BUFFER_SIZE - aTransaction.rxCount_);
            if (ammount == 0)
            {
                return 0;
            }

            Array.Copy(buffer, 0, aTransaction.rxBuf_, aTransaction.rxCount_, ammount);
            aTransaction.rxCount_ += ammount;

            return ammount;
        }
        /// <summary>
        /// Waits up to aTimeout ms for the data event, then, whether or not it fired, polls the
        /// receive count with up to ten 1 ms sleeps; true as soon as any byte is waiting, false if
        /// none turns up.
        /// </summary>
        private bool waitForData(uint aTimeout)
        {
            dataInBufferEvent_.WaitOne((int)aTimeout);
            uint retries = 10;
            while (serialDevice_.rxBytesAvailable() == 0)
            {
                if (retries-- > 0)
                {
                    Thread.Sleep(1);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Resets rxCount_, then keeps reading while each read returns bytes, the buffer has room
        /// and the event fires again within 1 ms, so a reply arriving in pieces is joined into one
        /// frame. When data stops the frame is checked; a normal or exception reply returns true,
        /// otherwise one of three retries is spent and reading resumes, appending to what was
        /// already received.
        /// </summary>
        private bool tryReadResponse(ModbusTransaction aTransaction)
        {
            if (!waitForData(timeouts_.maxReadInterval_))
            {
                return false;
            }
            aTransaction.rxCount_ = 0;
            uint retries = 3;
            while (retries > 0 && isRunning_ && !isTerminated())
            {
                if (readResponse(aTransaction) > 0 &&
                    aTransaction.rxCount_ < aTransaction.rxBuf_.Length &&
                    dataInBufferEvent_.WaitOne(1))
                {
                    continue;
                }
                checkReciveFrame(aTransaction);
                if (aTransaction.info_.reply_ != ServerReply.UNMATCHED_REPLY &&
                    aTransaction.info_.reply_ != ServerReply.NONE)
                {
                    return true;
                }
                retries--;
            }
            return false;
        }
        private void initDeviceForTransaction() {
        }
        /// <summary>
        /// Holds the device lock for the whole exchange so open and close cannot interleave with
        /// it. Each attempt sends, notifies, then tries to read; on failure the device buffers are
        /// purged before resending, and any device exception simply starts the next attempt. The
        /// loop ends after a valid reply, after maxRetries_ attempts, or when the link stops or the
        /// thread is terminated.
        /// </summary>
        private void executeTransaction(ModbusTransaction aTransaction)
        {
            lock (serialDevice_)
            {
                byte lastByte = aTransaction.txBuf_[aTransaction.txCount_ - 1];

                while (isRunning_ && !isTerminated() && aTransaction.info_.retries_ < maxRetries_)
                {
                    try
                    {
                        initDeviceForTransaction();
                        sendCommand(aTransaction);
                        doSendComplete(aTransaction);
                        if (tryReadResponse(aTransaction))
                        {
                            break;
                        }
                        serialDevice_.Purge();
                    }
                    catch (System.Exception)
                    {
                        continue;
                    }
                }
            }
            // Runs whether or not a reply was obtained; the receiver tells success from
            // info_.reply_.
            doReadComplete(aTransaction);
        }
        /// <summary>
        /// Returns null while the device is closed, leaving items queued so open can wake the
        /// worker for them later.
        /// </summary>
        public ModbusTransaction popTxTransaction()
        {
            lock (txTransactionQueue_)
            {
                if (!isConnected())
                {
                    return null;
                }
                if (txTransactionQueue_.Count == 0)
                {
                    return null;
                }
                return txTransactionQueue_.Dequeue();
            }
        }
        /// <summary>
        /// Each queued item gets one semaphore release; the queue is capped at queueDepth_ and
        /// throws when full.
        /// </summary>
        public void enqueueTxTransaction(ModbusTransaction aTransaction)
        {
            lock (txTransactionQueue_)
            {
                if (txTransactionQueue_.Count < queueDepth_)
                {
                    txTransactionQueue_.Enqueue(aTransaction);
                    transactionQueueSemaphore_.Release();
                }
                else
                {
                    throw new System.Exception("Queue is full");
                }
            }
        }
        public ModbusTransaction popRxTransaction()
        {
            lock (rxTransactionQueue_)
            {
                return (rxTransactionQueue_.Count > 0) ? rxTransactionQueue_.Dequeue() : null;
            }
        }
        /// <summary>
        /// Throws when 50 finished transactions are waiting, for example when the UI thread has not
        /// yet drained them.
        /// </summary>
        public void enqueueRxTransaction(ModbusTransaction aTransaction)
        {
            lock (rxTransactionQueue_)
            {
                if (rxTransactionQueue_.Count < queueDepth_)
                {
                    rxTransactionQueue_.Enqueue(aTransaction);
                }
                else
                {
                    throw new System.Exception("Queue is full");
                }
            }
        }
        /// <summary>
        /// Clears only queued sends; counts already released stay on the semaphore, and the worker
        /// later finds an empty queue and skips them.
        /// </summary>
        public void discardPendingTransactions()
        {
            lock (txTransactionQueue_)
            {
                txTransactionQueue_.Clear();
            }
        }
        /// <summary>
        /// Posts asynchronously to the owner form; the worker does not wait for the handler.
        /// </summary>
        private void doSendComplete(ModbusTransaction aTransaction)
        {
            if (onFrameSend_ != null)
                ownerForm_.BeginInvoke(onFrameSend_);
        }
        /// <summary>
        /// Queues the finished transaction before posting the notification, so the handler on the
        /// UI thread finds it when it pops.
        /// </summary>
        private void doReadComplete(ModbusTransaction aTransaction)
        {
            enqueueRxTransaction(aTransaction);
            if (onFrameRecive_ != null)
                ownerForm_.BeginInvoke(onFrameRecive_);
        }
        /// <summary>
        /// Starts the worker once; calls while it is alive do nothing.
        /// </summary>
        public void init()
        {
            if (!transactionthread_.IsAlive)
            {
                transactionthread_.Start();
            }
        }
        /// <summary>
        /// Sets the flag and releases one count so a waiting worker wakes and returns, then polls
        /// up to 50 times at 100 ms, about 5 seconds, before aborting the thread.
        /// </summary>
        public void terminate()
        {
            termiated_ = true;
            transactionQueueSemaphore_.Release();
            uint retries = 50;
            while (retries-- > 0)
            {
                if (!transactionthread_.IsAlive)
                {
                    return;
                }
                Thread.Sleep(100);
            }
            transactionthread_.Abort();
        }
        public bool isConnected()
        {
            return serialDevice_.isOpen;
        }
        private bool isTerminated()
        {
            return termiated_;
        }
    } // class ConnectionThread




}
