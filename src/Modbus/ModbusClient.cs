/*
 * Builds Modbus RTU request frames for function codes 03, 06, 16, 20, 21 and 43, hands each one to
 * the assigned connection's queue, and returns the id it got from that connection. Every frame
 * holds the server address, the function code, big-endian fields and a CRC. The connection later
 * passes the filled reply to transactionComplete. That method sorts the reply into normal,
 * exception or unmatched, then uses the request's function code byte to pick a parser. Each parser
 * re-reads request fields from txBuf_ and response data from rxBuf_, and results reach callers
 * only through the on… events, which fire only when a handler is attached. A connection must be
 * assigned first, or every request and isConnected throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Modbus
{
    /// <summary>
    /// Модель Modbus - клиента
    /// </summary>
    public class ModbusClient
    {
        #region Приватные члены классов
        /// <summary>
        /// The connection this client is registered with. It stays null until
        /// assignModbusConnection runs, and all request methods fail while it is null.
        /// </summary>
        private ModbusConnection linkedConnection_;

        /// <summary>
        /// Written as the first byte of every request frame and compared with the first reply byte
        /// in transactionComplete. It is 247 until changed through serverAddress.
        /// </summary>
        private byte serverAddress_ = 247;
        #endregion

        #region Конструктор
        public ModbusClient()
        {
            linkedConnection_ = null;
        }
        #endregion

        /// <summary>
        /// Подключен ли
        /// </summary>
        public bool isConnected()
        {
            // Throws rather than returning false, so a caller cannot use this to test whether a
            // connection was ever assigned.
            if (linkedConnection_ == null)
                throw new Exception("Not defined connection");

            return linkedConnection_.isConnected();
        }

        /// <summary>
        /// Закрепление сущности
        /// </summary>
        public void assignModbusConnection(ModbusConnection aConnection)
        {
            // Unregisters from the previous connection before registering with the new one, so the
            // client stays tied to one connection at a time. aConnection must not be null. Passing
            // the current connection again unregisters it and then registers it anew.
            if (linkedConnection_ != null)
                linkedConnection_.unregisterClient(this);

            aConnection.registerClient(this);

            linkedConnection_ = aConnection;
        }

        /// <summary>
        /// Провекра подключения
        /// </summary>
        private void validateConnection()
        {
            if (linkedConnection_ == null)
                throw new Exception("Connection is not defined");

            if (!linkedConnection_.isConnected())
                throw new Exception("Not connected");
        }

        //-----------------
        // FUNCTION = 03
        //-----------------
        /// <summary>
        /// Чтение регистров флешь памяти
        /// </summary>
        public uint readHoldingRegisters(UInt16 aStartReg, UInt16 aRegCount)
        {
            // Throws before any buffer is built, so nothing is queued and no id is drawn while the
            // link is down.
            validateConnection();

            byte t = 0;

            ModbusTransaction transaction = new ModbusTransaction();

            // Frame layout is address, function code, then start register and count as big-endian
            // pairs, then CRC. Example: start 0x0102 and count 10 give 247, the code, 0x01, 0x02,
            // 0x00, 0x0A and two CRC bytes, so txCount_ ends at 8.
            transaction.txBuf_[t++] = serverAddress_;
            transaction.txBuf_[t++] = (byte)ModbusFunctions.READ_MULTIPLE_REGISTERS;

            transaction.txBuf_[t++] = (byte)(aStartReg >> 8);
            transaction.txBuf_[t++] = (byte)aStartReg;

            transaction.txBuf_[t++] = (byte)(aRegCount >> 8);
            transaction.txBuf_[t++] = (byte)aRegCount;

            // The CRC covers exactly the t bytes written so far and is appended high byte first.
            Crc16 crc = new Crc16(transaction.txBuf_, t);

            transaction.txBuf_[t++] = (byte)((UInt16)crc >> 8);
            transaction.txBuf_[t++] = (byte)crc;

            transaction.txCount_ = t;

            // Records which client built the request.
            transaction.sender_ = this;

            // The same id is stored in info_, which every completion event carries, so callers
            // match replies to the id returned here.
            transaction.info_.Id_ = linkedConnection_.getUniqueId();

            linkedConnection_.enqueueTransaction(transaction);

            return transaction.info_.Id_;
        }
        //-----------------
        // FUNCTION = 06
        //-----------------
        /// <summary>
        /// Запись одного регистра флешь памяти
        /// </summary>
        public uint writeSingleRegister(UInt16 aRegAddr, UInt16 aRegValue)
        {
            // Same guard as the other requests: nothing is built or queued without a live
            // connection.
            validateConnection();

            Byte t = 0;

            var transaction = new ModbusTransaction();

            // Same six-byte body as function 03: register address and new value, each high byte
            // first, then the CRC. txCount_ ends at 8.
            transaction.txBuf_[t++] = serverAddress_;
            transaction.txBuf_[t++] = (byte)ModbusFunctions.WRITE_SINGLE_REGISTER;

            transaction.txBuf_[t++] = (byte)(aRegAddr >> 8);
            transaction.txBuf_[t++] = (byte)aRegAddr;
            transaction.txBuf_[t++] = (byte)(aRegValue >> 8);
            transaction.txBuf_[t++] = (byte)aRegValue;

            Crc16 crc = new Crc16(transaction.txBuf_, t);

            transaction.txBuf_[t++] = (byte)((UInt16)crc >> 8);
            transaction.txBuf_[t++] = (byte)crc;

            transaction.txCount_ = t;

            transaction.sender_ = this;

            transaction.info_.Id_ = linkedConnection_.getUniqueId();

            linkedConnection_.enqueueTransaction(transaction);

            return transaction.info_.Id_;
        }
        //-----------------
        // FUNCTION = 16
        //-----------------
        /// <summary>
        /// Запись нескольких регистров
        /// </summary>
        public uint writeMultipleRegisters(UInt16 aStartReg, UInt16[] aRegValues, UInt16 aRegCount)
        {
            validateConnection();

            // The frame takes 7 header bytes, 2 per register and 2 CRC bytes, which is 2n+9. 123
            // registers give 255 and pass; 124 give 257 and throw. aRegValues must hold at least
            // aRegCount entries.
            if ((aRegCount * 2) + 9 > 256)
                throw new Exception("Incorrect transaction");

            //формирование буфера передачи
            byte t = 0;

            var transaction = new ModbusTransaction();

            transaction.txBuf_[t++] = serverAddress_;
            transaction.txBuf_[t++] = (byte)ModbusFunctions.WRITE_MULTIPLE_REGISTERS;

            transaction.txBuf_[t++] = (byte)(aStartReg >> 8);
            transaction.txBuf_[t++] = (byte)aStartReg;

            transaction.txBuf_[t++] = (byte)(aRegCount >> 8);
            transaction.txBuf_[t++] = (byte)aRegCount;

            // Byte count of the register data that follows. The check above keeps it at most 246,
            // so it fits one byte.
            transaction.txBuf_[t++] = (byte)(aRegCount * 2);

            for (int i = 0; i < aRegCount; i++)
            {
                transaction.txBuf_[t++] = (byte)(aRegValues[i] >> 8);
                transaction.txBuf_[t++] = (byte)aRegValues[i];
            }

            Crc16 crc = new Crc16(transaction.txBuf_, t);

            transaction.txBuf_[t++] = (byte)((UInt16)crc >> 8);
            transaction.txBuf_[t++] = (byte)crc;

            transaction.txCount_ = t;

            transaction.sender_ = this;

            transaction.info_.Id_ = linkedConnection_.getUniqueId();

            linkedConnection_.enqueueTransaction(transaction);

            return transaction.info_.Id_;
        }
        //-----------------
        // FUNCTION = 20
        //-----------------
        /// <summary>
        /// Чтение регистров флешь памяти по файлу
        /// </summary>
        public uint readFileRecord(ModbusFileRecordList aFileRecList)
        {
            validateConnection();

            ModbusTransaction transaction = new ModbusTransaction();

            // Each sub-request takes 7 bytes and header plus CRC take 5, so any list that would
            // pass 256 bytes is rejected. Two records make a 19-byte frame.
            if ((aFileRecList.Count() * 7) + 5 > 256)
                throw new Exception("Incorrect File Record List");

            byte t = 0;

            transaction.txBuf_[t++] = serverAddress_;                   //адрес сервера
            transaction.txBuf_[t++] = (byte)ModbusFunctions.READ_FILE_RECORD;
            // Skips index 2, which holds the byte count and is filled in after the loop once the
            // length is known.
            t++;

            int noOfRec = 0;

            foreach (ModbusFileRecord fr in aFileRecList)
            {
                noOfRec++;
                // Every sub-request is exactly 7 bytes: reference type, file number, record number
                // and record length. doReadFileRecord relies on that size when it walks this
                // buffer to pair reply data with requests.
                transaction.txBuf_[t++] = 0x06;                         //reference type

                transaction.txBuf_[t++] = (byte)(fr.fileID >> 8);       //File Number
                transaction.txBuf_[t++] = (byte)fr.fileID;

                transaction.txBuf_[t++] = (byte)(fr.startReg >> 8);     //Record Number
                transaction.txBuf_[t++] = (byte)fr.startReg;

                transaction.txBuf_[t++] = (byte)(fr.getRegCount() >> 8);//Record Length
                transaction.txBuf_[t++] = (byte)fr.getRegCount();
            }

            // The byte count excludes address, function and the count byte itself. Two records end
            // with t = 17, so the count is 14.
            transaction.txBuf_[2] = (byte)(t - 3);

            Crc16 crc = new Crc16(transaction.txBuf_, t);

            transaction.txBuf_[t++] = (byte)((UInt16)crc >> 8);
            transaction.txBuf_[t++] = (byte)crc;

            transaction.txCount_ = t;

            transaction.sender_ = this;

            transaction.info_.Id_ = linkedConnection_.getUniqueId();
            // Only the two file record requests also copy the server address into info_.
            transaction.info_.serverAddress_ = serverAddress;

            linkedConnection_.enqueueTransaction(transaction);

            return transaction.info_.Id_;
        }
        //-----------------
        // FUNCTION = 21
        //-----------------
        /// <summary>
        /// Запись регистров флешь памяти по файлу
        /// </summary>
        public UInt32 writeFileRecord(ModbusFileRecordList aFileRecList)
        {
            validateConnection();

            var transaction = new ModbusTransaction();

            // t is uint here, so the size check below, not a byte wraparound, limits the frame.
            uint t = 0;

            transaction.txBuf_[t++] = serverAddress_;//адрес сервера
            transaction.txBuf_[t++] = (byte)ModbusFunctions.WRITE_FILE_RECORD;
            t++;

            int noOfRec = 0;

            foreach (ModbusFileRecord fr in aFileRecList)
            {
                // Checked per record before it is written, against the running offset. A record
                // adds 7 header bytes plus 2 per entry of regValues, while the length field comes
                // from getRegCount. At t = 3, 121 values reach 252 and pass, and 123 reach 256 and
                // throw. A throw leaves nothing queued.
                if (t + 7 + (2 * fr.regValues.Length) > 254)
                    throw new Exception("Incorrect File Record List");

                noOfRec++;

                transaction.txBuf_[t++] = 0x06;     //reference type

                transaction.txBuf_[t++] = (byte)(fr.fileID >> 8);       //File Number
                transaction.txBuf_[t++] = (byte)fr.fileID;

                transaction.txBuf_[t++] = (byte)(fr.startReg >> 8);     //Record Number
                transaction.txBuf_[t++] = (byte)fr.startReg;

                transaction.txBuf_[t++] = (byte)(fr.getRegCount() >> 8);//Record Length
                transaction.txBuf_[t++] = (byte)fr.getRegCount();

                foreach (UInt16 val in fr.regValues)
                {
                    transaction.txBuf_[t++] = (byte)(val >> 8);         //registers
                    transaction.txBuf_[t++] = (byte)val;
                }
            }

            // Byte count of everything after the count byte: all sub-request headers and their
            // register data.
            transaction.txBuf_[2] = (byte)(t - 3);

            Crc16 crc = new Crc16(transaction.txBuf_, t);

            transaction.txBuf_[t++] = (byte)((UInt16)crc >> 8);
            transaction.txBuf_[t++] = (byte)crc;

            transaction.txCount_ = t;

            transaction.sender_ = this;

            transaction.info_.Id_ = linkedConnection_.getUniqueId();
            transaction.info_.serverAddress_ = serverAddress;

            linkedConnection_.enqueueTransaction(transaction);

            return transaction.info_.Id_;
        }
        //-----------------
        // FUNCTION = 43
        //-----------------
        /// <summary>
        /// Чтение идентификационных объектов
        /// </summary>
        public uint readDeviceIdentification(DeviceId aDeviceId, ObjectId aObjectId)
        {
            validateConnection();

            byte t = 0;

            var transaction = new ModbusTransaction();

            transaction.txBuf_[t++] = serverAddress_;
            transaction.txBuf_[t++] = (byte)ModbusFunctions.READ_DEVICE_IDENTIFICATION;
            // The byte after the function code is the MEI type, 14, which
            // doReadDeviceIdentification reads back from rxBuf_[2]. The device id code and object
            // id follow.
            transaction.txBuf_[t++] = 14;

            transaction.txBuf_[t++] = (Byte)aDeviceId;
            transaction.txBuf_[t++] = (Byte)aObjectId;

            Crc16 crc = new Crc16(transaction.txBuf_, t);

            transaction.txBuf_[t++] = (byte)((UInt16)crc >> 8);
            transaction.txBuf_[t++] = (byte)crc;

            transaction.txCount_ = t;

            transaction.sender_ = this;

            transaction.info_.Id_ = linkedConnection_.getUniqueId();

            linkedConnection_.enqueueTransaction(transaction);

            return transaction.info_.Id_;
        }

        /// <summary>
        /// Завершение транзакции
        /// </summary>
        public void transactionComplete(ModbusTransaction aTransaction)
        {
            // Only a reply the connection marked NORMAL_REPLY is checked further. Any other state
            // goes straight to exception translation with the reply_ and exceptionCode_ already
            // set, then still reaches dispatch below.
            if (aTransaction.info_.reply_ == ServerReply.NORMAL_REPLY)
            {
                // A reply from another address is marked UNMATCHED_REPLY, and the method returns
                // before dispatch, so no per-function event fires for it.
                if (aTransaction.rxBuf_[0] != serverAddress_)
                {
                    aTransaction.info_.reply_ = ServerReply.UNMATCHED_REPLY;
                    aTransaction.info_.serverException_ = ServerException.UNKNOWN;
                    aTransaction.info_.exceptionCode_ = aTransaction.rxBuf_[2];
                    return;
                }
                else
                {
                    // A set high bit in the reply's function byte marks a Modbus exception
                    // response, whose third byte is the exception code.
                    if ((aTransaction.rxBuf_[1] & 0x80) > 0)
                    {
                        aTransaction.info_.reply_ = ServerReply.EXCEPTION_REPLY;
                        aTransaction.info_.serverException_ = ServerException.UNKNOWN;
                        aTransaction.info_.exceptionCode_ = aTransaction.rxBuf_[2];
                        doTranslateExceptionCode(aTransaction);
                    }
                    else
                    {
                        // For a normal reply exceptionCode_ still takes rxBuf_[2], which there is
                        // ordinary reply data such as a byte count.
                        aTransaction.info_.serverException_ = ServerException.UNKNOWN;
                        aTransaction.info_.exceptionCode_ = aTransaction.rxBuf_[2];
                    }
                }
            }
            else
            {
                doTranslateExceptionCode(aTransaction);
            }

            // Dispatch reads the request's function code, not the reply's. Exception replies and
            // non-normal states therefore still reach the matching handler, which can tell them
            // apart by reply_ in info_. Function codes without a case raise no event.
            switch ((ModbusFunctions)aTransaction.txBuf_[1])
            {
                case ModbusFunctions.READ_MULTIPLE_REGISTERS:
                    doReadHoldingRegisters(aTransaction);
                    break;
                case ModbusFunctions.READ_FILE_RECORD:
                    doReadFileRecord(aTransaction);
                    break;
                case ModbusFunctions.WRITE_FILE_RECORD:
                    doWriteFileRecord(aTransaction);
                    break;
                case ModbusFunctions.WRITE_MULTIPLE_REGISTERS:
                    doWriteMultipleRegisters(aTransaction);
                    break;
                case ModbusFunctions.READ_DEVICE_IDENTIFICATION:
                    doReadDeviceIdentification(aTransaction);
                    break;
                case ModbusFunctions.WRITE_SINGLE_REGISTER:
                    // A single register write reports only the transaction info, not the address
                    // or value.
                    if (onSingleRegisterWrite != null)
                        onSingleRegisterWrite(this, new FakeEventArgs(aTransaction.info_));
                    break;
            }
        }

        /// <summary>
        /// Закончено чтение
        /// </summary>
        private void doReadHoldingRegisters(ModbusTransaction aTransaction)
        {
            if (onHoldingRegistersRead != null)
            {
                // Start address and count come from request bytes 2 to 5, because the reply
                // carries only a byte count and data. Values start at rxBuf_[3], after address,
                // function and byte count. Example: count 2 with reply data 0x00 0x0A 0x01 0x00
                // gives registers 10 and 256.
                UInt32 address = ((UInt32)aTransaction.txBuf_[2] << 8) + aTransaction.txBuf_[3];

                UInt32 count = ((UInt32)aTransaction.txBuf_[4] << 8) + aTransaction.txBuf_[5];

                ushort[] registers;

                byteTab2WordTab(out registers, aTransaction.rxBuf_, count, 3);

                this.onHoldingRegistersRead(this, new MultipleRegistersAccessEventArgs(aTransaction.info_, address, count, registers));
            }
        }
        /// <summary>
        /// Чтение регистров флешь памяти по файлу
        /// </summary>
        private void doReadFileRecord(ModbusTransaction aTransaction)
        {
            if (onFileRecordRead != null)
            {
                ModbusFileRecordList fr = new ModbusFileRecordList();

                // t walks the reply's sub-responses from index 3, just past address, function and
                // total length. v walks the request from index 4, which is the first sub-request's
                // file number, just past its reference type byte.
                UInt32 t = 3;
                UInt32 v = 4;

                UInt16 add;
                UInt16 cnt;
                // Each sub-response begins with a length byte that counts its reference type byte
                // plus its data. So (len-1)/2 is its register count; len 9 gives 4 registers.
                int len = aTransaction.rxBuf_[t];
                UInt16 n = (UInt16)((len - 1) / 2);

                // Bounds use the smaller of the received count and the buffer size, so reads stay
                // inside both.
                int available = Math.Min((int)aTransaction.rxCount_, aTransaction.rxBuf_.Length);

                // Non-normal replies skip parsing and still raise the event, with an empty list.
                if (aTransaction.info_.reply_ == ServerReply.NORMAL_REPLY)
                {
                    while (t + 2 < aTransaction.rxCount_)
                    {
                        // Stops when the request has no further full sub-request to pair with this
                        // sub-response.
                        if (v + 6 > aTransaction.txCount_)
                            break;

                        // add takes the file number and cnt the record number of the matching
                        // request sub-request. Only the register values come from the reply.
                        add = aTransaction.txBuf_[v++];
                        add = (UInt16)((add << 8) + aTransaction.txBuf_[v++]);

                        cnt = aTransaction.txBuf_[v++];
                        cnt = (UInt16)((cnt << 8) + aTransaction.txBuf_[v++]);

                        UInt16[] regs;

                        UInt32 offset = t + 2;
                        // Stops rather than read register data lying beyond the received bytes.
                        // Records already parsed are still reported.
                        if (offset + (UInt32)n * 2 > available)
                            break;

                        byteTab2WordTab(out regs, aTransaction.rxBuf_, n, offset);

                        fr.Add(new ModbusFileRecord(add, cnt, regs, n));

                        // Skips the request's 2-byte record length and the next sub-request's
                        // reference type, so v moves 7 bytes per record in total.
                        v += 3;

                        // Moves past the length byte and the len bytes it counts: len 9 at t = 3
                        // makes the next t 13.
                        t += (UInt32)len + 1;
                        // Stops if the next length byte would lie outside the received data.
                        if (t >= available)
                            break;
                        len = aTransaction.rxBuf_[t];
                        n = (UInt16)((len - 1) / 2);
                    }
                }

                this.onFileRecordRead(this, new FileRecordAccessEventArgs(aTransaction.info_, fr));
            }
        }
        /// <summary>
        /// Запись регистров флешь памяти по файлу
        /// </summary>
        private void doWriteFileRecord(ModbusTransaction aTransaction)
        {
            if (onFileRecordWrite != null)
            {
                ModbusFileRecordList fr = new ModbusFileRecordList();

                // The write reply echoes each sub-request (reference type, file number, record
                // number, record length, then data), so the walk starts after address, function
                // and byte count.
                UInt32 t = 3;
                UInt16 add;
                UInt16 cnt;

                while (t + 2 < aTransaction.rxCount_)
                {
                    // The reference type is read only to step past it.
                    UInt16 refType = aTransaction.rxBuf_[t++];

                    add = aTransaction.rxBuf_[t++];
                    add = (UInt16)((add << 8) + aTransaction.rxBuf_[t++]);

                    cnt = aTransaction.rxBuf_[t++];
                    cnt = (UInt16)((cnt << 8) + aTransaction.rxBuf_[t++]);

                    // n is the echoed record length, in registers.
                    UInt16 n = aTransaction.rxBuf_[t++];
                    n = (UInt16)((n << 8) + aTransaction.rxBuf_[t++]);

                    // A record is kept only if at least one received byte follows its data. t
                    // moves past the data either way, so later records stay aligned.
                    if (n * 2 + t < aTransaction.rxCount_)
                    {
                        UInt16[] regs;

                        UInt32 offset = t;
                        byteTab2WordTab(out regs, aTransaction.rxBuf_, n, offset);

                        fr.Add(new ModbusFileRecord(add, cnt, regs, n));
                    }

                    t += (UInt32)(n * 2);

                }
                this.onFileRecordWrite(this, new FileRecordAccessEventArgs(aTransaction.info_, fr));
            }
        }
        /// <summary>
        /// Закончена запись
        /// </summary>
        private void doWriteMultipleRegisters(ModbusTransaction aTransaction)
        {
            if (onMultipleRegistersWrite != null)
            {
                // Address and quantity come from request bytes 2 to 5. registers is a zero-filled
                // array of that length, so handlers learn the range written, not the values.
                UInt32 address = ((UInt32)aTransaction.txBuf_[2] << 8) + aTransaction.txBuf_[3];

                UInt32 quantity = ((UInt32)aTransaction.txBuf_[4] << 8) + aTransaction.txBuf_[5];

                ushort[] registers = new ushort[quantity];

                this.onMultipleRegistersWrite(this, new MultipleRegistersAccessEventArgs(aTransaction.info_, address, quantity, registers));
            }
        }
        /// <summary>
        /// Закончено чтение Объекта
        /// </summary>
        private void doReadDeviceIdentification(ModbusTransaction aTransaction)
        {
            if (onReadDeviceIdentification != null)
            {
                ObjectList list = new ObjectList();

                int k = 0;

                ObjectResponseInfo info;
                // Header fields after address and function: MEI type, device id code, conformity
                // level, more follows, next object id and object count. The objects start at index
                // 8.
                info.MEI_type = aTransaction.rxBuf_[2];
                info.DeviceIdCode = aTransaction.rxBuf_[3];
                info.ConformityLevel = aTransaction.rxBuf_[4];
                info.MoreFollows = aTransaction.rxBuf_[5];
                info.NextObjectId = aTransaction.rxBuf_[6];
                info.NumberOfObjects = aTransaction.rxBuf_[7];

                // Limits the loop to the announced object count. Each object is an id byte, a size
                // byte, then size bytes of text. Example: id, 3, 'a', 'b', 'c' moves k from 0 to
                // 5, so the next object starts at index 13.
                uint objectsLeft = info.NumberOfObjects;

                int available = Math.Min((int)aTransaction.rxCount_, aTransaction.rxBuf_.Length);

                while (objectsLeft-- > 0)
                {
                    // Stops if the next object's id and size bytes lie past the received data.
                    if (8 + k + 2 > available)
                        break;

                    ModbusObjectIdent oi = new ModbusObjectIdent();

                    oi.id_ = (ObjectId)aTransaction.rxBuf_[8 + k++];

                    oi.size_ = aTransaction.rxBuf_[8 + k++];

                    // Stops if the object's text would run past the received data. Objects already
                    // read are still reported.
                    if (8 + k + oi.size_ > available)
                        break;

                    // One extra char holds a terminating '\0'; each received byte becomes one
                    // char.
                    oi.string_ = new char[oi.size_ + 1];

                    Array.Copy(aTransaction.rxBuf_, 8 + k, oi.string_, 0, oi.size_);

                    oi.string_[oi.size_] = '\0';

                    k += oi.size_;

                    list.Add(oi);

                    // k counts from index 8, so this compares an offset within the object area to
                    // the whole received length.
                    if (k > aTransaction.rxCount_)
                        break;
                }
                //событие читать идентификационные объекты
                onReadDeviceIdentification(this, new ReadDeviceIdentificationEventArgs(aTransaction.info_, list, info));
            }
        }
        /// <summary>
        /// Преобразование Кода ошибки
        /// </summary>
        private void doTranslateExceptionCode(ModbusTransaction aTransaction)
        {
            // Translation only reports through onTranslateExceptionCode and leaves info_
            // unchanged. Without a handler it does nothing.
            if (onTranslateExceptionCode != null)
            {
                byte exceptionCode = aTransaction.info_.exceptionCode_;

                string s = exceptionCodeToStr(exceptionCode);

                this.onTranslateExceptionCode(this, new TranslateExceptionCodeEventArgs(aTransaction.info_, exceptionCode, s));
            }
        }

        /// <summary>
        /// Занести строку в Код ошибки
        /// </summary>
        private string exceptionCodeToStr(byte ExceptionCode)
        {
            // Codes 7, 9, 0 and anything above 11 fall to the default text.
            switch (ExceptionCode)
            {
                case 1: return "ILLEGAL FUNCTION";
                case 2: return "ILLEGAL DATA ADDRESS";
                case 3: return "ILLEGAL DATA VALUE";
                case 4: return "SLAVE DEVICE FAILURE";
                case 5: return "ACKNOWLEDGE";
                case 6: return "SLAVE DEVICE BUSY";
                case 8: return "MEMORY PARITY ERROR";
                case 10: return "GATEWAY PATH UNAVAILABLE";
                case 11: return
                    "GATEWAY TARGET DEVICE FAILED TO RESPOND";
                default: return "unknown error";
            }
        }

        /// <summary>
        /// Конвертирования массива байтов в ушинт
        /// </summary>
        /// <param name="aRegisters"> аргумент </param>
        /// <param name="aData"> поле аргумента </param>
        /// <param name="aRegCount"> номер аргумента </param>
        /// <param name="aOffset"> изменение области памяти </param>
        private void byteTab2WordTab(out UInt16[] aRegisters, byte[] aData, UInt32 aRegCount, UInt32 aOffset)
        {
            // Decodes aRegCount big-endian byte pairs starting at aOffset, so bytes 0x12, 0x34
            // become 0x1234. aData must hold at least aOffset + 2*aRegCount bytes. A count of zero
            // gives an empty array.
            aRegisters = new UInt16[aRegCount];

            for (UInt32 i = 0; i < aRegCount; i++)
            {
                UInt16 v = aData[aOffset++];
                v <<= 8;
                v += aData[aOffset++];

                aRegisters[i] = v;
            }
        }
        /// <summary>
        /// Получить адресс сервера
        /// </summary>
        public byte serverAddress
        {
            // Applies to requests built after the change. transactionComplete checks replies
            // against the current value, so changing it while requests are pending marks their
            // replies unmatched.
            set { serverAddress_ = value; }
            get { return serverAddress_; }
        }
        //-------------------------
        // EVENT SENDER AREA 
        //-------------------------
        /// <summary>
        /// Событие закончения транзакции
        /// </summary>
        public event EventHandler<TransactionDoneEventArgs> onTransactionComplete;

        /// <summary>
        /// Событие чтения клапана
        /// </summary>
        public event EventHandler<MultipleBitsAccessEventArgs> onCoilsRead;

        /// <summary>
        /// Событие диагностики
        /// </summary>
        public event EventHandler<DiagnosticsEventArgs> onDiagnostics;

        /// <summary>
        /// Событие чтения дискретных входов
        /// </summary>
        public event EventHandler<MultipleBitsAccessEventArgs> onDiscreteInputsRead;

        /// <summary>
        /// Событие чтения регистров из флешки памяти
        /// </summary>
        public event EventHandler<FileRecordAccessEventArgs> onFileRecordRead;

        /// <summary>
        /// Событие записи регистров во флешь памяти
        /// </summary>
        public event EventHandler<FileRecordAccessEventArgs> onFileRecordWrite;

        /// <summary>
        /// Событие чтения регистров флешь памяти
        /// </summary>
        public event EventHandler<MultipleRegistersAccessEventArgs> onHoldingRegistersRead;

        /// <summary>
        /// Событие входных регистров
        /// </summary>
        public event EventHandler<MultipleRegistersAccessEventArgs> onInputRegistersRead;

        /// <summary>
        /// Событие записи клапана нескольких регистров
        /// </summary>
        public event EventHandler<MultipleBitsAccessEventArgs> onMultipleCoilsWrite;

        /// <summary>
        /// Событие записи нескольких регистров
        /// </summary>
        public event EventHandler<MultipleRegistersAccessEventArgs> onMultipleRegistersWrite;

        /// <summary>
        /// Событие записи клапана регистров
        /// </summary>
        public event EventHandler<FakeEventArgs> onSingleCoilWrite;

        ///  <summary>
        ///  Событие записи маски для регистра
        /// </summary>
        public event EventHandler<FakeEventArgs> onSingleRegisterMaskWrite;

        /// <summary>
        /// Событие записи регистра
        /// </summary>
        public event EventHandler<FakeEventArgs> onSingleRegisterWrite;

        /// <summary>
        /// Событие чтения идентификационных объектов
        /// </summary>
        public event EventHandler<ReadDeviceIdentificationEventArgs> onReadDeviceIdentification;

        /// <summary>
        /// Событие преобразования кодов ошибок
        /// </summary>
        public event EventHandler<TranslateExceptionCodeEventArgs> onTranslateExceptionCode;

        /// <summary>
        /// Сбрасывает ожидающую транзакцию
        /// </summary>
        public virtual void discardPendingTransaction() { }

    }
}
