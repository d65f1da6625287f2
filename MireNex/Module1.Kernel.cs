internal partial class Module1
{
    /// <summary>
    /// Empty body: it ignores the thread ID and name.
    /// </summary>
    internal static unsafe void kernel_setthreadname(uint dwThreadID, sbyte* szThreadName)
    {
    }
}
