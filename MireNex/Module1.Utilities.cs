/*
 * Numeric helpers: bit reflection, a CRC-16 byte step with polynomial 0x1021, temperature
 * conversion, rounding, BCD packing and a wrapping difference. utl_genprime draws an odd number
 * below 2^31 from msvcrt rand, seeded from the tick count. It then steps by 2 until five random
 * bases each satisfy a^(n-1) mod n == 1, computed by utl_xpowymodn.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    [DllImport("kernel32.dll")]
    private static extern uint GetTickCount();

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern int rand();

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern void srand(uint seed);

    /// <summary>
    /// Reverses the low c bits of ref. With ref = 0b0011 and c = 4, bits 1 and 2 set 1&lt;&lt;3 and
    /// 1&lt;&lt;2, giving 0b1100.
    /// </summary>
    internal static uint utl_reflect(uint @ref, sbyte c)
    {
        uint reflected = 0;

        for(int bit = 1; bit < c + 1; bit++)
        {
            if((@ref & 1) != 0)
                reflected |= 1u << (c - bit);
            @ref >>= 1;
        }

        return reflected;
    }

    /// <summary>
    /// Runs eight MSB-first shift steps, XORing in 0x1021 whenever the top bit shifts out.
    /// </summary>
    internal static ushort utl_crc16shift(ushort crc)
    {
        for(int bit = 0; bit < 8; bit++)
        {
            if((crc & 0x8000) != 0)
                crc = (ushort)((crc << 1) ^ 0x1021);
            else
                crc = (ushort)(crc << 1);
        }

        return crc;
    }

    /// <summary>
    /// Truncates toward zero: 100°F gives 68 * 5/9 = 37.8, returned as 37.
    /// </summary>
    internal static int utl_fahrtocent(int f)
    {
        return (int)(((float)f - 32.0) * (5.0 / 9.0));
    }

    internal static uint utl_rand()
    {
        srand(GetTickCount());
        return (uint)(rand() * 131076);
    }

    internal static ulong utl_genprime()
    {
        ulong prime = utl_rand();
        prime %= 0x80000000ul;

        if((prime & 1) == 0)
            prime++;

        while(!utl_millerrabin((long)prime, 5))
            prime += 2;

        return prime;
    }

    internal static bool utl_millerrabin(long n, long trials)
    {
        for(long trial = 0; trial < trials; trial++)
        {
            // rand() % (n-3) falls in 0..n-4, so the base lies in 2..n-2.
            long witness = rand() % (n - 3) + 2;
            if(!utl_isitprime(n, witness))
                return false;
        }

        return true;
    }

    internal static bool utl_isitprime(long n, long a)
    {
        return utl_xpowymodn(a, n - 1, n) == 1;
    }

    /// <summary>
    /// Square-and-multiply over all 64 bits of y, reading the top bit each step. With n below 2^31,
    /// each product fits in a long. Example: 3^4 mod 5 gives 3, then 9%5 = 4, then 16%5 = 1.
    /// </summary>
    internal static long utl_xpowymodn(long x, long y, long n)
    {
        if(y == 1)
            return x % n;

        long result = 1;

        for(int bit = 0; bit < 64; bit++, y <<= 1)
        {
            result = result * result % n;
            if((y & long.MinValue) != 0)
                result = result * x % n;
        }

        return result;
    }

    /// <summary>
    /// Rounds halves upward: 2.5 gives 3 and -2.5 gives -2.
    /// </summary>
    internal static int utl_intround(float v)
    {
        return (int)Math.Floor(v + 0.5);
    }

    internal static bool utl_isdiff(uint par1, uint par2, uint diff)
    {
        // The unsigned subtraction wraps, so a counter that rolled over still yields the elapsed
        // amount: 0x10 - 0xFFFFFFF0 = 0x20.
        return par2 - par1 > diff;
    }

    internal static byte utl_int2bcd(byte val)
    {
        // Packs tens and units into nibbles: 42 becomes 0x42.
        return (byte)((val % 10 & 15) + ((val / 10 & 15) << 4));
    }

    internal static byte utl_bcd2int(byte bcd)
    {
        return (byte)((bcd & 15) + ((bcd >> 4 & 15) * 10));
    }
}
