/*
 * Reads a binary license file into a list of key records and checks them against one device. load
 * reads a file header and a license header, rejects any mismatch in their constants with
 * ReadError, then reads KeyCount fixed-size records, each decrypted with the RC6 instance keyed in
 * the constructor. save writes the same layout back. setDevice must supply the device to match
 * before validate or validateAny walks the loaded keys, stopping at the first that passes. Keys
 * accumulate in keyList_ across loads until deleteAllKeys empties it.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using OvenCommander.Tools;
using OvenCommander;

namespace License
{
    public class LicenseKey
    {
        /// <summary>
        /// Identity a key must match; validateKey compares type_, model_ and serialNo_ in that
        /// order and reports the first mismatch.
        /// </summary>
        public class Device
        {
            public UInt16 model_;
            public UInt16 type_;
            public UInt16 serialNo_;
            /// <summary>
            /// Arguments are taken as type, model, serial, which differs from the field declaration
            /// order, so callers must pass them in this order.
            /// </summary>
            public Device(UInt16 aType, UInt16 aModel, UInt16 aSerialNo)
            {
                this.type_ = aType;
                this.model_ = aModel;
                this.serialNo_ = aSerialNo;
            }
        }

        /// <summary>
        /// The field order and count of these header structs is the record layout that save writes
        /// and load reads back, so changing them changes the file format.
        /// </summary>
        struct LicFileHeader
        {
            public Int32 FileTag; /*= LIC_FILE_TAG;*/
            public Int32 D; /*= 0; for aligment with fileTag */
            public Int32 MagicNo; /*= LIC_FILE_MAGIC_NO;*/
            public Int32 FileType; /*=LIC_FILE_TYPE;*/
            public Int32 VerMajor; /*=LIC_FILE_VERSION_MAJOR*/
            public Int32 VerMinor; /*=LIC_FILE_VERSION_MINOR*/
            public Int32 HeaderSize;
            public Int32 Reserved1; /*=0*/
            public Int32 Reserved2; /*=0*/
        }
        struct LicHeader
        {
            public Int32 Type; /*=LIC_TYPE;*/
            public Int32 VerMajor; /*=LIC_VERSION_MAJOR;*/
            public Int32 VerMinor; /*=LIC_VERSION_MINOR;*/
            public Int32 KeyCount; /*=keyCount_*/
            public Int32 KeyDescSize;
        }
        /// <summary>
        /// One key record: an 8-byte double plus twelve 2-byte fields, 32 bytes in all, matching
        /// the 32-byte buffer decodeKey decrypts into.
        /// </summary>
        struct KeyDesc
        {
            /// <summary>
            /// Stored as an OLE Automation date and turned back into a DateTime with
            /// DateTime.FromOADate in validateKey.
            /// </summary>
            public double DateTime; /*Date Time key was created*/
            public UInt16 Expiration; /*Key will expire after days*/ //0 never expires
            public UInt16 DeviceType; /*Type of device*/
            public UInt16 DeviceModel; /*Device model with specific function*/
            public UInt16 DeviceSerialNo; /*Serial number of the device the key is bound to*/
            public UInt16 Reserved0;
            public UInt16 Reserved1;
            public UInt16 Reserved2;
            public UInt16 Reserved3;
            public UInt16 Reserved4;
            public UInt16 Reserved5;
            public UInt16 Reserved6;
            public UInt16 Reserved7;
        }

        const int BLOCK_SIZE = 16;
        /// <summary>
        /// Key length in bytes; the constructor passes it to setKey multiplied by 8, giving 128
        /// bits.
        /// </summary>
        const int KEY_SIZE = 16;

        private LicFileHeader fileHeader_;
        private LicHeader licHeader_;
        private Device device_;

        byte[] encryptKey_ = new byte[KEY_SIZE];
        /// <summary>
        /// Decoded keys in file order; validate reports positions in this list.
        /// </summary>
        List<KeyDesc> keyList_ = new List<KeyDesc>();
        Tools.Rc6 rc6_ = new Tools.Rc6();

        /// <summary>
        /// Values that save writes into the headers and that load requires to read back; a file
        /// carrying other values is rejected with ReadError.
        /// </summary>
        const int LIC_FILE_TAG = 0x300;
        const int LIC_FILE_MAGIC_NO = 0x2963;
        const int LIC_FILE_TYPE = 16;
        const int LIC_FILE_VERSION_MAJOR = 0x100;
        const int LIC_FILE_VERSION_MINOR = 0;

        const int LIC_TYPE = 16;
        const int LIC_VERSION_MAJOR = 0x100;
        const int LIC_VERSION_MINOR = 0;

        [Serializable()]
        public class NoError : System.Exception
        {
            public NoError() : base() { }
        }

        [Serializable()]
        public class UnknownFileFormat : System.Exception
        {
            public UnknownFileFormat() : base() { }
        }

        [Serializable()]
        public class UnsupportedVersion : System.Exception
        {
            public UnsupportedVersion() : base() { }
        }

        [Serializable()]
        public class UnknownError : System.Exception
        {
            public UnknownError() : base() { }
        }

        [Serializable()]
        public class ReadError : System.Exception
        {
            public ReadError() : base() { }
        }
        [Serializable()]
        public class WriteError : System.Exception
        {
            public WriteError() : base() { }
        }

        [Serializable()]
        public class UnableToOpen : System.Exception
        {
            public UnableToOpen() : base() { }
        }

        [Serializable()]
        public class UnknownLicType : System.Exception
        {
            public UnknownLicType() : base() { }
        }

        [Serializable()]
        public class UnsupportedLicVersion : System.Exception
        {
            public UnsupportedLicVersion() : base() { }
        }

        /// <summary>
        /// validateKey returns PASS or one of the specific failure reasons; validate returns FAIL
        /// only when there are no keys to check.
        /// </summary>
        public enum ValidationResult
        {
            PASS,
            FAIL,
            TIME_EXPIRED,
            WRONG_TYPE,
            WRONG_MODEL,
            WRONG_SERIAL,
            UNKNOWN_ERROR
        }

        public LicenseKey()
        {
            byte[] keyPlaceholder = Encoding.ASCII.GetBytes("LICENSE_KEY_0000");
            Array.Copy(keyPlaceholder, encryptKey_, KEY_SIZE);
            // Keys rc6_ with all 16 bytes for both encryption and decryption; decodeKey depends on
            // this having run.
            rc6_.setKey(encryptKey_, KEY_SIZE * 8, Tools.Rc6.dir_flag.both);
        }

        /// <summary>
        /// Writes the file header, then the license header with KeyCount set to keyList_.Count,
        /// then one record per key in list order; load expects exactly this sequence.
        /// </summary>
        public void save(Stream aStream)
        {
            fileHeader_.FileTag = LIC_FILE_TAG;
            fileHeader_.MagicNo = LIC_FILE_MAGIC_NO;
            fileHeader_.FileType = LIC_FILE_TYPE;
            fileHeader_.VerMajor = LIC_FILE_VERSION_MAJOR;
            fileHeader_.VerMinor = LIC_FILE_VERSION_MINOR;
            // load rejects a file whose HeaderSize differs from the in-memory LicHeader size.
            fileHeader_.HeaderSize = Marshal.SizeOf(licHeader_);
            fileHeader_.Reserved1 = 0;
            fileHeader_.Reserved2 = 0;

            Raw.serialize(aStream, fileHeader_);

            licHeader_.Type = LIC_TYPE;
            licHeader_.VerMajor = LIC_VERSION_MAJOR;
            licHeader_.VerMinor = LIC_VERSION_MINOR;
            licHeader_.KeyCount = keyList_.Count;
            licHeader_.KeyDescSize = Marshal.SizeOf(licHeader_);

            Raw.serialize(aStream, licHeader_);
            for (int i = 0; i < keyList_.Count; i++)
            {
                writeKey(aStream, keyList_[i]);
            }
        }

        void writeKey(Stream aStream, KeyDesc aKey)
        {
            KeyDesc key = new KeyDesc();
            encodeKey(key, aKey);
            Raw.serialize(aStream, key);
        }

        /// <summary>
        /// Any header mismatch throws ReadError before a single key is read. Keys that do load are
        /// appended to keyList_, which this method does not clear, so loading twice doubles the
        /// list unless deleteAllKeys runs first.
        /// </summary>
        public void load(Stream aStream)
        {
            fileHeader_ = (LicFileHeader)Raw.deserialize(aStream, fileHeader_);
            if (fileHeader_.FileTag != LIC_FILE_TAG)
                throw new LicenseKey.ReadError();

            if (fileHeader_.MagicNo != LIC_FILE_MAGIC_NO)
                throw new LicenseKey.ReadError();

            if (fileHeader_.FileType != LIC_FILE_TYPE)
                throw new LicenseKey.ReadError();

            if (fileHeader_.VerMajor != LIC_VERSION_MAJOR)
                throw new LicenseKey.ReadError();

            if (fileHeader_.HeaderSize != Marshal.SizeOf(licHeader_))
                throw new LicenseKey.ReadError();

            licHeader_ = (LicHeader)Raw.deserialize(aStream, licHeader_);
            if (licHeader_.Type != LIC_TYPE)
                throw new LicenseKey.ReadError();
            if (licHeader_.VerMajor != LIC_VERSION_MAJOR)
                throw new LicenseKey.ReadError();
            // KeyCount comes from the file; a record whose read or decryption throws is dropped
            // and the loop moves on, so keyList_ can end up with fewer keys than KeyCount.
            for (int i = 0; i < licHeader_.KeyCount; ++i)
            {
                KeyDesc aKey = new KeyDesc();
                try
                {
                    readKey(aStream, ref aKey);
                    keyList_.Add(aKey);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Reads one encrypted record from the stream and returns it decrypted through aKey.
        /// </summary>
        void readKey(Stream aStream, ref KeyDesc aKey)
        {
            //Read Key descriptors
            KeyDesc nKey = new KeyDesc();
            nKey = (KeyDesc)Raw.deserialize(aStream, nKey);
            decodeKey(ref aKey, nKey);
        }

        /// <summary>
        /// Date checks run only when Expiration is non-zero. For example, a key with Expiration 30
        /// returns TIME_EXPIRED from the moment 30 days after its creation time have passed, and
        /// also when its creation time lies in the future. The device checks follow in type, model,
        /// serial order.
        /// </summary>
        ValidationResult validateKey(KeyDesc aKey)
        {
            if (aKey.Expiration != 0)
            {
                DateTime registerDate = DateTime.FromOADate(aKey.DateTime);
                DateTime expireDate = registerDate.AddDays(aKey.Expiration);

                if (expireDate <= getRegistersDate())
                {
                    return ValidationResult.TIME_EXPIRED;
                }

                if (registerDate > DateTime.Now)
                {
                    return ValidationResult.TIME_EXPIRED;
                }
            }

            // device_ is read here, so setDevice must have been called first or this throws
            // NullReferenceException.
            if (aKey.DeviceType != device_.type_)
            {
                return ValidationResult.WRONG_TYPE;
            }

            if (aKey.DeviceModel != device_.model_)
            {
                return ValidationResult.WRONG_MODEL;
            }

            if (aKey.DeviceSerialNo != device_.serialNo_)
            {
                return ValidationResult.WRONG_SERIAL;
            }

            return ValidationResult.PASS;
        }

        public void setDevice(Device aDevice)
        {
            device_ = aDevice;
        }

        /// <summary>
        /// On PASS, aKeyIndex is the position of the first passing key; with three keys where only
        /// the second passes it is 1. Otherwise aKeyIndex ends equal to the number of keys and the
        /// result is the last key's failure reason; an empty list gives FAIL with index 0.
        /// </summary>
        public ValidationResult validate(out int aKeyIndex)
        {
            //License must have at least one key
            ValidationResult validRet = ValidationResult.FAIL;
            aKeyIndex = 0;
            foreach (KeyDesc key in keyList_)
            {
                validRet = validateKey(key);
                if (validRet == ValidationResult.PASS)
                {
                    //license is valid
                    return validRet;
                }
                aKeyIndex++;
            }
            //license is not valid
            return validRet;
        }

        /// <summary>
        /// Same check for callers that do not need the key position.
        /// </summary>
        public ValidationResult validateAny()
        {
            int nouse;
            return validate(out nouse);
        }

        void encodeKey(KeyDesc KeyDest, KeyDesc KeySrc)
        {
        }

        /// <summary>
        /// Turns the record into bytes, decrypts them into a 32-byte buffer sized to one KeyDesc,
        /// and rebuilds the struct from the result, replacing the caller's struct through ref.
        /// </summary>
        void decodeKey(ref KeyDesc KeyDest, KeyDesc KeySrc)
        {
            byte[] dstData = new byte[32];
            byte[] srcData = Raw.StructToByteArray(KeySrc);
            rc6_.decrypt(srcData, dstData);
            KeyDest = (KeyDesc)Raw.byteArrayToStruct(dstData, KeyDest.GetType());
        }

        /// <summary>
        /// After this, validate returns FAIL until keys are loaded again.
        /// </summary>
        public void deleteAllKeys()
        {
            keyList_.Clear();
        }

        /// <summary>
        /// Reference time for expiry; it returns the local current time, so validateKey compares
        /// both date limits against DateTime.Now.
        /// </summary>
        DateTime getRegistersDate()
        {
            //For now lets get current date
            return DateTime.Now;
        }
    }
}
