/*
 * Compresses and decompresses byte arrays in an LZF-style format made of literal runs and
 * back-references. Compress keeps a hash table that maps each 3-byte sequence to its last
 * position. When the bytes at that position match within an 8192-byte window, it emits a
 * back-reference. Otherwise it appends the byte to the current literal run through AddLiteral.
 * Each run's control byte is reserved first and filled in once the run's length is known.
 * Decompress reads those control bytes back and grows its output through Ensure.
 */
using System;

public static class SCompressor_CLZF2
{
    const int HLOG = 16;
    const int MAX_LIT = 32;
    const int MAX_OFF = 1 << 13;
    const int MAX_REF = (1 << 8) + (1 << 3); // 264 bytes

    public static byte[] Compress(byte[] input)
    {
        int inLen = input.Length;
        // Worst case is all literals, where every 32 bytes need one extra control byte; the extra
        // 64 bytes are slack.
        byte[] output = new byte[inLen + inLen / MAX_LIT + 64];
        int[] table = new int[1 << HLOG]; // last position + 1 of each 3-byte hash (0 = none)

        int ip = 0;
        int op = 1;         // byte 0 is reserved for the control byte of the first literal run
        int litStart = 0;
        int lit = 0;

        while (ip < inLen - 2)
        {
            int h = Hash(input, ip);
            int r = table[h] - 1;
            table[h] = ip + 1;
            // off is the distance minus one, so a match starting right before ip gives 0;
            // Decompress adds the 1 back.
            int off = ip - r - 1;

            if (r >= 0 && off < MAX_OFF && input[r] == input[ip] && input[r + 1] == input[ip + 1] && input[r + 2] == input[ip + 2])
            {
                int maxLen = Math.Min(MAX_REF, inLen - ip);
                int len = 3;
                while (len < maxLen && input[r + len] == input[ip + len])
                    len++;

                // close the current literal run (or drop its unused control byte)
                if (lit > 0)
                    output[litStart] = (byte)(lit - 1);
                else
                    op--;

                // Lengths are stored minus 2. Three bits hold 1 to 6, and 7 means an extra byte
                // adds up to 255, so the longest match is 7+255+2 = 264 bytes. Example: len 5 with
                // off 300 gives bytes 97 and 44.
                int l = len - 2;
                if (l < 7)
                {
                    output[op++] = (byte)((l << 5) + (off >> 8));
                }
                else
                {
                    output[op++] = (byte)((7 << 5) + (off >> 8));
                    output[op++] = (byte)(l - 7);
                }
                output[op++] = (byte)off;

                litStart = op++;
                lit = 0;

                // Hashes positions inside the match so later data can refer to them; the bound
                // keeps Hash's 3-byte read inside input.
                for (int k = 1; k < len && ip + k < inLen - 2; k++)
                    table[Hash(input, ip + k)] = ip + k + 1;
                ip += len;
            }
            else
            {
                AddLiteral(input, output, ref ip, ref op, ref litStart, ref lit);
            }
        }

        while (ip < inLen)
            AddLiteral(input, output, ref ip, ref op, ref litStart, ref lit);

        // On empty input nothing was written, so dropping the reserved byte yields an empty array.
        if (lit > 0)
            output[litStart] = (byte)(lit - 1);
        else
            op--;

        Array.Resize(ref output, op);
        return output;
    }

    // null if the data is not a valid LZF stream
    public static byte[] Decompress(byte[] input)
    {
        byte[] output = new byte[Math.Max(input.Length * 4, 64)];
        int ip = 0;
        int op = 0;
        int inLen = input.Length;

        while (ip < inLen)
        {
            int ctrl = input[ip++];
            if (ctrl < 32)
            {
                int len = ctrl + 1;
                if (ip + len > inLen)
                    return null;
                Ensure(ref output, op + len);
                Buffer.BlockCopy(input, ip, output, op, len);
                ip += len;
                op += len;
            }
            else
            {
                int len = ctrl >> 5;
                if (len == 7)
                {
                    if (ip >= inLen)
                        return null;
                    len += input[ip++];
                }
                if (ip >= inLen)
                    return null;
                int r = op - ((ctrl & 0x1f) << 8) - input[ip++] - 1;
                len += 2;
                if (r < 0)
                    return null;
                Ensure(ref output, op + len);
                // Copies byte by byte because a reference may overlap the bytes it produces; for
                // example, off 0 repeats the previous byte len times.
                for (int k = 0; k < len; k++)
                    output[op++] = output[r++];
            }
        }

        Array.Resize(ref output, op);
        return output;
    }

    static int Hash(byte[] data, int i)
    {
        uint v = (uint)(data[i] << 16 | data[i + 1] << 8 | data[i + 2]);
        // A multiplicative hash over the 3 bytes whose top HLOG bits give an index from 0 to
        // 65535.
        return (int)((v * 2654435761u) >> (32 - HLOG));
    }

    static void AddLiteral(byte[] input, byte[] output, ref int ip, ref int op, ref int litStart, ref int lit)
    {
        output[op++] = input[ip++];
        if (++lit == MAX_LIT)
        {
            output[litStart] = MAX_LIT - 1;
            litStart = op++;
            lit = 0;
        }
    }

    static void Ensure(ref byte[] output, int size)
    {
        if (size > output.Length)
            Array.Resize(ref output, Math.Max(size, output.Length * 2));
    }
}
