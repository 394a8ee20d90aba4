namespace RvUtils.Components
{
    /// <summary>
    /// The licence state of this session: a fresh state is neither On nor Invalid, so
    /// EntryCommand runs the check.
    /// </summary>
    public enum LicCheckResult
    {
        Unchecked,
        On,
        Invalid
    }
}
