using System;
using System.IO;
using System.Runtime.InteropServices;

namespace OvenCommander.Tools
{
    /// <summary>
    /// Reads and writes structs as the bytes of their marshalled layout.
    /// </summary>
    public static class Raw
    {
        public static void serialize(Stream aStream, object aStruct)
        {
            byte[] data = StructToByteArray(aStruct);
            aStream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Reads as many bytes as the struct of aStruct's type takes and returns it filled. A short
        /// read throws EndOfStreamException.
        /// </summary>
        public static object deserialize(Stream aStream, object aStruct)
        {
            byte[] data = new byte[Marshal.SizeOf(aStruct.GetType())];
            if (aStream.Read(data, 0, data.Length) != data.Length)
                throw new EndOfStreamException();
            return byteArrayToStruct(data, aStruct.GetType());
        }

        public static byte[] StructToByteArray(object aStruct)
        {
            byte[] data = new byte[Marshal.SizeOf(aStruct.GetType())];
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(aStruct, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return data;
        }

        public static object byteArrayToStruct(byte[] aData, Type aType)
        {
            GCHandle handle = GCHandle.Alloc(aData, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), aType);
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
