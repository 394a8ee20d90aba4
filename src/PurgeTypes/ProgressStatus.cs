namespace PurgeTypes
{
    public enum ProgressStatus
    {
        Running,
        Cancelled
    }
}
