namespace x672665911842c64b
{
    public enum ProgressStatus
    {
        Running,
        Cancelled
    }
}
