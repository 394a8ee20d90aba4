namespace PurgeTypes
{
    /// <summary>
    /// The outcome of the last run that the purge window shows when it opens; Cancel, the
    /// default, shows nothing.
    /// </summary>
    public enum PendingAction
    {
        Cancel,
        Wrong,
        Off,
        Completed,
        Cancelled
    }
}
