internal partial class Module1
{
    internal static bool tseAvailable;

    internal static bool tse_isavailable()
    {
        return tseAvailable;
    }

    /// <summary>
    /// Returns true at the first byte other than 0xFF, and also when len is 0; a buffer of only
    /// 0xFF bytes gives false.
    /// </summary>
    internal static unsafe bool tse_notempty(byte* buff, int len)
    {
        bool result = true;

        while(len != 0)
        {
            result = *buff++ != 0xff;
            if(result)
                break;
            len--;
        }

        return result;
    }

    /// <summary>
    /// Compares find against the start of buff, spending one of the caller's *errors per mismatch.
    /// "cat" against "cot" with *errors = 1 matches and leaves it at 0. Returns false if buff ends
    /// first.
    /// </summary>
    internal static unsafe bool tse_strmatch(sbyte* buff, sbyte* find, int* errors)
    {
        while(*find != 0)
        {
            if(*buff == 0)
                return false;

            if(*buff++ != *find++)
            {
                if(*errors == 0)
                    return false;
                (*errors)--;
            }
        }

        return true;
    }
}
