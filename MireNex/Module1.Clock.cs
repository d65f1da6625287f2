/*
 * Gives a month's day count under Gregorian leap rules, and signals the Win32 event whose handle
 * is held in clockEvent.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern unsafe int SetEvent(void* hEvent);

    internal static unsafe void* clockEvent;

    internal static int clock_daysinmonth(int y, int m)
    {
        // Months 1, 3, 5 and 7 give m&9 == 1, and months 8, 10 and 12 give 8. February 1900 gives
        // 30 - 1 - 1 = 28.
        int longmonth = ((m & 9) == 8 || (m & 9) == 1) ? 1 : 0;
        int february  = (m == 2) ? 1 : 0;
        int noleap    = ((y % 4 != 0 || (y % 100 == 0 && y % 400 != 0)) && m == 2) ? 1 : 0;

        return longmonth + 30 - february - noleap;
    }

    internal static unsafe void clock_runexternal()
    {
        SetEvent(clockEvent);
    }
}
