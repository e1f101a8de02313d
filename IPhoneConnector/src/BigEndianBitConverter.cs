using System;

namespace IPhoneConnector
{
    /// <summary>
    /// Converts base data types to an array of bytes, and an array of bytes to base data types
    /// in big-endian format.
    /// </summary>
    /// <remarks>If the system architecture is little-endian (that is, little end first),
    /// the we will reverse the byte array to become big-endian, otherwise, we will do nothing.
    /// </remarks>
    public static class BigEndianBitConverter
    {
        /// <summary>
        /// Returns a 16-bit signed integer converted from two bytes at a specified position in a byte array.
        /// </summary>
        /// <param name="value">The array of bytes.</param>
        /// <param name="startIndex">The starting position within value.</param>
        /// <returns>A 16-bit signed integer formed by two bytes beginning at startIndex.</returns>
        public static Int16 ToInt16(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToInt16(ReverseBytes(value, startIndex, sizeof(Int16)), 0);
            }
            else
            {
                return BitConverter.ToInt16(value, startIndex);
            }
        }

        /// <summary>
        ///  Returns a 16-bit unsigned integer converted from two bytes at a specified position in a byte array.
        /// </summary>
        /// <param name="value">The array of bytes.</param>
        /// <param name="startIndex">The starting position within value.</param>
        /// <returns>A 16-bit unsigned integer formed by two bytes beginning at startIndex.</returns>
        public static UInt16 ToUInt16(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToUInt16(ReverseBytes(value, startIndex, sizeof(UInt16)), 0);
            }
            else
            {
                return BitConverter.ToUInt16(value, startIndex);
            }
        }

        /// <summary>
        /// Returns a 32-bit signed integer converted from four bytes at a specified position in a byte array.
        /// </summary>
        /// <param name="value">An array of bytes.</param>
        /// <param name="startIndex">The starting position within value.</param>
        /// <returns>A 32-bit signed integer formed by four bytes beginning at startIndex.</returns>
        public static Int32 ToInt32(byte[] value, int startIndex) 
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToInt32(ReverseBytes(value, startIndex, sizeof(Int32)), 0);
            }
            else
            {
                return BitConverter.ToInt32(value, startIndex);
            }
        }

        /// <summary>
        /// Returns a 32-bit unsigned integer converted from four bytes at a specified position in a byte array.
        /// </summary>
        /// <param name="value">An array of bytes.</param>
        /// <param name="startIndex">The starting position within value.</param>
        /// <returns>A 32-bit unsigned integer formed by four bytes beginning at startIndex.</returns>
        public static UInt32 ToUInt32(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToUInt32(ReverseBytes(value, startIndex, sizeof(UInt32)), 0);
            }
            else
            {
                return BitConverter.ToUInt32(value, startIndex);
            }
        }

        /// <summary>
        ///  Returns a 64-bit signed integer converted from eight bytes at a specified position in a byte array.
        /// </summary>
        /// <param name="value">An array of bytes.</param>
        /// <param name="startIndex">The starting position within value.</param>
        public static Int64 ToInt64(byte[] value, int startIndex)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToInt64(ReverseBytes(value, startIndex, sizeof(Int64)), 0);
            }
            else
            {
                return BitConverter.ToInt64(value, startIndex);
            }
        }

        public static byte[] ReverseBytes(byte[] inArray, int offset, int count)
        {
            int highCtr = count;
            byte[] Res = new byte[count];
            for (int ctr = offset; ctr < offset + count; ctr++)
            {
                --highCtr;
                Res[highCtr] = inArray[ctr];
            }
            return Res;
        }

    }
}
