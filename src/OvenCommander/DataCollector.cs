/*
 * Polls a Modbus device for one holding register per channel, starting at address 0x2000, and
 * turns each value into degrees by dividing by ten, or into NaN for values of 10000 and up, then
 * raises onAdcData with a timestamp. init must run before start: it sizes the channel array and
 * hooks both the timer tick and the client's read-completion event. Each tick only sends the
 * request; conversion happens in the reply handler, which also sets the flag behind isAnyDataRead.
 * A tick with no client or no connection throws inside read and is skipped.
 */
using Modbus;
using System;
using System.Linq;
using System.Timers;

namespace OvenCommander
{
    public class DataCollector : IDisposable
    {
        /// <summary>
        /// Carries the collector's own adcData_ array, not a copy, so readings a handler keeps are
        /// overwritten by the next reply.
        /// </summary>
        public class AdcEventArgs : EventArgs
        {
            public DateTime timeStamp_;
            public double[] adc_;

            public AdcEventArgs( DateTime aTimeStamp, double[] Adc )
            {
                timeStamp_ = aTimeStamp;
                adc_ = Adc;

            }
        }
        public event EventHandler<AdcEventArgs> onAdcData;

        ModbusClient modbusClient_ = new ModbusClient();
        Timer timer_ = new Timer();
        /// <summary>
        /// init replaces this with one slot per channel; its length sets how many registers are
        /// requested and how many a reply must hold to be used.
        /// </summary>
        private double[] adcData_ = new double[2];
        
        private const int OPEN_TC = 10000;
        private bool dataRead_;

        /// <summary>
        /// Each call adds the timer and reply handlers again; two calls give two reads per tick and
        /// two events per reply.
        /// </summary>
        public void init( Modbus.ModbusConnection aConnection, int aChennelsCount)
        {
            adcData_ = new double[aChennelsCount];
            
            timer_.Interval = 1000;
            timer_.AutoReset = true;
            timer_.Elapsed += new ElapsedEventHandler( timer__Elapsed );

            modbusClient_.assignModbusConnection( aConnection );
            modbusClient_.onHoldingRegistersRead += new EventHandler<MultipleRegistersAccessEventArgs>( modbusClient__onHoldingRegistersRead );
        }
        ~DataCollector()
        {
            Dispose(false);
        }
        protected virtual void Dispose(bool disposing)
        {
            if( disposing )
            {
                timer_.Dispose();
            }
        }
        public void Dispose()
        {
            Dispose( true );
        }
        private void timer__Elapsed( object sender, ElapsedEventArgs e )
        {
            read();
        }

        /// <summary>
        /// Example: register 2345 gives 234.5 and 10000 gives NaN. dataRead_ is set for any reply,
        /// error or not; when the register count differs from the channel count, the event still
        /// fires with the previous values.
        /// </summary>
        private void modbusClient__onHoldingRegistersRead( object sender, MultipleRegistersAccessEventArgs e )
        {
            dataRead_ = true;
            if( e.Info_.reply_ == ServerReply.NORMAL_REPLY )
            {
                if( e.regCount_ == adcData_.Count( ) )
                {
                    for( int i = 0; i < adcData_.Count( ); i++ )
                    {
                        int reg = e.registers_[i];
                        if( reg < OPEN_TC )
                        {
                            adcData_[i] = reg;
                            adcData_[i] /= 10d; //деление на 10 - в значении температуры сдвигается запятая влево

                        }
                        else
                        {
                            adcData_[i] = Double.NaN;
                        }
                    }
                }
                
                DateTime timeNow = DateTime.Now;
                if( onAdcData != null )
                    onAdcData(this, new AdcEventArgs( timeNow, adcData_ ) );
            }
        }
        public bool isAnyDataRead( )
        {
            return dataRead_;
        }
        private void read()
        {
            try
            {
                validateConnection();

                if( modbusClient_ != null )
                {
                    ushort addr = 0x2000;

                    int adcLength = adcData_.Length;
                    modbusClient_.readHoldingRegisters( addr, (ushort)adcLength );
                }
            }
            catch( Exception ){}
        }

        private void validateConnection()
        {
            if( modbusClient_ == null )
                throw new Exception( "modbusClient_ == null" );
            if( !modbusClient_.isConnected() )
                throw new Exception( "!modbusClient_.isConnected()" );
        }

        public void start()
        {
            dataRead_ = false;
            timer_.Start();
        }
        public void stop()
        {
            timer_.Stop();
        }

        public double[] getAdcData( )
        {
            return adcData_;
        }
    }
}
