using System;
using System.Collections;
using System.Linq;

/// <summary>
/// Extension mathods for the BITARRAY type
/// </summary>
internal static class ByteExtensions
{
    #region single byte extensions

    /// <summary>
    /// Retrieve bit at index position. Function uses LSB access layout
    /// </summary>
    /// <param name="byt">byte vaule</param>
    /// <param name="index">bit index from left to right</param>
    /// <returns>true if bit at index is 1, else false</returns>
    internal static bool GetBit(this byte byt, int index)
    {
        if (index < 0 || index > 7)
            throw new ArgumentOutOfRangeException();

        int bitpos = 7 - index;
        byte mask = (byte)(1 << bitpos);
        bool bit = ((byte)(byt & mask) != (byte)0);

        return bit;
    }

    /// <summary>
    /// Retrieve bit at index position. Function uses MSB access layout
    /// </summary>
    /// <param name="byt">byte vaule</param>
    /// <param name="index">bit index from left to right</param>
    /// <returns>true if bit at index is 1, else false</returns>
    internal static bool GetBit(this byte[] byt, int index)
    {
        if (index < 0)
            throw new ArgumentOutOfRangeException();
        int octetIndex = index / 8;
        if (index - 8 > (octetIndex * 8) - 1)
            throw new ArgumentOutOfRangeException();

        int bitpos = 7 - (index % 8);
        byte mask = (byte)(1 << bitpos);
        bool bit = ((byte)(byt[octetIndex] & mask) != (byte)0);
        
        return bit;
    }


    /// <summary>
    /// Retrieve bits at index position. Function uses LSB access layout.
    /// </summary>
    /// <param name="byt">byte value</param>
    /// <param name="index">bit index from left to right</param>
    /// <param name="len">bit length from starting at index to the right</param>
    /// <returns>true if bit at index is 1, else false</returns>
    internal static BitArray GetBits(this byte byt, int index, int len)
    {
        if (index < 0 || index > 7)
            throw new ArgumentOutOfRangeException();
        if (len <= 0)
            throw new ArgumentOutOfRangeException();
        if (index+len > 8)
            throw new ArgumentOutOfRangeException();

        bool[] bits = new bool[len];
        for(int i=0;i<len;i++)
            bits[i] = byt.GetBit(index + i);

        return new BitArray(bits);
    }

    /// <summary>
    /// Retrieve bits at index position. Function use MSB access layout
    /// </summary>
    /// <param name="byt">byte value</param>
    /// <param name="index">bit index from left to right</param>
    /// <param name="len">bit length from starting at index to the right</param>
    /// <returns>true if bit at index is 1, else false</returns>
    internal static BitArray GetBits(this byte[] byt, int index, int len)
    {
        if (index < 0)
            throw new ArgumentOutOfRangeException();
        int octetIndex = index / 8;
        if (index - 8 > (octetIndex * 8) - 1)
            throw new ArgumentOutOfRangeException();

        if (len <= 0)
            throw new ArgumentOutOfRangeException();
        if (index + len > byt.Length * 8)
            throw new ArgumentOutOfRangeException();

        bool[] bits = new bool[len];
        for (int i = 0; i < len; i++)
            bits[i] = byt.GetBit(index + i);

        return new BitArray(bits);
    }

    #endregion

    /// <summary>
    /// Convert BitArray to byte return with mimimum 1 byte
    /// </summary>
    /// <param name="bits">BitArray</param>
    /// <returns>Byte Array</returns>
    internal static byte[] ToByteArray(this BitArray bits)
    {
        return bits.ToByteArray(1);
    }

    /// <summary>
    /// Convert BitArray to byte return with minimum byte size
    /// </summary>
    /// <param name="bits">Register BitArray</param>
    /// <param name="arrayMinSize">Minimum size of return array</param>
    /// <returns>Byte Array</returns>
    internal static byte[] ToByteArray(this BitArray bits, int arrayMinSize)
    {
        int arrayLen = bits.Count / 8;
        if (bits.Count % 8 != 0)
            arrayLen++;
        if(arrayLen<arrayMinSize)
            arrayLen=arrayMinSize;

        byte[] ret = new byte[arrayLen];
        BitArray workbench = new BitArray(bits);

        // special case adjust binary value to fit to octets 
        if (bits.Count % 8 != 0)
        {
            // octets
            int lenArray = 8 * arrayLen;
            BitArray b = new BitArray(lenArray);
            b.SetAll(false);

            // from end of array set bits to new BitArray
            int iBitArrayIndex = bits.Count - 1;
            int iInsertPos = 1;
            while (iBitArrayIndex >= 0)
            {
                b.Set(lenArray - iInsertPos, bits.Get(iBitArrayIndex));
                iBitArrayIndex--;
                iInsertPos++;
            }
            workbench = new BitArray(b);
        }

        // convert bit array to byte array
        int retIndex = 0;
        int bitPos = 0;
        for (int i = 0; i < workbench.Count; i++)
        {
            if (workbench.Get(i)==true)
                ret[retIndex] |= (byte)(1 << (7-bitPos));

            bitPos++;
            if (bitPos == 8)
            {
                bitPos = 0;
                retIndex++;
            }
        }

        return ret;
    }

    /// <summary>
    /// Extract byte array from  total array by index and byte length
    /// </summary>
    /// <param name="bytes">extract source</param>
    /// <param name="index">start index of sub array</param>
    /// <param name="len">length of sub array</param>
    /// <returns></returns>
    internal static byte[] GetByteRange(this byte[] bytes, int index, int len)
    {
        if (bytes == null)
            throw new ArgumentNullException();
        if (index < 0)
            throw new ArgumentOutOfRangeException();
        if (index >= bytes.Length)
            throw new ArgumentOutOfRangeException();
        if (len <= 0)
            throw new ArgumentOutOfRangeException();
        if (index + len > bytes.Length)
            throw new ArgumentOutOfRangeException();

        byte[] ret = new byte[len];
        Array.Copy(bytes, index, ret, 0, len);
        return ret;
    }

    /// <summary>
    /// Extract byte from byte array
    /// </summary>
    /// <param name="bytes">byte array</param>
    /// <param name="index">position of byte</param>
    /// <returns></returns>
    internal static byte GetByte(this byte[] bytes, int index)
    {
        if (bytes == null)
            throw new ArgumentNullException();
        if (index < 0)
            throw new ArgumentOutOfRangeException();
        if (index >= bytes.Length)
            throw new ArgumentOutOfRangeException();

        return bytes[index];
    }

    /// <summary>
    /// Convert Little Endian bytes to big endian uint16
    /// </summary>
    /// <param name="bytes">conversion source little endian</param>
    /// <returns>conversion target high endian</returns>
    internal static UInt16 ToUInt16BigEndian(this byte[] bytes, int index)
    {
        return BitConverter.ToUInt16(bytes.Reverse().ToArray(), (bytes.Length-2) - index);
    }

    /// <summary>
    /// Convert bytes to uint16 without changing the byte order
    /// </summary>
    /// <param name="bytes">conversion source</param>
    /// <returns>conversion target</returns>
    internal static UInt16 ToUInt16(this byte[] bytes, int index)
    {
        return BitConverter.ToUInt16(bytes, index);
    }
}
