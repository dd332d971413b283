/*
 * Front end for one serial Modbus link: it owns the SerialDevice and the ConnectionThread that
 * drives it, forwards open, close and queueing calls to the thread, and tracks registered clients.
 * When the worker finishes a transaction it posts doFrameRecive to the owner form, which drains
 * the receive queue on the UI thread and hands each transaction back to its sender_ through
 * transactionComplete. init, then a successful open, must come before queued transactions are
 * sent.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Modbus
{
    public class FrameDataEventArgs : EventArgs
    {
        public byte[] data_;

        public FrameDataEventArgs(byte[] aData)
        {
            data_ = aData;
        }
    }


    public class ModbusConnection : IDisposable
    {
        /// <summary>
        /// Shared by all connections; getUniqueId hands out successive values starting at 0.
        /// </summary>
        private static uint uniqueId_;

        protected delegate void FrameEvent();

        private event EventHandler<FrameDataEventArgs> onFrameSend;
        private event EventHandler<FrameDataEventArgs> onFrameReceive;
        private event EventHandler<FrameDataEventArgs> onDiscardTransaction;

        
        private ConnectionThread connectionThread_;
        /// <summary>
        /// A HashSet, so registering the same client twice keeps one entry and
        /// discardPendingTransactions notifies it once.
        /// </summary>
        private HashSet<ModbusClient> clientList_ = new HashSet<ModbusClient>();
        /// <summary>
        /// Mirrors the device's open state; assignments are ignored.
        /// </summary>
        private bool connected_
        {
            get
            {
                return device_.isOpen;
            }
            set { }
        }
        private SerialDevice device_ = new SerialDevice();

        
        public ModbusConnection(Form aOwnerForm)
        {
            connectionThread_ = new ConnectionThread(device_, aOwnerForm);
            connectionThread_.onFrameSend_ = new ConnectionThread.FrameEvent(doFrameSend);
            connectionThread_.onFrameRecive_ = new ConnectionThread.FrameEvent(doFrameRecive);
        }
        /// <summary>
        /// Only the disposing path stops the thread and closes the device; finalization does
        /// nothing here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                connectionThread_.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        // Use C# destructor syntax for finalization code.
        ~ModbusConnection()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }
        public uint getNumberOfDevices()
        {
            return device_.getNumberOfDevices();
        }
        public void init()
        {
            connectionThread_.init();
        }
        public bool open()
        {
            return connectionThread_.open();
        }
        /// <summary>
        /// Pending sends are discarded and clients told before closing, so nothing left in the
        /// queue is sent when the link is reopened.
        /// </summary>
        public void close()
        {
            discardPendingTransactions();
            connectionThread_.close();
        }
        public void exit()
        {
            connectionThread_.terminate();
        }
        /// <summary>
        /// Post-increment, so the first call returns 0 and each later call one more.
        /// </summary>
        public uint getUniqueId()
        {
            return uniqueId_++;
        }
        public void setDeviceId(uint aDeviceId)
        {
            device_.setDeviceId(aDeviceId);
        }
        public bool isConnected()
        {
            return connected_;
        }
        public void registerClient(ModbusClient aClient)
        {
            clientList_.Add(aClient);
        }
        public void unregisterClient(ModbusClient aClient)
        {
            clientList_.Remove(aClient);
        }
        public void enqueueTransaction(ModbusTransaction aTransaction)
        {
            connectionThread_.enqueueTxTransaction(aTransaction);
        }
        public void discardPendingTransactions()
        {
            connectionThread_.discardPendingTransactions();
            foreach (ModbusClient client in clientList_)
            {
                client.discardPendingTransaction();
            }
        }
        /// <summary>
        /// Runs on the UI thread through BeginInvoke. Drains every finished transaction, raising
        /// onFrameReceive with the raw reply buffer and then calling the sender back; it stops
        /// early if the link closes, leaving the rest queued for a later pass.
        /// </summary>
        private void ProcessRemoteTransaction()
        {
            while (isConnected())
            {
                ModbusTransaction aTransaction = connectionThread_.popRxTransaction();
                if (aTransaction == null)
                {
                    return;
                }
                if (onFrameReceive != null)
                    onFrameReceive(this, new FrameDataEventArgs(aTransaction.rxBuf_));
                if (aTransaction.sender_ != null)
                {
                    aTransaction.sender_.transactionComplete(aTransaction);
                }
            }
        }
        private void doFrameSend()
        {
            if (onFrameReceive != null)
                return;
        }
        private void doFrameRecive()
        {
            ProcessRemoteTransaction();
        }
    }
}
