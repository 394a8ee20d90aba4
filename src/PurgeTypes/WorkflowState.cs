namespace PurgeTypes
{
    public enum WorkflowState
    {
        Processing,
        Cancelled
    }
}
