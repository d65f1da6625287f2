internal partial class Module1
{
    /// <summary>
    /// These log calls have empty bodies and do nothing.
    /// </summary>
    internal static void log_free()
    {
    }

    internal static void log_clear()
    {
    }

    internal static void log_info(bool stats)
    {
    }
}
