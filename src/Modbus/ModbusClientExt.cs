/*
 * Moves whole files through the base client's file record requests in chunks of at most 121
 * registers, one transfer at a time. sendFile and readFile queue a transfer, and
 * tryExecuteNextTransaction starts the head of the queue when none is active. The active transfer,
 * kept in rwTransaction_, sends its first chunk. The handlers the constructor attaches to
 * onFileRecordRead and onFileRecordWrite react to each reply: they advance index_ and send the
 * next chunk, or finish by raising onFileReadDone or onFileWriteDone. Finishing clears the active
 * transfer and starts the next queued one. discardPendingTransaction empties the queue and ends
 * the active transfer through the same completion path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Modbus
{
    /// <summary>
    /// Модель Modbus - клиента расширенной версии
    /// </summary>
    public class ModbusClientExt : ModbusClient
    {
        #region Приватные члены класса
        /// <summary>
        /// Pending transfers in arrival order. It is also the lock object, and the nested locks
        /// below work because Monitor locks are re-entrant.
        /// </summary>
        private Queue<Transaction> txTransactionQueue_ = new Queue<Transaction>();

        /// <summary>
        /// The one transfer in progress. Non-null means busy, and it is cleared when a transfer
        /// finishes, fails to send or is discarded.
        /// </summary>
        private Transaction rwTransaction_;

        /// <summary>
        /// Once 50 transfers are waiting, further enqueues throw.
        /// </summary>
        private int queueDepth_ = 50;

        /// <summary>
        /// Static, so file transaction ids increase across all instances.
        /// </summary>
        private static uint uniqueId_ = 0;
        #endregion

        #region Константы класса
        private const ushort DATA_PER_TRANSACTION = 242;
        /// <summary>
        /// Largest chunk per request. 121 registers are 242 data bytes, which with the 3-byte frame
        /// header and 7-byte record header total 252, inside writeFileRecord's 254-byte check.
        /// </summary>
        private const ushort REG_PER_TRANSACTION = 121;
        #endregion

        #region Предусмотренные транзакции
        /// <summary>
        /// Транзакция
        /// </summary>
        private class Transaction
        {
            #region Члены класса
            public TransactionInfo info_;
            public UInt16 fileID_;
            /// <summary>
            /// The whole file. Writes read their chunks from it, and reads fill it chunk by chunk.
            /// </summary>
            public UInt16[] regValues_;
            public UInt16 startReg_;
            /// <summary>
            /// Registers not yet requested. It drops as each chunk goes out, and 0 means the last
            /// chunk has been sent.
            /// </summary>
            public UInt16 regCount_;
            /// <summary>
            /// Registers already completed. It advances on each normal reply and is added to
            /// startReg_ to address the next chunk.
            /// </summary>
            public UInt16 index_;
            /// <summary>
            /// Id handed back by sendFile or readFile, distinct from the per-request ids of the
            /// base client.
            /// </summary>
            public UInt32 fileTransactionId_;
            #endregion
        }
        /// <summary>
        /// Передача транзакции
        /// </summary>
        private class TransactionSend : Transaction
        {
        }
        /// <summary>
        /// Чтение транзакции
        /// </summary>
        private class TransactionRead : Transaction
        {
        }
        #endregion

        #region Конструктор
        public ModbusClientExt()
        {
            // Without these subscriptions, replies would never advance a transfer beyond its first
            // chunk.
            registerClient();
        }
        #endregion

        #region Соссобы класса
        /// <summary>
        /// Получить уникальный идентификатор
        /// </summary>
        private uint getUniqueId()
        {
            return uniqueId_++;
        }

        /// <summary>
        /// Отправить файл
        /// </summary>
        /// <param name="aFileNo"> номер отправки файла </param>
        /// <param name="aStartReg"> начальное значение регистра </param>
        /// <param name="aRegValues"> значение регистра </param>
        /// <param name="aSize"> размер отправки файла </param>
        public UInt32 sendFile(UInt16 aFileNo, UInt16 aStartReg, UInt16[] aRegValues, UInt32 aSize)
        {
            TransactionSend transaction = new TransactionSend();

            transaction.fileID_ = aFileNo;
            transaction.startReg_ = aStartReg;
            transaction.regValues_ = aRegValues;
            // The register count comes from the array's length.
            transaction.regCount_ = (UInt16)aRegValues.Length;
            transaction.index_ = 0;

            // The caller gets this id right away; completion arrives later through
            // onFileWriteDone.
            transaction.fileTransactionId_ = getUniqueId();

            // May start the transfer at once, so this can throw if the queue is full or the first
            // request fails.
            enqueueTxTransaction(transaction);

            return transaction.fileTransactionId_;
        }

        /// <summary>
        /// Прочитать файл
        /// </summary>
        /// <param name="aFileNo"> номер чтения файла </param>
        /// <param name="aStartReg"> начальная регистрация файла </param>
        /// <param name="aSize"> размер чтения файла</param>
        public UInt32 readFile(UInt16 aFileNo, UInt16 aStartReg, UInt32 aSize)
        {
            TransactionRead transaction = new TransactionRead();

            // Rounds a byte size up to whole registers: aSize 301 gives 151, and regValues_ is
            // sized to receive them.
            UInt32 reg_count = (aSize + 1) / 2;

            transaction.fileID_ = aFileNo;
            transaction.startReg_ = aStartReg;
            transaction.regValues_ = new UInt16[reg_count];
            transaction.regCount_ = (UInt16)reg_count;
            transaction.index_ = 0;

            transaction.fileTransactionId_ = getUniqueId();

            enqueueTxTransaction(transaction);

            return transaction.fileTransactionId_;
        }
        #endregion
        #region EVENT AREA                   

        /// <summary>
        /// Событие записи файла
        /// </summary>
        public event EventHandler<FileEventArgs> onFileWriteDone;
        /// <summary>
        /// Событие чтения файла
        /// </summary>
        public event EventHandler<FileEventArgs> onFileReadDone;

        #endregion

        /// <summary>
        /// Выделение транзакции
        /// </summary>
        private Transaction popTxTransaction()
        {
            lock (txTransactionQueue_)
            {
                // Returns null while disconnected, which leaves items queued until the next
                // tryExecuteNextTransaction call.
                if (isConnected() && txTransactionQueue_.Count > 0)
                {
                    return txTransactionQueue_.Dequeue();
                }

                return null;
            }
        }

        /// <summary>
        /// Очередь транзакций
        /// </summary>
        /// <param name="aTransaction"></param>
        private void enqueueTxTransaction(Transaction aTransaction)
        {
            lock (txTransactionQueue_)
            {
                if (txTransactionQueue_.Count < queueDepth_)
                {
                    txTransactionQueue_.Enqueue(aTransaction);
                    tryExecuteNextTransaction();
                }
                else
                    throw new Exception("Queue is full");
            }
        }
        /// <summary>
        /// Проверить следующую транзакцию на выполнение
        /// </summary>
        private void tryExecuteNextTransaction()
        {
            lock (txTransactionQueue_)
            {
                // Only one transfer runs at a time. New ones wait until the active one finishes
                // and calls this again.
                if (isBusy())
                    return;

                Transaction txTransaction = popTxTransaction();

                if (txTransaction != null)
                    executeTransaction(ref txTransaction);
            }
        }

        /// <summary>
        /// Выполнить транзакцию
        /// </summary>
        /// <param name="aTransaction"></param>
        private void executeTransaction(ref Transaction aTransaction)
        {
            // Set before the first request goes out so the reply handlers can find the active
            // transfer.
            rwTransaction_ = aTransaction;

            if (aTransaction is TransactionRead)
                readFileData(ref aTransaction);
            else
            {
                if (aTransaction is TransactionSend)
                    sendFileData(ref aTransaction);
            }
        }

        /// <summary>
        /// Занятость транзакции
        /// </summary>    
        private bool isBusy()
        {
            return rwTransaction_ != null;
        }

        /// <summary>
        /// Читать данные файла
        /// </summary>
        /// <param name="aTransaction"></param>
        private UInt32 readFileData(ref Transaction aTransaction)
        {
            if (aTransaction == null)
                throw new Exception("Empty transaction");

            UInt16 regCount = 0;

            ModbusFileRecordList list = new ModbusFileRecordList();

            //Определение размера данных
            if (aTransaction.regCount_ > REG_PER_TRANSACTION)
            {
                regCount = REG_PER_TRANSACTION;
                aTransaction.regCount_ -= regCount;
            }
            else
            {
                regCount = aTransaction.regCount_;
                aTransaction.regCount_ = 0;
            }

            // Reads pass the whole regValues_ array, with regCount as the chunk's register count.
            list.Add(new ModbusFileRecord(aTransaction.fileID_, (UInt16)(aTransaction.startReg_ + aTransaction.index_), aTransaction.regValues_, regCount));

            try
            {
                return readFileRecord(list);
            }
            catch (Exception)
            {
                // Clears the active transfer so later ones are not blocked, then rethrows to the
                // caller that started this chunk.
                deleteTransaction(ref rwTransaction_);
                throw;
            }
        }

        /// <summary>
        /// Отправить данные файла
        /// </summary>
        /// <param name="aTransaction"></param>
        private UInt32 sendFileData(ref Transaction aTransaction)
        {
            if (aTransaction == null)
                throw new Exception("Empty transaction");

            UInt16 regCount = 0;

            ModbusFileRecordList list = new ModbusFileRecordList();

            //Определение размера данных
            if (aTransaction.regCount_ > REG_PER_TRANSACTION)
            {
                regCount = REG_PER_TRANSACTION;
                aTransaction.regCount_ -= regCount;
            }
            else
            {
                regCount = aTransaction.regCount_;
                aTransaction.regCount_ = 0;
            }

            UInt16[] val_data = new ushort[regCount];

            // Copies only this chunk, starting at index_, so the record carries exactly regCount
            // values.
            Array.Copy(aTransaction.regValues_, aTransaction.index_, val_data, 0, val_data.Length);

            list.Add(new ModbusFileRecord(aTransaction.fileID_, (UInt16)(aTransaction.startReg_ + aTransaction.index_), val_data, regCount));

            try
            {
                return writeFileRecord(list);
            }
            catch (Exception)
            {
                deleteTransaction(ref rwTransaction_);
                throw;
            }
        }
        /// <summary>
        /// Удалить транзакцию
        /// </summary>    
        private void deleteTransaction(ref Transaction aTransaction)
        {
            aTransaction = null;
        }

        /// <summary>
        /// Обработчик событий
        /// </summary>
        private void registerClient()
        {
            onFileRecordRead += ModbusClientExt_onFileRecordRead;
            onFileRecordWrite += ModbusClientExt_onFileRecordWrite;
        }

        /// <summary>
        /// Считать файл
        /// </summary>    
        private void readFileDone(TransactionInfo Info)
        {
            if (rwTransaction_ == null)
                return;

            // The event carries the whole regValues_ array and the original startReg_, not the
            // last chunk.
            if (onFileReadDone != null)
                onFileReadDone(this, new FileEventArgs(Info, rwTransaction_.fileID_, rwTransaction_.startReg_, rwTransaction_.regValues_, (UInt16)rwTransaction_.regValues_.Length));

            // Cleared before starting the next transfer so isBusy reports free.
            deleteTransaction(ref rwTransaction_);
            tryExecuteNextTransaction();
        }

        /// <summary>
        /// Записать файл
        /// </summary>    
        private void writeFileDone(TransactionInfo Info)
        {
            if (rwTransaction_ == null)
                return;

            if (onFileWriteDone != null)
                onFileWriteDone(this, new FileEventArgs(Info, rwTransaction_.fileID_, rwTransaction_.startReg_, rwTransaction_.regValues_, (UInt16)rwTransaction_.regValues_.Length));

            deleteTransaction(ref rwTransaction_);
            tryExecuteNextTransaction();
        }

        private void ModbusClientExt_onFileRecordWrite(object sender, FileRecordAccessEventArgs e)
        {
            if (rwTransaction_ == null)
                return;

            switch (e.info_.reply_)
            {
                case ServerReply.NORMAL_REPLY:

                    if (rwTransaction_.regCount_ > 0)
                    {
                        // Advances by the register count echoed in the write reply. The next chunk
                        // then starts at startReg_ + index_.
                        rwTransaction_.index_ += (ushort)e.fileList_[0].regValues.Length;
                        sendFileData(ref rwTransaction_);
                    }
                    else
                    {
                        writeFileDone(e.info_);
                    }
                    break;
                default:
                    // Any non-normal reply ends the whole transfer, reported through
                    // onFileWriteDone with that reply's info.
                    writeFileDone(e.info_);
                    break;
            }
        }

        /// <summary>
        /// Закончили чтение
        /// </summary>      
        private void transactionComplete(FileRecordAccessEventArgs e, Transaction aTransaction)
        {
            switch (e.info_.reply_)
            {
                case ServerReply.NORMAL_REPLY:

                    // With no active transfer this reaches readFileDone, which returns at once.
                    if (aTransaction == null)
                    {
                        readFileDone(e.info_);
                        break;
                    }
                    // Places the chunk's values into the file buffer at index_; it throws if they
                    // do not fit.
                    e.fileList_[0].regValues.CopyTo(aTransaction.regValues_, aTransaction.index_);

                    aTransaction.index_ += (ushort)e.fileList_[0].regValues.Length;

                    if (aTransaction.regCount_ > 0)
                        readFileData(ref aTransaction);
                    else
                        readFileDone(e.info_);

                    break;
                default:
                    readFileDone(e.info_);
                    break;
            }
        }

        private void ModbusClientExt_onFileRecordRead(object sender, FileRecordAccessEventArgs e)
        {
            transactionComplete(e, rwTransaction_);
        }

        /// <summary>
        /// Сбросить ожидающую транзакцию
        /// </summary>
        public override void discardPendingTransaction()
        {
            // The base version does nothing; the queue and active transfer are handled here.
            base.discardPendingTransaction();

            lock (txTransactionQueue_)
            {
                // Cleared first so the completion step below finds nothing queued to start.
                txTransactionQueue_.Clear();
            }

            if (rwTransaction_ != null)
            {
                // Built from a new TransactionInfo and an empty record list, since no reply exists
                // for the ended transfer.
                FileRecordAccessEventArgs e = new FileRecordAccessEventArgs(new TransactionInfo(), new ModbusFileRecordList());

                if (rwTransaction_ is TransactionSend)
                    writeFileDone(e.info_);
                else
                    transactionComplete(e, rwTransaction_);
                // Leaves nothing marked busy, whichever completion path ran.
                rwTransaction_ = null;
            }
        }

        /// <summary>
        /// Класс откравки файла
        /// </summary>
        public class FileEventArgs : EventArgs
        {
            public TransactionInfo info_;
            public UInt16 fileID;
            public UInt16[] regValues;
            public UInt16 startReg;

            /// <summary>
            /// aRegCount is not stored. The count always comes from regValues through getRegCount.
            /// </summary>
            public FileEventArgs(TransactionInfo aInfo, UInt16 aFileID, UInt16 aStartReg, UInt16[] aRegValues, UInt16 aRegCount)
            {
                info_ = aInfo;
                fileID = aFileID;
                regValues = aRegValues;
                startReg = aStartReg;
            }

            public int getRegCount()
            {
                // Counts the array's entries, and gives 0 when no array was given.
                if (regValues != null)
                    return regValues.Count<UInt16>();
                else
                    return 0;
            }
        }
    }
}
