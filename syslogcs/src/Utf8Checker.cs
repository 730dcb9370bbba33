using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

/// <summary>
/// Detects whether text content (file, stream or byte buffer) is UTF-8 encoded or not.
/// </summary>
class Utf8Checker
{
    /// <summary>
    /// Check if given file <code>fileName</code> is UTF-8 or not.
    /// </summary>
    /// <param name="fileName">Path to file</param>
    /// <returns>true if content of file is UTF-8, otherwise false</returns>
    internal bool Check(string fileName)
    {
        using (BufferedStream bufferedInput = new BufferedStream(File.OpenRead(fileName)))
        {
            return IsUtf8(bufferedInput);
        }
    }

    /// <summary>
    /// Check if given <code>stream</code> is a UTF-8 stream.
    /// </summary>
    /// <param name="stream">Input stream to check</param>
    /// <returns>true if stream is UTF-8, otherwise false</returns>
    internal bool IsUtf8(System.IO.Stream stream)
    {
        int buffersize = 4096;
        byte[] buffer;
        int length;
        while (true)
        {
            buffer = new byte[buffersize];

            // reset stream position
            stream.Seek(0, System.IO.SeekOrigin.Begin);

            length = stream.Read(buffer, 0, buffersize);
            if (length >= buffersize)
            {
                buffer = null;
                buffersize *= 2;
                continue;
            }
            else
            {
                break;
            }
        }

        return IsUtf8(buffer, length);
    }

    /// <summary>
    /// Check if given byte buffer argument is UTF-8 stream
    /// </summary>
    /// <param name="buffer">Byte array to check</param>
    /// <param name="length">Number of bytes in <code>buffer</code> to use</param>
    /// <returns>TRUE if all bytes make up an UTF-8 sequence</returns>
    internal static bool IsUtf8(byte[] buffer, int length)
    {
        int position = 0;
        int bytes = 0;

        while (position < length)
        {
            if (!IsValid(buffer, position, length, ref bytes))
            {
                return false;
            }
            position += bytes;
        }

        return true;
    }

    /// <summary>
    /// Check if given byte buffer argument is UTF-8 stream
    /// </summary>
    /// <param name="buffer">Byte array to check</param>
    /// <returns>TRUE if all bytes make up an UTF-8 sequence</returns>
    internal static bool IsUtf8(Object buffer)
    {
        return buffer is byte[] && IsUtf8(buffer as byte[], (buffer as byte[]).Length);
    }

    /// <summary>
    /// Return the contents of given byte buffer as string
    /// <pre><code>length</code></pre> is the number
    /// of bytes used from the start.
    /// </summary>
    /// <param name="buffer">Byte array containing content</param>
    /// <returns>String representation of content, Latin-1 if not UTF-8 encoded</returns>
    internal static string GetString(byte[] buffer, int length)
    {
        if (IsUtf8(buffer, length))
            return Encoding.UTF8.GetString(buffer, 0, length);
        else
            return Encoding.Latin1.GetString(buffer, 0, length);
    }

    /// <summary>
    /// Return the contents of given byte buffer as string.
    /// <pre><code>buffer.length</code></pre> is used 
    /// as length parameter.
    /// </summary>
    /// <param name="buffer">Object needs to be a byte[] containing content</param>
    /// <returns>String representation of content, null if Object not instance of byte[]</returns>
    internal static string GetString(Object buffer)
    {
        if (buffer is byte[])
            return GetString(buffer as byte[], (buffer as byte[]).Length);
        else
            return null;
    }

    /// <summary>
    /// Reads a byte representation from
    /// the given buffer at the indicated position,
    /// checks validity and moves on the pointer.
    /// </summary>
    /// <param name="buffer">byte array</param>
    /// <param name="position">position in array</param>
    /// <param name="length">length to read</param>
    /// <param name="bytes">used position after checking</param>
    /// <returns></returns>
    internal static bool IsValid(byte[] buffer, int position, int length, ref int bytes)
    {
        if(length>buffer.Length)
            throw new System.ArgumentException("Invalid length");

        if (position > length-1)
        {
            bytes = 0;
            return true;
        }

        byte ch = buffer[position];

        if (ch <= 0x7f)
        {
            // 00..7F
            bytes = 1;
            return true;
        }
        else if (ch >= 0xc2 && ch <= 0xdf)
        {
            // C2..DF 80..BF
            if (position > length - 2)
            {
                bytes = 0;
                return false;
            }

            if (buffer[position + 1] < 0x80 || buffer[position + 1] > 0xbf)
            {
                bytes = 0;
                return false;
            }

            bytes = 2;
            return true;
        }
        else if ((ch == 0xe0))
        {
            // E0 A0..BF 80..BF
            if (position > length - 3)
            {
                bytes = 0;
                return false;
            }

            if ((buffer[position + 1] < 0xa0 || buffer[position + 1] > 0xbf)
                || (buffer[position + 2] < 0x80 || buffer[position + 2] > 0xbf))
            {
                bytes = 0;
                return false;
            }

            bytes = 3;
            return true;
        }
        else if ((ch >= 0xe1 && ch <= 0xef))
        {
            // E1..EF 80..BF 80..BF
            if (position > length - 3)
            {
                bytes = 0;
                return false;
            }

            if ((buffer[position + 1] < 0x80 || buffer[position + 1] > 0xbf)
                    || (buffer[position + 2] < 0x80 || buffer[position + 2] > 0xbf))
            {
                bytes = 0;
                return false;
            }

            bytes = 3;
            return true;
        }
        else if ((ch == 0xf0))
        {
            // F0 90..BF 80..BF 80..BF
            if (position > length - 4)
            {
                bytes = 0;
                return false;
            }

            if ((buffer[position + 1] < 0x90 || buffer[position + 1] > 0xbf)
                    || (buffer[position + 2] < 0x80 || buffer[position + 2] > 0xbf)
                    || (buffer[position + 3] < 0x80 || buffer[position + 3] > 0xbf))
            {
                bytes = 0;
                return false;
            }

            bytes = 4;
            return true;
        }
        else if ((ch == 0xf4))
        {
            // F4 80..8F 80..BF 80..BF
            if (position > length - 4)
            {
                bytes = 0;
                return false;
            }

            if ((buffer[position + 1] < 0x80 || buffer[position + 1] > 0x8f)
                    || (buffer[position + 2] < 0x80 || buffer[position + 2] > 0xbf)
                    || (buffer[position + 3] < 0x80 || buffer[position + 3] > 0xbf))
            {
                bytes = 0;
                return false;
            }

            bytes = 4;
            return true;
        }
        else if ((ch >= 0xf1 && ch <= 0xf3))
        {
            // F1..F3 80..BF 80..BF 80..BF
            if (position > length - 4)
            {
                bytes = 0;
                return false;
            }

            if ((buffer[position + 1] < 0x80 || buffer[position + 1] > 0xbf)
                    || (buffer[position + 2] < 0x80 || buffer[position + 2] > 0xbf)
                    || (buffer[position + 3] < 0x80 || buffer[position + 3] > 0xbf))
            {
                bytes = 0;
                return false;
            }

            bytes = 4;
            return true;
        }

        return false;
    }
}
