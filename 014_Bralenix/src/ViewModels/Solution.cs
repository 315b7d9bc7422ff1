namespace Bralenix.ViewModels
{
    /// <summary>
    /// Solution actions, numbered from zero in declaration order.
    /// </summary>
    public enum Solution
    {
        ActivateSolution,
        SendCustomUiFile,
        CustomUiWriteLock,
        BrotherOnline,
    }
}
